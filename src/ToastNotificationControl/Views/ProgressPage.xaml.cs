/*
 * Code-behind of ProgressPage; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace ToastNotificationControl.Views
{
	public partial class ProgressPage : UserControl
	{
		public ProgressPage()
		{
			InitializeComponent();
		}
	}
}
