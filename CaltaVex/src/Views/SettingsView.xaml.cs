/*
 * Settings window that, once loaded, switches its own rendering to software only through its
 * HwndSource composition target.
 */
using System.Windows;
using System.Windows.Interop;

namespace CaltaVex.Views
{
	// ReSharper disable once UnusedMember.Global
	public partial class SettingsView : Window
	{
		public SettingsView()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		// ReSharper disable once InconsistentNaming
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
			HwndTarget hwndTarget = hwndSource.CompositionTarget;
			// This setting applies only to this window's target, not to other windows.
			hwndTarget.RenderMode = RenderMode.SoftwareOnly;
		}
	}
}
