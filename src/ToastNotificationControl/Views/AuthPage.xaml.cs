/*
 * Code-behind of AuthPage; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace ToastNotificationControl.Views
{
	public partial class AuthPage : UserControl
	{
		public AuthPage()
		{
			InitializeComponent();
		}
	}
}
