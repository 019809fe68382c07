/*
 * Code-behind of MessagePage; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace ToastNotificationControl.Views
{
	public partial class MessagePage : UserControl
	{
		public MessagePage()
		{
			InitializeComponent();
		}
	}
}
