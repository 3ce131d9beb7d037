using System;

namespace Licensing
{
    /// <summary>
    /// Carries one string to handlers; null and empty strings are passed through without any check.
    /// </summary>
    public class TextEventArgs : EventArgs
    {
        #region Member Variables
        private readonly string fileName;
        #endregion

        #region Public Properties
        public string Text { get { return fileName; } }
        #endregion
        #region Constructors
        public TextEventArgs( string pFileName )
        {
            fileName = pFileName;
        }
        #endregion

    }
}
