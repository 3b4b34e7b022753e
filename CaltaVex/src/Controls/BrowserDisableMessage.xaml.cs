using System.Windows;
using System.Windows.Controls;

namespace CaltaVex.Controls
{
	/// <summary>
	/// Interaction logic for BrowserDisableMessage.xaml
	/// </summary>
	public partial class BrowserDisableMessage
	{
		/// <summary>
		/// The XAML declares no content, so this control shows nothing.
		/// </summary>
		public BrowserDisableMessage()
		{
			InitializeComponent();
		}
	}
}
