using System;
using System.Windows;

namespace Common.UI.Controls
{
    /// <summary>
    /// Window that remembers it was closed; a closed WPF window cannot be shown again, so callers
    /// check IsClosed before reusing an instance.
    /// </summary>
    public class AdvancedWindow : Window
    {
        #region Properties
        public bool IsClosed { get; private set; }
        #endregion

        #region Window
        protected override void OnClosed(EventArgs e)
        {
            IsClosed = true;
            base.OnClosed(e);
        }
        #endregion
    }
}
