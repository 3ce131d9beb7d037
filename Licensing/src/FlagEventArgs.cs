using System;

namespace Licensing
{
    /// <summary>
    /// Carries one boolean to handlers; the value is fixed at construction and cannot change
    /// afterwards.
    /// </summary>
    public class FlagEventArgs : EventArgs
    {
        #region Member Variables
        private readonly bool bUndoChangesCompleted;
        #endregion

        #region Public Properties

        public bool Flag { get { return bUndoChangesCompleted; } }

        #endregion

        #region Constructors
        public FlagEventArgs( bool pUndoChangesCompleted )
        {
            bUndoChangesCompleted = pUndoChangesCompleted;
        }
        #endregion

    }
}
