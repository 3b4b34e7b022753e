using System.Windows.Controls;

namespace CaltaVex.Views
{
	// ReSharper disable once UnusedMember.Global
	public partial class RecommendationView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML.
		/// </summary>
		public RecommendationView()
		{
			InitializeComponent();
		}

	}
}
