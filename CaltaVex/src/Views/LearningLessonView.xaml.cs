using System;
using System.Windows;
using System.Windows.Controls;
using BrideMex.Common;
using CaltaVex.Common.Browser;
using CaltaVex.Models;
using EO.WebBrowser;

namespace CaltaVex.Views
{
	// ReSharper disable once UnusedMember.Global
	public partial class LearningLessonView : UserControl, IBrowser
	{
		public LearningLessonView()
		{
			InitializeComponent();
			EoBrowser.WebView.BeforeRequestLoad += OnBeforeRequestLoad;
			EoBrowser.Closed += OnPageClosed;
		}

		/// <summary>
		/// The lesson closes with its page (GoBack with no history), so its category shows the
		/// lesson list again.
		/// </summary>
		private void OnPageClosed(object sender, EventArgs e)
		{
			var lesson = DataContext as Caliburn.Micro.IClose;
			if (lesson != null) lesson.TryCloseAsync();
		}

		// ReSharper disable once InconsistentNaming
		private void OnBeforeRequestLoad(object sender, BeforeRequestLoadEventArgs e)
		{
			// The request passes untouched and unlogged unless DataContext implements IFormQuery
			// and the request has headers.
			var context = DataContext as IFormQuery;
			if (context == null || e.Request == null || e.Request.Headers == null) return;

			EoBrowserEx.LogFormUrl(e.Request.Url);

			// Every URL reaching here is logged, but only form-redirect URLs get the header, and
			// an empty query adds nothing.
			if (!DdAssist.FormRedirectRegex.IsMatch(e.Request.Url)) return;

			string query = context.GetFormQuery();
			if (String.IsNullOrEmpty(query)) return;

			e.Request.Headers.Add("DdFormQuery", query);
		}

		public void GoBack()
		{
			// With no history, or a URL that forbids going back, the page is closed.
			if (EoBrowser.WebView.CanGoBack && !EoBrowserEx.ContainNoGoBackQuery(EoBrowser.WebView.Url))
				EoBrowser.WebView.GoBack();
			else
			{
				EoBrowser.WebView.Close(false);
			}
			
		}

		private void btnForward_Click(object sender, RoutedEventArgs e)
		{
			if (EoBrowser.WebView.CanGoForward)
				EoBrowser.WebView.GoForward();
		}

		/// <summary>
		/// Closes the web view whenever this control leaves the visual tree; the lesson itself
		/// stays open.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			EoBrowser.Closed -= OnPageClosed;
			EoBrowser.WebView.Close(false);
		}

		private void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
			EoBrowser.WebView.Reload(EoBrowser.WebView.IsLoading);
		}
	}
}
