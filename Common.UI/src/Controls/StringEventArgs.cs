/*
 * Event arguments carrying one string fixed at construction; WatermarkTextBox raises
 * RealTextChanged with them holding the new text.
 */
using System;

namespace Common.UI.Controls
{
    public sealed class StringEventArgs : EventArgs
    {
        #region Constructors
        public StringEventArgs(string value)
        {
            Value = value;
        }
        #endregion

        #region Properties
        public string Value { get; }
        #endregion
    }
}
