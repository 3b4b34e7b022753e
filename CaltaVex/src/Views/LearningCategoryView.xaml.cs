using System.Windows.Controls;

namespace CaltaVex.Views
{
	// ReSharper disable once UnusedMember.Global
	public partial class LearningCategoryView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML; its list box ListBoxLessons shows the lessons (FilteredItems).
		/// </summary>
		public LearningCategoryView()
		{
			InitializeComponent();
		}
	}
}
