namespace Licensing
{
    /// <summary>
    /// The customer/info reply: the ResponseBase fields plus the customer and license details
    /// read from the message block.
    /// </summary>
    public class ShiningResponse : ResponseBase
    {
        private readonly CustomerInfo infoMessage = new CustomerInfo();

        public CustomerInfo InfoMessage
        {
            get { return infoMessage; }
        }
    }
}
