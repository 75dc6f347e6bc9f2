// Stand-in for MahApps.Metro 1.x (not served by NuGet here): only the members this program calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MahApps.Metro.Controls
{
    /// <summary>The window edge a flyout is docked to.</summary>
    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// A panel docked to one edge of its host, shown only while IsOpen, with its Header above the
    /// content.
    /// </summary>
    public class Flyout : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(Flyout), new PropertyMetadata(null));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(Position), typeof(Flyout),
            new PropertyMetadata(Position.Left, (d, e) => ((Flyout)d).DockTo((Position)e.NewValue)));

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        static Flyout()
        {
            BackgroundProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(SystemColors.WindowBrush));
        }

        public Flyout()
        {
            Template = DefaultTemplate;
            Visibility = Visibility.Collapsed;
            SetResourceReference(BackgroundProperty, "WhiteColorBrush");
            SetResourceReference(ForegroundProperty, "BlackColorBrush");
            DockTo(Position);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        private void DockTo(Position position)
        {
            bool vertical = position == Position.Left || position == Position.Right;
            HorizontalAlignment = !vertical ? HorizontalAlignment.Stretch
                : position == Position.Left ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            VerticalAlignment = vertical ? VerticalAlignment.Stretch
                : position == Position.Top ? VerticalAlignment.Top : VerticalAlignment.Bottom;
        }

        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Top);
            header.SetValue(MarginProperty, new Thickness(10, 8, 10, 8));
            header.SetValue(TextElement.FontSizeProperty, 20.0);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(MarginProperty, new TemplateBindingExtension(PaddingProperty));
            dock.AppendChild(header);
            dock.AppendChild(content);
            border.AppendChild(dock);
            var template = new ControlTemplate(typeof(Flyout)) { VisualTree = border };
            template.Seal();
            return template;
        }
    }

    /// <summary>Hosts flyouts on top of each other, each docked to its own edge.</summary>
    public class FlyoutsControl : ItemsControl
    {
        private static readonly ItemsPanelTemplate OverlayPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));

        public FlyoutsControl()
        {
            ItemsPanel = OverlayPanel;
        }
    }
}
