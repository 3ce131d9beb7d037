/*
 * Carries one string as event data, set once by the constructor and read through Text; a null
 * argument is stored unchanged.
 */
using System;

namespace Licensing
{
    public class TextEventArgs : EventArgs
    {
        #region Member Variables
        private readonly string text;
        #endregion

        #region Public Properties
        public string Text { get { return text; } }
        #endregion
        #region Constructors
        public TextEventArgs( string pText )
        {
            text = pText;
        }
        #endregion

    }
}
