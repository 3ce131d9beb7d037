/*
 * Wraps an exception as event data so an event can report a failure to its handlers; the reference
 * is set once and is read-only.
 */
using System;

namespace Licensing
{
    public class ExceptionEventArgs : EventArgs
    {
        #region Member Variables
        private readonly System.Exception exception;        
        #endregion

        #region Public Properties
        public System.Exception Exception { get { return exception; } }
        #endregion

        #region Constructors
        public ExceptionEventArgs(System.Exception pException)
        {
            exception = pException;            
        }
        #endregion

    }
}
