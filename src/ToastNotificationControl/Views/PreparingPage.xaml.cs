/*
 * Code-behind of PreparingPage; the constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace ToastNotificationControl.Views
{
	public partial class PreparingPage : UserControl
	{
		public PreparingPage()
		{
			InitializeComponent();
		}
	}
}
