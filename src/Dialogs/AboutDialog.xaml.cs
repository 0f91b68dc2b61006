using System.Windows;
using System.Windows.Controls;
using IxriNo.UIToolkit;

namespace IxriNo.W3DEx.Dialogs
{
	/// <summary>
	/// Interaction logic for AboutDialog.xaml
	/// </summary>
	public partial class AboutDialog : IxriNoWindow
	{
		/// <summary>
		/// The About window has no logic; its content is defined entirely in XAML.
		/// </summary>
		public AboutDialog()
		{
			InitializeComponent();
		}
	}
}
