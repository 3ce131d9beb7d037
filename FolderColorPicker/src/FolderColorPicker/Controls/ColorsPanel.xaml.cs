/*
 * Shows a collection of colors as color views in a wrap panel and keeps the views in step with the
 * collection. Assigning AssociatedColorsCollection rebuilds the views and moves the change
 * subscription to the new collection; later additions, removals and resets then add or detach
 * single views. Each view binds its folder icon bitmap to this panel's OriginalFolderIconBitmap
 * and reports apply and remove clicks back here. Activation and license checks run there before
 * the panel raises ColorizingInvoked or removes the color, and each action is recorded as a usage
 * measurement.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Drawing;
using System.Windows.Media;
using ColorPalette;
using GoogleAnalytics;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using Action = System.Action;
using FontStyle = System.Drawing.FontStyle;
using Bitmap = System.Drawing.Bitmap;

namespace FolderColorPicker.Controls
{
    /// <summary>
    /// Логика взаимодействия для ColorsPanel.xaml
    /// </summary>
    public sealed partial class ColorsPanel : UserControl
    {
        public ColorsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The changed callback runs whenever the value changes, including to or from null, and it
        /// is what links the panel to the collection.
        /// </summary>
        public static readonly
            DependencyProperty AssociatedColorsCollectionProperty =
                DependencyProperty.Register(
                    "AssociatedColorsCollection",
                    typeof(ColorDataCollection),
                    typeof(ColorsPanel),
                    new FrameworkPropertyMetadata(null,
                        OnAssociatedColorsCollectionChanged));

        public ColorDataCollection AssociatedColorsCollection
        {
            get { return (ColorDataCollection) GetValue(AssociatedColorsCollectionProperty); }
            set { SetValue(AssociatedColorsCollectionProperty, value); }
        }

        public static void OnAssociatedColorsCollectionChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // The casts accept null, so clearing the property only detaches the old collection.
            if (sender is ColorsPanel)
            {
                var newCollection =
                    (ColorDataCollection) e.NewValue;
                var oldCollection = (ColorDataCollection) e.OldValue;

                ((ColorsPanel) sender).UpdateColorsCollection(newCollection,
                    oldCollection);
            }
        }

        private void UpdateColorsCollection(
            ColorDataCollection newCollection,
            ColorDataCollection oldCollection)
        {
            // Unsubscribing stops the old collection's later changes from reaching this panel, and
            // clearing removes every view built from it.
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= ColorsCollection_CollectionChanged;
                ColorsWrapPanel.Children.Clear();
            }

            if (newCollection != null)
            {
                foreach (var colorData in
                    newCollection)
                {
                    ColorsWrapPanel.Children.Add(CreateColorView(colorData));
                }
                // Views for the current items are built once here; only changes made after this
                // point arrive through the handler.
                newCollection.CollectionChanged += ColorsCollection_CollectionChanged;
            }
        }


        public static readonly DependencyProperty OriginalFolderIconBitmapProperty =
            DependencyProperty.Register("OriginalFolderIconBitmap", typeof(Bitmap), typeof(ColorsPanel),
                new UIPropertyMetadata(null));

        public Bitmap OriginalFolderIconBitmap
        {
            get { return (Bitmap) GetValue(OriginalFolderIconBitmapProperty); }
            set { SetValue(OriginalFolderIconBitmapProperty, value); }
        }

        /// <summary>
        /// Raised with the clicked view's color once the license checks pass; the panel itself
        /// recolors nothing.
        /// </summary>
        public event Action<System.Drawing.Color> ColorizingInvoked;

        private void OnColorizingInvoked(System.Drawing.Color color)
        {
            if (ColorizingInvoked != null)
            {
                ColorizingInvoked(color);
            }
        }

        /// <summary>
        /// Only additions, removals and resets are handled; Move and Replace leave the views
        /// unchanged.
        /// </summary>
        private void ColorsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var colorData in e.NewItems)
                    {
                        ColorsWrapPanel.Children.Add(CreateColorView(
                            (ColorData) colorData));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems)
                    {
                        var removedColorData = (ColorData) oldItem;
                        // Walking backwards keeps the remaining indices valid as RemoveAt shifts
                        // later children down, and every view whose data compares equal to the
                        // removed item is detached.
                        for (var index = ColorsWrapPanel.Children.Count - 1;
                            index >= 0;
                            index--)
                        {
                            var colorView = ColorsWrapPanel.Children[index] as ColorViewControl;

                            if (colorView != null &&
                                colorView.AssociatedColorData == removedColorData)
                            {
                                // Clearing the binding and unhooking both handlers drops the
                                // view's links back to this panel before it leaves the tree.
                                BindingOperations.ClearBinding(colorView, ColorViewControl.OriginalFolderIconBitmapProperty);
                                colorView.RemoveInvoked -= OnColorViewRemoveInvoked;
                                colorView.ApplyClick -= OnColorViewApplyClick;
                                ColorsWrapPanel.Children.RemoveAt(index);
                            }
                        }
                    }
                    break;
                // A reset carries no item list, so all color views are removed.
                case NotifyCollectionChangedAction.Reset:
                    for (var index = ColorsWrapPanel.Children.Count - 1;
                        index >= 0;
                        index--)
                    {
                        var colorView = ColorsWrapPanel.Children[index] as ColorViewControl;

                        if (colorView != null)
                        {
                            BindingOperations.ClearBinding(colorView, ColorViewControl.OriginalFolderIconBitmapProperty);
                            colorView.RemoveInvoked -= OnColorViewRemoveInvoked;
                            colorView.ApplyClick -= OnColorViewApplyClick;
                            ColorsWrapPanel.Children.RemoveAt(index);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Each new view gets two handlers and one binding here, and the Remove and Reset branches
        /// undo exactly these three links.
        /// </summary>
        private ColorViewControl CreateColorView(ColorData colorData)
        {
            var colorView = new ColorViewControl
            {
                AssociatedColorData = colorData
            };

            colorView.RemoveInvoked += OnColorViewRemoveInvoked;
            colorView.ApplyClick += OnColorViewApplyClick;

            // Because the binding takes its value from this panel by path, a later change to
            // OriginalFolderIconBitmap reaches every view without rebuilding them.
            var bitmapBinding = new Binding("OriginalFolderIconBitmap")
            {
                Source = this
            };

            BindingOperations.SetBinding(
                colorView, ColorViewControl.OriginalFolderIconBitmapProperty,
                bitmapBinding);
            return colorView;
        }

        /// <summary>
        /// Two gates run in order, activation and then license. When one fails, the activation
        /// window is shown and the check runs once more; a second failure returns without applying
        /// or recording anything.
        /// </summary>
        private void OnColorViewApplyClick(ColorViewControl colorView)
        {
            if (!LicenseManager.Instance.IsActivated(
                true))
            {
                if (Application.Current.MainWindow != null)
                {
                    ((MainWindow) Application.Current.MainWindow).ActivationVm.ShowActivationWindow();
                }

                if (!LicenseManager.Instance.IsActivated(
                    true))
                {
                    return;
                }
            }

            if (Application.Current.MainWindow != null)
            {
                var activationViewModel = ((MainWindow) Application.Current.MainWindow).ActivationVm;

                if (!activationViewModel.CheckLicense(true))
                {
                    activationViewModel.ShowActivationWindow();

                    if (!activationViewModel.CheckLicense(true))
                    {
                        return;
                    }
                }
            }
            
            // The color reaches ColorizingInvoked subscribers only after both gates pass.
            OnColorizingInvoked(colorView.AssociatedColorData.AssignedColor);

            // The event label puts the color's Name after a '#' and escapes it, as it does the
            // product name, before handing it to the tracker.
            IMeasurement measurement = new EventMeasurement(
                System.Uri.EscapeDataString(((App)Application.Current).AppInfo.ProductName),
                "UI",
                System.Uri.EscapeDataString("Interaction with app"),
                System.Uri.EscapeDataString(
                    string.Format("Apply color: #{0}",
                        colorView.AssociatedColorData.AssignedColor.Name)),
                ((App)Application.Current).AppInfo.ProductVersion
                );

            ((App)Application.Current).TrackMeasurement(measurement);
        }

        /// <summary>
        /// Unlike apply, the activation and license helpers here only show the activation window
        /// and never block the removal.
        /// </summary>
        private void OnColorViewRemoveInvoked(ColorViewControl colorView)
        {
            EnsureActivated();

            AssociatedColorsCollection.Remove(
                colorView.AssociatedColorData);

            EnsureLicense();

            var mainWindow = (MainWindow) Application.Current.MainWindow;

            // The add button is re-enabled only when neither the removed color nor the name typed
            // in the input is still in the main window's folder colors collection.
            if (!mainWindow.FolderColorsPanel.AssociatedColorsCollection.Contains(
                colorView.AssociatedColorData)
                &&
                !mainWindow.FolderColorsPanel.AssociatedColorsCollection.Contains(
                    mainWindow.ColorNameInput.Text))
            {
                mainWindow.AddColorButton.IsEnabled = true;
            }

            IMeasurement measurement = new EventMeasurement(
                System.Uri.EscapeDataString(((App)Application.Current).AppInfo.ProductName),
                "UI",
                System.Uri.EscapeDataString("Interaction with app"),
                System.Uri.EscapeDataString(
                    string.Format("Remove color: #{0}",
                        colorView.AssociatedColorData.AssignedColor.Name)),
                ((App) Application.Current).AppInfo.ProductVersion
            );

            ((App)Application.Current).TrackMeasurement(measurement);
        }

        /// <summary>
        /// Does nothing without a main window; otherwise it shows the activation window when
        /// activation is missing, without checking again.
        /// </summary>
        private void EnsureActivated()
        {
            if (Application.Current.MainWindow == null)
                return;

            var activationViewModel = ((MainWindow) Application.Current.MainWindow).ActivationVm;

            if (!LicenseManager.Instance.IsActivated(
                true))
            {
                activationViewModel.ShowActivationWindow();
            }
        }
        
        /// <summary>
        /// Follows the same pattern as EnsureActivated, but is driven by the view model's license
        /// check.
        /// </summary>
        private void EnsureLicense()
        {
            if (Application.Current.MainWindow == null)
                return;

            var activationViewModel = ((MainWindow)Application.Current.MainWindow).ActivationVm;

            if (!activationViewModel.CheckLicense(true))
            {
                activationViewModel.ShowActivationWindow();
            }
        }
    }
}
