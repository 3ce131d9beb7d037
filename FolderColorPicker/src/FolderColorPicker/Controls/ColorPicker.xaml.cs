/*
 * Provides a colour picker built from a hue/saturation wheel, a brightness strip and preset
 * buttons, and keeps three views of one colour in step: SelectedColor (RGB), SelectedHsvColor and
 * the six-digit HexColor string. Clicking or dragging on the wheel or strip, or clicking a preset,
 * builds a new colour, writes it to both dependency properties and then to HexColor, whose setter
 * derives the HSV value again from RGB and redraws the strip. Every change to SelectedHsvColor
 * runs a callback that moves the wheel selector and the strip indicator. The wheel is drawn once
 * on load with GDI+ and copied into a WPF image, while the strip is rendered again through WPF
 * when hue or saturation changes. The wheel-click, strip-press and preset handlers also bind the
 * main window's colour-name text box to SelectedColor, and presets send an analytics event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Data;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using System.Text.RegularExpressions;
using GoogleAnalytics.MeasurementProtocol;
using ColorPalette;

namespace FolderColorPicker.Controls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public sealed partial class ColorPicker : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Wheel image shown by paletteImage, filled by DrawHueRing from the GDI+ pixels of
        /// _pBitmap.
        /// </summary>
        private BitmapSource _pBitmapSource;
        /// <summary>
        /// GDI+ drawing surface; DrawHueRing and DrawValueSlider each replace it with a new bitmap
        /// of their own size.
        /// </summary>
        private System.Drawing.Bitmap _pBitmap;

        private BitmapSource _pSaturationMapSource;
        private System.Drawing.Bitmap _pSaturationBitmap;

        /// <summary>
        /// Set on a left press over the wheel and cleared on release, so MouseMove only changes the
        /// colour while dragging.
        /// </summary>
        private bool _paletteMouseDown;
        private bool _valueSliderMouseDown;

        /// <summary>
        /// Backing value for HexColor: six hex digits with no leading '#'.
        /// </summary>
        private String hexColor = "FFFFFF";
        public ColorPicker()
        {
            InitializeComponent();
            // Lets bindings in the control's own XAML resolve against its properties, such as
            // HexColor.
            this.DataContext = this;
        }

        /// <summary>
        /// Defaults to white, matching the default HSV value (0, 0, 100) below.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
                        DependencyProperty.Register("SelectedColor", typeof(System.Drawing.Color), typeof(ColorPicker), new FrameworkPropertyMetadata(System.Drawing.Color.White));

        /// <summary>
        /// Gets or sets the hexadecimal color value.
        /// </summary>
        /// <value>The hexadecimal color value.</value>
        public String HexColor
        {
            get { return hexColor; }
            set
            {
                // A null or rejected value leaves hexColor and both colour properties unchanged
                // and raises no PropertyChanged.
                if (value != null)
                {
                    if (value.Length == 6)
                    {
                        // A six-letter colour name passes IsValidColor through its fallback but is
                        // rejected here, so only hex digits get through.
                        if (IsValidColor(value) && !System.Drawing.Color.FromName(value).IsKnownColor)
                        {
                            hexColor = value;
                            System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml("#" + hexColor);
                            // Colours whose red, green and blue are all 50 or below are ignored:
                            // "101010" changes nothing, while "330000" (red 51) is accepted.
                            if (color.R > 50 || color.G > 50 || color.B > 50)
                            {
                                SelectedColor = color;
                                // Setting the HSV value fires OnSelectedHsvColorChanged, which
                                // moves the indicators before the strip is redrawn with the new
                                // hue and saturation.
                                SelectedHsvColor = HsvColor.RgbToHsv(color);
                                DrawValueSlider();
                                OnPropertyChanged("HexColor");
                            }
                        }
                    }
                }
            }
        }

        private bool IsValidColor(string value)
        {
            // Matches three or six hex digits with no '#': "FFF" and "1A2B3C" pass, "#FFF" and
            // "12345" fall through to the colour-name test.
            if (System.Text.RegularExpressions.Regex.Match(value, "^(?:[0-9a-fA-F]{3}){1,2}$")
                  .Success) return true;
            return System.Drawing.Color.FromName(value).IsKnownColor;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copies the delegate first so a handler removed between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
        public System.Drawing.Color SelectedColor
        {
            get
            {
                return (System.Drawing.Color)GetValue(SelectedColorProperty);
            }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// The callback keeps the wheel selector and strip indicator positioned whenever this value
        /// changes, whatever the source of the change.
        /// </summary>
        public static readonly DependencyProperty SelectedHsvColorProperty =
                DependencyProperty.Register("SelectedHsvColor", typeof(HsvColor), typeof(ColorPicker),
        new FrameworkPropertyMetadata(new HsvColor(0, 0, 100), OnSelectedHsvColorChanged));

        public HsvColor SelectedHsvColor
        {
            get
            {
                return (HsvColor)GetValue(SelectedHsvColorProperty);
            }
            set { SetValue(SelectedHsvColorProperty, value); }
        }

        /// <summary>
        /// Static because dependency property callbacks are registered statically; it forwards the
        /// new and old values to the instance.
        /// </summary>
        public static void OnSelectedHsvColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker control = sender as ColorPicker;
            if (control != null)
            {
                HsvColor newColor = (HsvColor)e.NewValue;
                HsvColor oldColor = (HsvColor)e.OldValue;
                control.Hsv_ValueChanged(newColor, oldColor);
            }
        }
        /// <summary>
        /// Places the selector on a 132-pixel square whose centre is (66, 66), using the same angle
        /// convention as DrawHueRing and SelectColorAtPoint.
        /// </summary>
        private void Hsv_ValueChanged(HsvColor color, HsvColor oldColor)
        {
            int width = 132;
            int height = 132;

            int radius = Math.Min(width / 2, height / 2);

            double r = color.Hue * 2 * Math.PI / 360;
            double s = color.Saturation / 100.0;

            // Hue is the angle from the positive x axis and saturation the distance from the
            // centre; with y pointing down, angles increase clockwise on screen. Hue 0 at
            // saturation 100 gives x = 131, y = 66.
            double x = s * (radius - 1) * Math.Cos(r) + radius;
            double y = s * (radius - 1) * Math.Sin(r) + radius;

            double b = color.Value;
            // Subtracting 3 offsets the selector grid from the computed point; for the example
            // above its margin becomes (128, 63).
            var colorPickerMargin = new Thickness(x - 3, y - 3, 0, 0);
            selectorGrid.Margin = colorPickerMargin;

            // Brightness 20 to 100 maps to 0 to 122 pixels, plus 1 below 100: value 60 gives 40/80
            // × 122 + 1 = 62, value 100 gives 122.
            valueIndicator.Margin = new Thickness(((b - 20) / 80) * 122 + ((b < 100) ? 1 : 0), 0, 0, 0);
        }
        private int GetIntFromColorPart(int a, int b, int c)
        {
            // Packs three 0–255 parts into one 0xAABBCC integer: (1, 2, 3) gives 65536 + 512 + 3 =
            // 66051.
            return ((65536 * a) + (256 * b) + c);
        }
        public void DrawHueRing()
        {
            int width = 134;
            int height = 134;

            _pBitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Graphics g = Graphics.FromImage(_pBitmap);

            double radius = Math.Min(width / 2, height / 2);

            // Sixty rim colours, one every 6 degrees of hue, all at full saturation and
            // brightness.
            int colorsCount = 60;

            System.Drawing.Color[] colors = new System.Drawing.Color[colorsCount];

            for (int i = 0; i < colorsCount; i++)
            {
                int hue = i * 360 / colorsCount;

                colors[i] = HsvColor.HsvToColor((double)hue, 100, 100);
            }

            PointF[] points = new PointF[colorsCount];

            // Point i sits at angle 2πi/60 on a circle of radius 66 centred at (67, 67), so it
            // lines up with hue i × 6 in the colours array.
            for (int i = 0; i < colorsCount; i++)
            {
                double r = 2 * Math.PI * i / colorsCount;

                double s = (radius - 1) * Math.Cos(r);
                double u = (radius - 1) * Math.Sin(r);

                points[i] = new PointF((float)(s + radius), (float)(u + radius));
            }

            // The path gradient blends from the white centre out to the hue of each rim point, so
            // saturation grows with distance from the centre.
            System.Drawing.Drawing2D.PathGradientBrush pthGrBrush = new System.Drawing.Drawing2D.PathGradientBrush(points);

            pthGrBrush.CenterColor = HsvColor.HsvToColor(0, 0, 100);

            pthGrBrush.CenterPoint = new PointF((float)radius, (float)radius);

            pthGrBrush.SurroundColors = colors;

            // The fill is drawn without anti-aliasing and the border ring afterwards with it.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            g.FillEllipse(pthGrBrush, 0, 0, (float) radius * 2, (float) radius * 2);
            pthGrBrush.Dispose();

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            var linearGradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                new System.Drawing.Point(14, 0),
                new System.Drawing.Point(134, 134),
                ColorTranslator
                    .FromHtml("#4b4c4c"),
                ColorTranslator
                    .FromHtml("#282a30"));

            // A 3-pixel ring with a diagonal gradient from (14, 0) to (134, 134) is drawn around
            // the filled disc.
            g.DrawEllipse(new System.Drawing.Pen(linearGradientBrush, 3.0f), 1, 1, 131, 131);

            // The pixel buffer is read while locked; GDI+ 32bppArgb stores bytes in B, G, R, A
            // order, which matches WPF's Bgra32.
            System.Drawing.Imaging.BitmapData bmpdata = _pBitmap.LockBits(
                                new System.Drawing.Rectangle(0, 0, width, height),
                                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            int stride = bmpdata.Stride;
            // BitmapSource.Create takes the total buffer size, so stride × height for all 134
            // rows.
            int stride2 = stride * height;

            _pBitmapSource = BitmapSource
                .Create(width, height, 96, 96,
                        PixelFormats.Bgra32, null,
                        bmpdata.Scan0, stride2, stride);

            // Unlocked only after Create has read the pixels from Scan0.
            _pBitmap.UnlockBits(bmpdata);
        }
        private void DrawValueSlider()
        {
            int width = 128;
            int height = 5;

            _pBitmap?.Dispose();
            _pBitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Graphics g = Graphics.FromImage(_pBitmap);
            g.Dispose();

            var h = SelectedHsvColor;

            GradientStopCollection gsc = new GradientStopCollection();
            // The strip runs from brightness 20 on the left to 100 on the right at the current hue
            // and saturation, the same 20–100 range the slider handlers and the indicator use.
            var c1 = HsvColor.HsvToColor(h.Hue, h.Saturation, 20);
            var c2 = HsvColor.HsvToColor(h.Hue, h.Saturation, 100);
            gsc.Add(new GradientStop(System.Windows.Media.Color.FromRgb(c1.R, c1.G, c1.B), 0.0));
            gsc.Add(new GradientStop(System.Windows.Media.Color.FromRgb(c2.R, c2.G, c2.B), 1));

            LinearGradientBrush linearBrush = new LinearGradientBrush();
            linearBrush.StartPoint = new System.Windows.Point(0,0);
            linearBrush.EndPoint = new System.Windows.Point(1, 0);
            linearBrush.GradientStops = gsc;

            
            valueSlider.Width = width;
            valueSlider.Height = height;

            var rect = new System.Windows.Shapes.Rectangle {
                Width = width,
                Height = height,
                Fill = linearBrush,
                RadiusX = 2,
                RadiusY = 2
            };
            
            System.Windows.Size size = new System.Windows.Size(width, height);
            // The rectangle is not in the visual tree, so it must be measured and arranged by hand
            // or it would render with no size.
            rect.Measure(size);
            rect.Arrange(new
                    System.Windows.Rect(size));

            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height,
                                             96, // WPF's DPI, use 96 only.
                                             96, // WPF's DPI
                                             PixelFormats.Pbgra32);
            bmp.Render(rect);

            BitmapEncoder bmpEncoder = new BmpBitmapEncoder();
            bmpEncoder.Frames.Add(BitmapFrame.Create(bmp));

            // The rendered frame replaces the strip's image source on each redraw.
            valueSlider.Source = bmpEncoder.Frames[0];
        }

        private void ucColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // The wheel must be drawn before its bitmap source is assigned, and a colour must be
            // chosen before the strip is drawn from it.
            DrawHueRing();

            paletteImage.Source = _pBitmapSource;

            PickRandomColor();
            DrawValueSlider();
        }
        public void PickRandomColor()
        {
            Random random = new Random();
            // Picks hue 0–359 and saturation 0–99 at full brightness, so the HexColor setter below
            // always accepts the result.
            SelectedHsvColor = new HsvColor(random.Next(360), random.Next(100), 100);
            SelectedColor = HsvColor.HsvToColor(SelectedHsvColor);
            // The setter then derives SelectedHsvColor again from the rounded RGB value, which may
            // differ slightly from the random HSV.
            HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
        }

        private void imgPalette_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _paletteMouseDown = true;
            // Capturing the mouse keeps move and release events coming while the pointer is
            // dragged outside the wheel.
            paletteImage.CaptureMouse();

            System.Windows.Point point = e.GetPosition(paletteImage);

            SelectColorAtPoint(point);
        }

        private void imgPalette_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_paletteMouseDown) return;

            System.Windows.Point point = e.GetPosition(paletteImage);

            SelectColorAtPoint(point);
        }

        private void SelectColorAtPoint(System.Windows.Point point)
        {
            int width = 134;
            int height = 134;

            int radius = Math.Min(width / 2, height / 2);

            // Coordinates are shifted so the wheel centre (67, 67) becomes the origin.
            double x = point.X - width / 2;
            double y = point.Y - height / 2;

            double radians = Math.Atan2(y, x); //<-- in [-PI, PI]
            // Atan2 gives an angle in -π to π; adding 2π maps it to 0–2π so hue covers 0 to 360.
            if (radians < 0) radians += 2 * Math.PI;

            double len = Math.Sqrt((x * x) + (y * y));

            double hue = radians * 360 / (2 * Math.PI);
            // Distance is scaled to a radius of 67 and capped at 100. Point (67, 100) gives x = 0,
            // y = 33, hue 90 and saturation 33 × 100 / 67 ≈ 49.3.
            double saturation = Math.Min(100, len * 100 / (width / 2));
            // Picking on the wheel always resets brightness to full.
            int value = 100;
            // Recalculate specific Hsv object with latest values
            SelectedHsvColor = new HsvColor(hue, saturation, value);
            SelectedColor = HsvColor.HsvToColor(SelectedHsvColor);
            HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
            // The binding feeds SelectedColor through the main window's ColorToColorNameConverter
            // resource into its colour-name text box; this cast needs the application's main
            // window to be a MainWindow.
            var binding = new Binding("SelectedColor")
            {
                Source = this,
                Converter = (((MainWindow)Application.Current.MainWindow).ColorNameInput.FindResource("ColorToColorNameConverter") as IValueConverter),
                Mode = BindingMode.OneWay
            };
            ((MainWindow)Application.Current.MainWindow).ColorNameInput.SetBinding(TextBox.TextProperty, binding);
            // Hue and saturation have changed, so the brightness strip is redrawn.
            DrawValueSlider();
            
        }

        private void imgPalette_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            paletteImage.ReleaseMouseCapture();
            _paletteMouseDown = false;
        }

        private void valueSlider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _valueSliderMouseDown = true;
            valueSlider.CaptureMouse();

            System.Windows.Point point = e.GetPosition(valueSlider);

            var x = point.X;
            // The position across the strip maps to brightness 20–100; on a strip 128 pixels wide,
            // x = 64 gives 60.
            x = (x / valueSlider.ActualWidth) * 80 + 20;
            SelectedHsvColor = new HsvColor(SelectedHsvColor.Hue, SelectedHsvColor.Saturation, x);
            SelectedColor = HsvColor.HsvToColor(SelectedHsvColor);
            HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
            var binding = new Binding("SelectedColor")
            {
                Source = this,
                Converter = ((((MainWindow)Application.Current.MainWindow).ColorNameInput).FindResource("ColorToColorNameConverter") as IValueConverter),
                Mode = BindingMode.OneWay
            };
            ((MainWindow)Application.Current.MainWindow).ColorNameInput.SetBinding(TextBox.TextProperty, binding);
        }

        private void valueSlider_MouseMove(object sender, MouseEventArgs e)
        {

            if (_valueSliderMouseDown == false) return;

            System.Windows.Point point = e.GetPosition(valueSlider);

            var x = point.X;

            // While the mouse is captured, the position can fall outside the strip, so it is
            // clamped to keep brightness between 20 and 100.
            if (x < 0) x = 0;
            if (x > valueSlider.ActualWidth) x = valueSlider.ActualWidth;

            x = (x / valueSlider.ActualWidth) * 80 + 20;
            SelectedHsvColor = new HsvColor(SelectedHsvColor.Hue, SelectedHsvColor.Saturation, x);
            SelectedColor = HsvColor.HsvToColor(SelectedHsvColor);
            // Hue and saturation are unchanged here, so the strip keeps its gradient and only the
            // indicator moves.
            HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
        }

        private void valueSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            valueSlider.ReleaseMouseCapture();
            _valueSliderMouseDown = false;
        }

        private void BtnPresetClick(object sender, RoutedEventArgs e)
        {
            var btnPreset = sender as Button;
            // Tag must be set on each preset button; its text is the preset colour.
            String name = btnPreset.Tag.ToString();
            // A preset's Tag must be exactly six hex digits, without '#'; a colour name is ignored.
            if (name.Length == 6)
            {
                if ((IsValidColor(name)) && !System.Drawing.Color.FromName(name).IsKnownColor){

                    // The colour is set directly rather than through HexColor, then HexColor is
                    // set from its RGB digits.
                    System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml("#" + name);

                    SelectedColor = color;
                    SelectedHsvColor = HsvColor.RgbToHsv(color);
                    DrawValueSlider();
                    HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
                    var binding = new Binding("SelectedColor")
                    {
                        Source = this,
                        Converter = ((((MainWindow)Application.Current.MainWindow).ColorNameInput).FindResource("ColorToColorNameConverter") as IValueConverter),
                        Mode = BindingMode.OneWay
                    };
                    ((MainWindow)Application.Current.MainWindow)
                        .ColorNameInput

                            .SetBinding(
                                TextBox.TextProperty,
                                binding);

                    // Reports the preset as an analytics event with category "UI"; product name,
                    // action and the label built from color.Name are URL-escaped, and the product
                    // version is passed last.
                    IMeasurement evt = new EventMeasurement(Uri.EscapeDataString(((App)Application.Current).AppInfo.ProductName),
                        "UI",
                        Uri.EscapeDataString("Interaction with app"),
                        Uri.EscapeDataString(string.Format("Preset color: #{0}", color.Name)),
                        ((App)Application.Current).AppInfo.ProductVersion);

                    ((App)Application.Current).TrackMeasurement(evt);
                }
            }
        }
    }
}
