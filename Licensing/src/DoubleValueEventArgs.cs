/*
 * Carries one double as the payload of an event; it is set in the constructor and cannot change
 * afterwards.
 */
using System;

namespace Licensing
{
    public class DoubleValueEventArgs : EventArgs
    {
        #region Member Variables
        private readonly double value;
        #endregion

        #region Public Properties

        public double Value { get { return value; } }

        #endregion

        #region Constructors
        public DoubleValueEventArgs( double pValue )
        {
            value = pValue;
        }
        #endregion

    }
}
