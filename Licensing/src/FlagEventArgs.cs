/*
 * Carries a single true-or-false value as event data, set once in the constructor and read through
 * Flag.
 */
using System;

namespace Licensing
{
    public class FlagEventArgs : EventArgs
    {
        #region Member Variables
        private readonly bool flag;
        #endregion

        #region Public Properties

        public bool Flag { get { return flag; } }

        #endregion

        #region Constructors
        public FlagEventArgs( bool pFlag )
        {
            flag = pFlag;
        }
        #endregion

    }
}
