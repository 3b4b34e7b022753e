using System.Windows.Controls;

namespace CaltaVex.Views
{
	// ReSharper disable once UnusedMember.Global
	public partial class RecommendationsView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML.
		/// </summary>
		public RecommendationsView()
		{
			InitializeComponent();
		}
	}
}
