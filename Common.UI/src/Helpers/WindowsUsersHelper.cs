using System.Security.Principal;

namespace Common.Helpers
{
    public sealed class WindowsUsersHelper
    {
        #region Methods

        /// <summary>
        /// Reads the user SID of the current token; the identity is disposed before returning.
        /// </summary>
        public static string GetCurrentUserSid()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.User.Value;
            }
        }

        #endregion
    }
}
