/*
 * Code-behind of BeingBrowsedPage; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace ToastNotificationControl.Views
{
	public partial class BeingBrowsedPage : UserControl
	{
		public BeingBrowsedPage()
		{
			InitializeComponent();
		}
	}
}
