using System.Windows.Controls;

namespace CaltaVex.Views
{
	// ReSharper disable once UnusedMember.Global
	public partial class LearningCategoryView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML, a single list box named ListBoxInvoices.
		/// </summary>
		public LearningCategoryView()
		{
			InitializeComponent();
		}
	}
}
