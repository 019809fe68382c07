/*
 * Code-behind of LogPage; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace ToastNotificationControl.Views
{
	public partial class LogPage : UserControl
	{
		public LogPage()
		{
			InitializeComponent();
		}
	}
}
