/*
 * Code-behind of FinishPage; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace ToastNotificationControl.Views
{
	public partial class FinishPage : UserControl
	{
		public FinishPage()
		{
			InitializeComponent();
		}
	}
}
