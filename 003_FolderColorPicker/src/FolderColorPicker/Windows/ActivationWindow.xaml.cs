using System.Windows;

namespace FolderColorPicker.Windows
{
	public partial class ActivationWindow
	{
		public ActivationWindow()
		{
			InitializeComponent();
		}

		public enum ActivationWindowState
		{
			EnteringNumber,
			Activating,
			SuccessCode,
			ErrorCode,
		}

		/// <summary>
		/// Plain auto-property with no change notification; bindings will not see updates made
		/// after the view reads it.
		/// </summary>
		public ActivationWindowState CurrentState
		{
			get; set;
		}

		void CloseButtonClicked(object sender, RoutedEventArgs e)
		{
			Close();
		}


	}
}
