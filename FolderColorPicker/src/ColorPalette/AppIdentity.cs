// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    /// <summary>
    /// Identity values are constants returned by the getters; assigning either property throws
    /// NotImplementedException, so callers can only read them.
    /// </summary>
    public sealed class AppIdentity : AppIdentityBase
    {
        public override string CompanyName
        {
            get { return "Dratedex"; }
            set { throw new System.NotImplementedException(); }
        }

        public override string ProductName
        {
            get { return "FolderColorizer"; }
            set { throw new System.NotImplementedException(); }
        }
    }
}
