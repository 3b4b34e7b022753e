// Stand-in for the WPF platform part of Caliburn.Micro (not served here): the XAML namespace the views import as xmlns:cal.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
