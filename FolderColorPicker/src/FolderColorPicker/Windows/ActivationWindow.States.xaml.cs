/*
 * Drives the license activation window through four states held in a dependency property: entering
 * a key, activating, error and success. A key reaches the view model's ActivateCommand by pressing
 * Return, or by pasting text that, once trimmed and sanitized, is exactly 23 characters long. Each
 * change of CurrentState runs ChangeStateView, which checks the transition with
 * IsAllowedStateChange and then restyles the key box, buttons and panels. On success, a
 * slide-and-fade sequence swaps the registration panel for two step grids. The static Current
 * accessor reuses the open window, or creates a new one once the last was closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ColorPalette;
using Common.Animations;
using System.Windows.Media.Animation;
using Common.UI.Controls;
using Common.Helpers;

namespace FolderColorPicker.Windows
{
    public sealed partial class ActivationWindow
    {
        /// <summary>
        /// Shared instance handed out by Current, replaced whenever it is null or has been closed.
        /// </summary>
        private static ActivationWindow _current;
        /// <summary>
        /// Cached on first use by the paste or Return handlers, then reused for later activations.
        /// </summary>
        private ActivationViewModel _mainVM;


        /// <summary>
        /// IsAllowedStateChange defines the legal moves between these; no move out of SuccessCode
        /// is allowed, so once success is shown later changes leave the view as it is.
        /// </summary>
        public enum ActivationWindowState
        {
            EnteringNumber,
            Activating,
            ErrorCode,
            SuccessCode
        }

        public ActivationWindow()
        {
            InitializeComponent();

            // Pastes go through OnPaste so the box only ever receives the sanitized key, not the
            // raw clipboard text.
            DataObject.AddPastingHandler(KeyTextBox, OnPaste);
            KeyTextBox.Focus();
        }

        /// <summary>
        /// The default is EnteringNumber, so the first callback sees that as its old value, and
        /// ChangeStateView runs only when the stored value actually differs.
        /// </summary>
        public static DependencyProperty CurrentStateProperty = DependencyProperty.Register(
            "CurrentState", typeof (ActivationWindowState), typeof (ActivationWindow),
            new FrameworkPropertyMetadata(ActivationWindowState.EnteringNumber,
                ChangeStateView));

        public static ActivationWindow Current
        {
            get
            {
                // A closed WPF window cannot be shown again, so a fresh instance is built instead
                // of reusing it.
                if (_current == null || _current.IsClosed)
                {
                    _current = new ActivationWindow();
                }
                return _current;
            }
        }

        public ActivationWindowState CurrentState
        {
            get { return (ActivationWindowState) GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // With autoConvert set to true, data that can be converted to text also counts as
            // text.
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText) return;

            var text = e.SourceDataObject.GetData(DataFormats.Text) as string;

            // Caps the input before sanitizing; for example, a 60-character paste keeps only its
            // first 50 characters.
            if (text.Length > 50)
            {
                text = text.Substring(0, 50);
            }

            // Cancels the built-in paste, so the sanitized text set below is the only thing
            // inserted.
            e.CancelCommand();

            text = TextSanitizer.ParseActivationKey(text, true);

            // Deferred so the assignment runs after the cancelled paste has unwound and the box
            // shows the cleaned key.
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() => KeyTextBox.Text = text));

            // Only a sanitized result of exactly 23 characters activates on its own; anything else
            // just sits in the box. Both queued actions use Normal priority, so the text is set
            // before ActivateCommand runs.
            if (!string.IsNullOrEmpty(text) && (text.Length == 23))
            {
                // DataContext is read lazily because it may not be set yet in the constructor. The
                // cast throws if it is not an ActivationViewModel.
                if (_mainVM == null) _mainVM = (ActivationViewModel) DataContext;

                Application.Current.Dispatcher.BeginInvoke(
                                        System.Windows.Threading.DispatcherPriority.Normal,
                                        new Action(() => _mainVM.ActivateCommand.Execute(text)));
            }
        }

        void activationKey_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return starts activation; other keys are left to the text box.
            if (e.Key != Key.Return) return;

            if (_mainVM == null) _mainVM = (ActivationViewModel) DataContext;

            // Sends the box text as it stands; the 23-character check of the paste path does not
            // apply here.
            _mainVM.ActivateCommand.Execute(KeyTextBox.Text);
        }

        void activationKey_RealTextChanged(object sender, StringEventArgs e)
        {
            // Editing the key after a failure clears the red styling, because ErrorCode to
            // EnteringNumber is an allowed move.
            if (CurrentState == ActivationWindowState.ErrorCode)
                CurrentState = ActivationWindowState.EnteringNumber;
        }

        /// <summary>
        /// Returns whether the view may move from oldState to newState. For example, Activating to
        /// SuccessCode is true, while EnteringNumber to SuccessCode is false, and any move out of
        /// SuccessCode is false.
        /// </summary>
        private static bool IsAllowedStateChange(ActivationWindowState oldState,
            ActivationWindowState newState)
        {
            switch (newState)
            {
                case ActivationWindowState.EnteringNumber:
                    return (oldState == ActivationWindowState.Activating) ||
                    (oldState == ActivationWindowState.ErrorCode);
                case ActivationWindowState.Activating:
                    return (oldState == ActivationWindowState.EnteringNumber) ||
                    (oldState == ActivationWindowState.ErrorCode);
                case ActivationWindowState.ErrorCode:
                    return (oldState == ActivationWindowState.Activating) ||
                    (oldState == ActivationWindowState.EnteringNumber);
                case ActivationWindowState.SuccessCode:
                    return oldState == ActivationWindowState.Activating;
                default:
                    return false;
            }
        }

        private static void ChangeStateView(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var window = sender as ActivationWindow;
            if (window == null) return;

            // By now the property already holds the new value; a rejected move only skips
            // restyling. Setting SuccessCode while in EnteringNumber stores it but leaves the view
            // unchanged.
            if (!IsAllowedStateChange((ActivationWindowState) e.OldValue, (ActivationWindowState) e.NewValue))
            {
                return;
            }

            switch ((ActivationWindowState) e.NewValue)
            {
                case ActivationWindowState.EnteringNumber:
                    // Restores the neutral colors that ErrorCode replaces.
                    window.BusyIndicator.Visibility = Visibility.Hidden;

                    window.KeyTextBox.Background =
                        (Brush) new BrushConverter().ConvertFromString("#ffffff");
                    window.KeyTextBox.BorderBrush =
                        (Brush) new BrushConverter().ConvertFromString("#212429");
                    window.KeyTextBox.RealTextForeground =
                        (Brush) new BrushConverter().ConvertFromString("#333333");

                    window.KeyTextBox.IsEnabled = true;
                    window.KeyTextBox.Focus();

                    // Hides the step grids that the success sequence reveals, and shows the
                    // registration panel again.
                    window.FirstStepGrid.Visibility = Visibility.Hidden;
                    window.SecondStepGrid.Visibility = Visibility.Hidden;
                    window.RegisterPanel.Visibility = Visibility.Visible;


                    window.RegisterButton.Content = "Register";
                    window.RegisterButton.IsEnabled = true;
                    window.SecondaryButton.IsEnabled = true;
                    break;

                case ActivationWindowState.Activating:
                    // Locks input and both buttons while activation runs; the EnteringNumber and
                    // ErrorCode branches unlock them again.
                    window.KeyTextBox.IsEnabled = false;
                    window.SecondaryButton.IsEnabled = false;
                    window.BusyIndicator.Visibility = Visibility.Visible;

                    window.RegisterButton.Content = "Please wait...";
                    window.RegisterButton.IsEnabled = false;
                    break;

                case ActivationWindowState.ErrorCode:
                    window.BusyIndicator.Visibility = Visibility.Hidden;

                    // The red border, text and background stay until the text changes, which
                    // resets the state through activationKey_RealTextChanged.
                    window.KeyTextBox.BorderBrush =
                        (Brush) new BrushConverter().ConvertFromString("#ad1c1c");
                    window.KeyTextBox.RealTextForeground =
                        (Brush) new BrushConverter().ConvertFromString("#c01919");
                    window.KeyTextBox.Background =
                        (Brush) new BrushConverter().ConvertFromString("#392323");

                    window.KeyTextBox.IsEnabled = true;
                    window.KeyTextBox.Focus();

                    window.RegisterButton.IsEnabled = true;
                    window.RegisterButton.Content = "Register";
                    window.SecondaryButton.IsEnabled = true;

                    break;
                case ActivationWindowState.SuccessCode:

                    // Brings the window to the front so the success animation is seen even if
                    // focus moved away.
                    window.Topmost = true;
                    window.Activate();

                    //animation
                    int timeForAnimation = 300;

                    // ContentGrid slides to an X offset of -20 and fades out, with each step
                    // lasting 300 ms.
                    window.ContentGrid
                        .CreateAnimationList()
                        .EasingRenderTranslationSlideTo(timeForAnimation, -20,
                            null, new CubicEase())
                        .EasingRenderTranslationSlideTo(timeForAnimation, -20,
                            null, new CubicEase())
                        .EasingFadeOut(timeForAnimation, new CubicEase())
                        .Begin();

                    // The swap to the step grids runs in this animation's completion callback, so
                    // they appear only after the registration panel has faded out.
                    window.RegisterPanel
                        .CreateAnimationList()
                        .EasingRenderTranslationSlideTo(timeForAnimation, -20,
                            null, new CubicEase())
                        .EasingFadeOut(timeForAnimation, new CubicEase())
                        .Begin(delegate
                        {
                            // Opacity is set to 0 before the grids become visible, so they do not
                            // flash at full opacity before fading in.
                            window.FirstStepGrid.Opacity = 0;
                            window.FirstStepGrid.Visibility = Visibility.Visible;

                            window.SecondStepGrid.Opacity = 0;
                            window.SecondStepGrid.Visibility = Visibility.Visible;

                            window.RegisterPanel.Visibility = Visibility.Hidden;

                            window.ContentGrid.Visibility = Visibility.Hidden;
                            
                            // The grids start at an offset of 20 so they slide in from the right
                            // to 0, mirroring the -20 exit of the old content.
                            ControlsHelper.FindOrAddRenderTransform<TranslateTransform>(window.FirstStepGrid).X = 20;
                            ControlsHelper.FindOrAddRenderTransform<TranslateTransform>(window.SecondStepGrid).X = 20;
                            
                            window.FirstStepGrid
                                .CreateAnimationList()
                                .EasingRenderTranslationSlideTo(timeForAnimation, 0,
                                    null, new CubicEase())
                                .EasingFadeIn(timeForAnimation, new CubicEase())
                                .Begin();

                            window.SecondStepGrid
                                 .CreateAnimationList()
                                .EasingRenderTranslationSlideTo(timeForAnimation, 0,
                                null, new CubicEase())
                                .EasingFadeIn(timeForAnimation, new CubicEase())
                                .Begin();
                        });

                    break;
                default:
                    break;
            }
        }

        private void BtnSayThanks_Click(object sender, RoutedEventArgs e)
        {
            // The hide is only queued here and runs after Close has been called.
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() => Visibility = Visibility.Hidden));

            Close();
        }

        private void OnDragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left mouse button is pressed, so this handler must be
            // tied to a left-button press.
            DragMove();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkBtn_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
