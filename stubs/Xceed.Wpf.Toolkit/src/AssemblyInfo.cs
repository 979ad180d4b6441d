// Stands in for the Xceed.Wpf.Toolkit assembly's XAML namespace mapping: the views name its
// controls through the xctk URI.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
