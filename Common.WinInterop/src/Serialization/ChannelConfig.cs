using System.Linq;

namespace Common.WinInterop.Serialization
{
    /// <summary>
    /// Names the .NET Remoting IPC endpoint of one single-instance host: the port is
    /// CompanyName.ProductName.UserName.Suffix (empty parts left out) and the service object is
    /// published there under ServiceAddr.
    /// </summary>
    public class ChannelConfig
    {
        public const string RemotingServiceName = "RemotingService";

        private string companyName;
        private string productName;
        private string userName;
        private string serviceAddr;
        private string suffix;

        public virtual string CompanyName { get { return companyName; } set { companyName = value; } }
        public virtual string ProductName { get { return productName; } set { productName = value; } }
        public virtual string UserName { get { return userName; } set { userName = value; } }
        public virtual string ServiceAddr { get { return serviceAddr; } set { serviceAddr = value; } }
        public virtual string Suffix { get { return suffix; } set { suffix = value; } }

        public string PortName
        {
            get { return string.Join(".", new[] { CompanyName, ProductName, UserName, Suffix }.Where(part => !string.IsNullOrEmpty(part))); }
        }

        public string Url
        {
            get { return "ipc://" + PortName + "/" + ServiceAddr; }
        }
    }
}
