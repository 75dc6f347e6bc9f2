/*
 * Declares the type-to-template pairs and their list used by the dynamic template selector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.TemplateSelectors {
    /// <summary>
    /// A DependencyObject, so both values can be set in XAML and bound.
    /// </summary>
    public sealed class Template : DependencyObject {

        /// <summary>
        /// The type an item must be an instance of for this pair to match.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Type), typeof(Template));

        public static readonly DependencyProperty DataTemplateProperty =
            DependencyProperty.Register("DataTemplate", typeof(DataTemplate), typeof(Template));

        public Type Value
        {
            get => (Type)GetValue(ValueProperty);
            set { SetValue(ValueProperty, value); }
        }

        public DataTemplate DataTemplate
        {
            get => (DataTemplate)GetValue(DataTemplateProperty);
            set { SetValue(DataTemplateProperty, value); }
        }
    }

    /// <summary>
    /// A named list type, so it can be created in XAML as a property value.
    /// </summary>
    public sealed class TemplateCollection : List<Template> { }
}
