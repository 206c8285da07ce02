// Part of the replacement of the Caliburn.Micro WPF platform assembly (the Caliburn.Micro package,
// not served): maps both XAML namespaces the views use to the attached properties
// (Caliburn.Micro.Xaml: Message, Action, View) and to Caliburn.Micro.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro.Xaml")]
[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsDefinition("http://caliburnmicro.com", "Caliburn.Micro.Xaml")]
[assembly: XmlnsDefinition("http://caliburnmicro.com", "Caliburn.Micro")]
[assembly: XmlnsPrefix("http://caliburnmicro.com", "cal")]
