// Stand-in for Prism 6 (not served by NuGet here): shows a region's views in the control that carries its RegionName.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Prism.Regions
{
    /// <summary>
    /// Binds a control with a RegionName to the region of that name, taken from the region manager
    /// set on the control or on an element above it: a ContentControl shows the region's active
    /// view, an ItemsControl (a Selector or a FlyoutsControl too) shows all its views. The shell gets
    /// its manager only after its XAML has set the names, so a control whose manager is not found
    /// yet tries again each time it is loaded. Only touched once a RegionName is set, so callers
    /// without WPF never load it.
    /// </summary>
    static class RegionAdapter
    {
        /// <summary>Undoes the current binding of the control, so that a new name can take its place.</summary>
        static readonly DependencyProperty DetachProperty =
            DependencyProperty.RegisterAttached("Detach", typeof(Action), typeof(RegionAdapter));

        public static void OnRegionNameChanged(DependencyObject control, string regionName)
        {
            (control.GetValue(DetachProperty) as Action)?.Invoke();
            control.ClearValue(DetachProperty);
            if (string.IsNullOrEmpty(regionName) || !(control is ContentControl || control is ItemsControl)) return;
            if (TryAdapt(control, regionName) || !(control is FrameworkElement element)) return;

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                if (TryAdapt(element, regionName)) element.Loaded -= loaded;
            };
            element.Loaded += loaded;
            control.SetValue(DetachProperty, (Action)(() => element.Loaded -= loaded));
        }

        static bool TryAdapt(DependencyObject control, string regionName)
        {
            var manager = FindRegionManager(control);
            if (manager == null) return false;
            var region = manager.Regions[regionName];
            control.SetValue(DetachProperty, control is ContentControl content ? Adapt(content, region) : Adapt((ItemsControl)control, region));
            return true;
        }

        static IRegionManager FindRegionManager(DependencyObject element)
        {
            for (; element != null; element = ParentOf(element))
            {
                var manager = RegionManager.GetRegionManager(element);
                if (manager != null) return manager;
            }
            return null;
        }

        static DependencyObject ParentOf(DependencyObject element)
            => LogicalTreeHelper.GetParent(element)
               ?? (element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null);

        /// <summary>
        /// The content is the first active view. As with Prism, a view added while none is active
        /// becomes active, so views registered with the region are shown without navigation.
        /// </summary>
        static Action Adapt(ContentControl control, IRegion region)
        {
            void ShowActive(object sender, NotifyCollectionChangedEventArgs e) => control.Content = region.ActiveViews.FirstOrDefault();

            void ActivateAdded(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                    region.Activate(e.NewItems[0]);
            }

            region.ActiveViews.CollectionChanged += ShowActive;
            region.Views.CollectionChanged += ActivateAdded;
            if (!region.ActiveViews.Any() && region.Views.Any()) region.Activate(region.Views.First());
            ShowActive(null, null);
            return () =>
            {
                region.ActiveViews.CollectionChanged -= ShowActive;
                region.Views.CollectionChanged -= ActivateAdded;
                control.ClearValue(ContentControl.ContentProperty);
            };
        }

        /// <summary>Items declared in the control's XAML are moved into the region first.</summary>
        static Action Adapt(ItemsControl control, IRegion region)
        {
            if (control.ItemsSource == null && control.Items.Count > 0)
            {
                var declared = control.Items.Cast<object>().ToList();
                control.Items.Clear();
                foreach (var item in declared) region.Add(item);
            }
            control.ItemsSource = region.Views;
            return () => control.ClearValue(ItemsControl.ItemsSourceProperty);
        }
    }
}
