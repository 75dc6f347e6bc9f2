/*
 * Declares three attached properties: an integer hide level and two concealment flags, with
 * attributes aimed at TextBox elements. Each is registered with
 * FrameworkPropertyMetadataOptions.Inherits, so a value set on an ancestor element flows down to
 * its descendants unless a descendant sets its own. Each property gets the static Get/Set pair
 * that WPF and XAML use to read and write attached properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.UserModulePreset.Features.Module.Converters
{
    /// <summary>
    /// Holds only static members and serves as the owner type passed to each RegisterAttached call
    /// below.
    /// </summary>
    internal sealed class HideableFieldsExtensions
    {
        /// <summary>
        /// The attribute only limits where design tools offer the property; the setter below still
        /// accepts any DependencyObject.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static Int32 GetEntityHideLevel(DependencyObject d)
        {
            // Unboxes the stored value, which is 0 when neither this element nor any ancestor has
            // set it.
            return (int)d.GetValue(EntityHideLevelProperty);
        }

        // Using a DependencyProperty as the backing store for EntityHideLevel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EntityHideLevelProperty =
            DependencyProperty.RegisterAttached("EntityHideLevel", typeof(Int32), typeof(HideableFieldsExtensions), new FrameworkPropertyMetadata((Int32)0, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetEntityHideLevel(DependencyObject obj, Int32 value)
        {
            obj.SetValue(EntityHideLevelProperty, value);
        }

        /// <summary>
        /// Defaults to false, so a field counts as concealed only when it or an ancestor sets this
        /// to true.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static Boolean GetIsConcealed(DependencyObject d)
        {
            return (Boolean)d.GetValue(IsConcealedProperty);
        }

        public static void SetIsConcealed(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsConcealedProperty, value);
        }

        // Using a DependencyProperty as the backing store for IsConcealed.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsConcealedProperty =
            DependencyProperty.RegisterAttached("IsConcealed", typeof(Boolean), typeof(HideableFieldsExtensions), new FrameworkPropertyMetadata((Boolean)false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Inherits independently of IsConcealed, so an element can have one flag set without the
        /// other.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static Boolean GetIsHideButtonConcealed(DependencyObject d)
        {
            return (Boolean)d.GetValue(IsHideButtonConcealedProperty);
        }

        public static void SetIsHideButtonConcealed(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsHideButtonConcealedProperty, value);
        }

        // Using a DependencyProperty as the backing store for IsHideButtonConcealed.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsHideButtonConcealedProperty =
            DependencyProperty.RegisterAttached("IsHideButtonConcealed", typeof(Boolean), typeof(HideableFieldsExtensions), new FrameworkPropertyMetadata((Boolean)false, FrameworkPropertyMetadataOptions.Inherits));
    }
}
