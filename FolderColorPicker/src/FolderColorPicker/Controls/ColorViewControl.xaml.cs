/*
 * Shows one color item as a tile whose label is bound to the item's Name, and retints the preview
 * icon with the item's AssignedColor whenever a new item is assigned. The preview bitmap sits in a
 * dependency property so a parent can bind it. Button clicks are passed on as ApplyClick and
 * RemoveInvoked events that carry the control itself, so one handler can serve many tiles.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using UserControl = System.Windows.Controls.UserControl;

namespace FolderColorPicker.Controls
{
    /// <summary>
    /// Логика взаимодействия для ColorViewControl.xaml
    /// </summary>
    public sealed partial class ColorViewControl : UserControl
    {
        public ColorViewControl()
        {
            // InitializeComponent has to run first, because it sets the NameTextBlock field that
            // the binding below uses.
            InitializeComponent();

            // The binding path runs through AssociatedColorData, so the label follows a newly
            // assigned color item.
            NameTextBlock.SetBinding(
                System.Windows.Controls.TextBlock.TextProperty,
                    new Binding("AssociatedColorData.Name")
                    {
                        Source = this
                    });
        }

        /// <summary>
        /// The default value is null, and the change callback retints the icon each time a
        /// different item is assigned.
        /// </summary>
        public static readonly DependencyProperty AssociatedColorDataProperty =
            DependencyProperty.Register(
                "AssociatedColorData",
                typeof(ColorData),
                typeof(ColorViewControl),
                new FrameworkPropertyMetadata(
                    null,
                    OnAssociatedColorDataChanged));

        public ColorData AssociatedColorData
        {
            get { return (ColorData)GetValue(AssociatedColorDataProperty); }
            set { SetValue(AssociatedColorDataProperty, value); }
        }

        /// <summary>
        /// Dependency property callbacks must be static, so this one casts the old and new values
        /// and passes them to the instance overload.
        /// </summary>
        public static void OnAssociatedColorDataChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (sender is ColorViewControl)
            {
                var newValue = (ColorData)e.NewValue;
                var oldValue = (ColorData)e.OldValue;

                ((ColorViewControl)sender).OnAssociatedColorDataChanged(newValue, oldValue);
            }
        }

        /// <summary>
        /// A null item tints the preview with Transparent instead of leaving the previous color in
        /// place.
        /// </summary>
        private void OnAssociatedColorDataChanged(ColorData newValue, ColorData oldValue)
        {
            ColorizedIcon.BlendColor = newValue != null
                ? newValue.AssignedColor
                : Color.Transparent;
        }

        /// <summary>
        /// No change callback is registered, so setting the bitmap runs no logic in this control.
        /// </summary>
        public static readonly DependencyProperty OriginalFolderIconBitmapProperty =
            DependencyProperty.Register("OriginalFolderIconBitmap", typeof(Bitmap), typeof(ColorViewControl),
                new FrameworkPropertyMetadata(null));

        public Bitmap OriginalFolderIconBitmap
        {
            get { return (Bitmap)GetValue(OriginalFolderIconBitmapProperty); }
            set { SetValue(OriginalFolderIconBitmapProperty, value); }
        }

        /// <summary>
        /// The control passes itself as the argument, so a handler shared by many tiles can tell
        /// which one asked to be removed.
        /// </summary>
        public event Action<ColorViewControl> RemoveInvoked;

        private void OnRemoveInvoked()
        {
            // Without this check, raising the event with no handlers attached would throw a
            // NullReferenceException.
            if (RemoveInvoked != null)
            {
                RemoveInvoked(this);
            }
        }

        public event Action<ColorViewControl> ApplyClick;

        private void OnApplyClick()
        {
            if (ApplyClick != null)
            {
                ApplyClick(this);
            }
        }

        private void FolderApply_OnClick(object sender, RoutedEventArgs e)
        {
            OnApplyClick();
        }

        private void FolderDelete_OnClick(object sender, RoutedEventArgs e)
        {
            OnRemoveInvoked();
        }
    }
}
