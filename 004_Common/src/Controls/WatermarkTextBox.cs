using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Common.UI.Controls
{
    /// <summary>
    /// TextBox that shows Watermark in grey while it holds no text. The watermark is drawn on the
    /// adorner layer, so Text always holds only what the user typed (the real text).
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        #region Fields
        private WatermarkAdorner watermarkAdorner;
        #endregion

        #region Constructors
        public WatermarkTextBox()
        {
            // The adorner layer exists only once the box sits in a loaded window.
            Loaded += (s, e) =>
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (watermarkAdorner == null && adornerLayer != null)
                {
                    watermarkAdorner = new WatermarkAdorner(this);
                    adornerLayer.Add(watermarkAdorner);
                }
            };
        }
        #endregion

        #region Dependency properties
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkTextBox),
            new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).watermarkAdorner?.InvalidateVisual()));

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Brush of the typed text; the watermark keeps its own grey.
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
        public event EventHandler<StringEventArgs> RealTextChached;
        #endregion

        #region TextBox
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            watermarkAdorner?.InvalidateVisual();
            RealTextChached?.Invoke(this, new StringEventArgs(Text));
        }
        #endregion

        #region WatermarkAdorner
        private sealed class WatermarkAdorner : Adorner
        {
            public WatermarkAdorner(WatermarkTextBox textBox) : base(textBox)
            {
                IsHitTestVisible = false;
                // Adorners are not hidden with their element, so visibility follows the box.
                SetBinding(VisibilityProperty, new Binding("IsVisible") { Source = textBox, Converter = new BooleanToVisibilityConverter() });
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var textBox = (WatermarkTextBox)AdornedElement;
                if (!string.IsNullOrEmpty(textBox.Text) || string.IsNullOrEmpty(textBox.Watermark))
                {
                    return;
                }

                var text = new FormattedText(textBox.Watermark, CultureInfo.CurrentCulture, textBox.FlowDirection,
                    new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch),
                    textBox.FontSize, SystemColors.GrayTextBrush, VisualTreeHelper.GetDpi(textBox).PixelsPerDip);
                // The text box's own text starts 2 px inside its padding.
                drawingContext.DrawText(text, new Point(textBox.BorderThickness.Left + textBox.Padding.Left + 2,
                                                        textBox.BorderThickness.Top + textBox.Padding.Top));
            }
        }
        #endregion
    }
}
