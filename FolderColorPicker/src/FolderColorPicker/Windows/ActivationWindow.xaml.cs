/*
 * Closes the activation window when its close button is clicked.
 */
using System.Windows;

namespace FolderColorPicker.Windows
{
	public partial class ActivationWindow
	{
		void CloseButtonClicked(object sender, RoutedEventArgs e)
		{
			Close();
		}


	}
}
