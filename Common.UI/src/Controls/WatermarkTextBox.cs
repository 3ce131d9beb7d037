using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.UI.Controls
{
    /// <summary>
    /// TextBox whose Text holds only what the user typed (the real text); every change of it is
    /// reported through RealTextChanged.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        #region Properties
        /// <summary>
        /// Brush of the typed text.
        /// </summary>
        public Brush RealTextForeground
        {
            get => Foreground;
            set => Foreground = value;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised after every change of the typed text, with the new text.
        /// </summary>
        public event EventHandler<StringEventArgs> RealTextChanged;
        #endregion

        #region TextBox
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            RealTextChanged?.Invoke(this, new StringEventArgs(Text));
        }
        #endregion
    }
}
