// Stands in for Xceed.Wpf.Toolkit.BusyIndicator: a content control that, while IsBusy, covers its
// content with a veil showing BusyContent.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register(
            nameof(BusyContent), typeof(object), typeof(BusyIndicator), new PropertyMetadata("Please wait..."));

        private static readonly ControlTemplate BusyTemplate = CreateTemplate();

        public BusyIndicator()
        {
            Template = BusyTemplate;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        /// <summary>
        /// The content, and over it a veil that is shown only while busy and takes the clicks.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var message = new FrameworkElementFactory(typeof(ContentPresenter));
            message.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(BusyContentProperty));
            message.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            message.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            var veil = new FrameworkElementFactory(typeof(Border));
            veil.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0xA0, 0xFF, 0xFF, 0xFF)));
            // The veil shows the moment IsBusy turns true, with only the message; the toolkit's
            // control waits for DisplayAfter and adds a progress bar.
            veil.SetBinding(VisibilityProperty, new Binding(nameof(IsBusy))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            veil.AppendChild(message);

            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            root.AppendChild(veil);
            return new ControlTemplate(typeof(BusyIndicator)) { VisualTree = root };
        }
    }
}
