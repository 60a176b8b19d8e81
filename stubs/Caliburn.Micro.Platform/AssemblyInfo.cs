// Stand-in for the WPF part of Caliburn.Micro (own code, not the real library): XAML namespace mapping.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsPrefix("http://www.caliburnproject.org", "cal")]
