/*
 * One entry of a DynamicTemplateSelector list: Value is the type to match and DataTemplate the
 * template to return; both are dependency properties so XAML can set or bind them.
 */
using System;
using System.Windows;

namespace Daltetia.Host.Infrastructure.TemplateSelectors
{
    public sealed class Template : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof (Type), typeof (Template));

        public static readonly DependencyProperty DataTemplateProperty =
            DependencyProperty.Register("DataTemplate", typeof (DataTemplate), typeof (Template));

        public Type Value
        {
            get => (Type) GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public DataTemplate DataTemplate
        {
            get => (DataTemplate) GetValue(DataTemplateProperty);
            set => SetValue(DataTemplateProperty, value);
        }
    }
}
