// Stand-in for Prism 6 (not served by NuGet here): only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Microsoft.Practices.ServiceLocation;

namespace Prism.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; set; }
        object Context { get; set; }
        IRegionManager RegionManager { get; set; }
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        IRegionManager Add(object view);
        IRegionManager Add(object view, string viewName);
        void Remove(object view);
        void Activate(object view);
        void Deactivate(object view);
        object GetView(string viewName);
        void RequestNavigate(Uri target, NavigationParameters navigationParameters);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        bool Remove(string regionName);
        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
        void RequestNavigate(string regionName, Uri source);
        void RequestNavigate(string regionName, string source);
        void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    /// <summary>Implemented by a view or its DataContext to take part in navigation.</summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        /// <summary>The first value under the key, or null.</summary>
        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public int Count => _entries.Count;

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in _entries)
            {
                if (e.Key == key && e.Value is T typed) { value = typed; return true; }
            }
            value = default(T);
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NavigationContext
    {
        public NavigationContext(IRegion region, Uri uri, NavigationParameters parameters)
        {
            Region = region;
            Uri = uri;
            // In this stub the query of the uri is not parsed into Parameters, unlike Prism, whose
            // NavigationContext adds the query's pairs to them.
            Parameters = parameters ?? new NavigationParameters();
        }

        public IRegion Region { get; }
        public Uri Uri { get; }
        public NavigationParameters Parameters { get; }
    }

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }
        void Attach();
    }

    /// <summary>Behaviour types by key; the RegionManager attaches one of each to every region it creates.</summary>
    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        bool ContainsKey(string behaviorKey);
        IRegionBehavior CreateFromKey(string key);
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
                throw new ArgumentException($"{behaviorType} does not implement IRegionBehavior.", nameof(behaviorType));
            lock (_types)
                if (!_types.ContainsKey(behaviorKey)) _types.Add(behaviorKey, behaviorType);
        }

        public bool ContainsKey(string behaviorKey)
        {
            lock (_types) return _types.ContainsKey(behaviorKey);
        }

        public IRegionBehavior CreateFromKey(string key)
        {
            Type type;
            lock (_types)
                if (!_types.TryGetValue(key, out type)) throw new ArgumentException($"No region behavior is registered under '{key}'.", nameof(key));
            // The behavior is created with Activator, so it needs a public parameterless
            // constructor; Prism's factory resolves the type through its service locator instead.
            return (IRegionBehavior)Activator.CreateInstance(type);
        }

        public IEnumerator<string> GetEnumerator()
        {
            lock (_types) return _types.Keys.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    sealed class ViewsCollection : ReadOnlyObservableCollection<object>, IViewsCollection
    {
        public ViewsCollection(ObservableCollection<object> items) : base(items) { }
    }

    /// <summary>
    /// A named set of views, some of them active. Navigation shows one view at a time: the target
    /// becomes active and the other active views are deactivated.
    /// </summary>
    public class Region : IRegion
    {
        readonly ObservableCollection<object> _views = new ObservableCollection<object>();
        readonly ObservableCollection<object> _active = new ObservableCollection<object>();
        readonly Dictionary<string, object> _named = new Dictionary<string, object>();

        public Region()
        {
            Views = new ViewsCollection(_views);
            ActiveViews = new ViewsCollection(_active);
        }

        public string Name { get; set; }
        public object Context { get; set; }
        public IRegionManager RegionManager { get; set; }
        public IViewsCollection Views { get; }
        public IViewsCollection ActiveViews { get; }

        public IRegionManager Add(object view) => Add(view, null);

        public virtual IRegionManager Add(object view, string viewName)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (_views.Contains(view)) throw new InvalidOperationException($"The view is already in region '{Name}'.");
            if (viewName != null)
            {
                if (_named.ContainsKey(viewName)) throw new InvalidOperationException($"Region '{Name}' already holds a view named '{viewName}'.");
                _named.Add(viewName, view);
            }
            _views.Add(view);
            return RegionManager;
        }

        public virtual void Remove(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));
            _active.Remove(view);
            _views.Remove(view);
            foreach (var key in _named.Where(p => p.Value == view).Select(p => p.Key).ToList())
                _named.Remove(key);
        }

        public virtual void Activate(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));
            if (!_active.Contains(view)) _active.Add(view);
        }

        public virtual void Deactivate(object view) => _active.Remove(view);

        public object GetView(string viewName) => _named.TryGetValue(viewName, out var view) ? view : null;

        /// <summary>
        /// Shows the view exported under the target's contract name: a view already in the region
        /// is reused when it stands under that name (or type name) and, if it is INavigationAware,
        /// accepts the navigation; otherwise the view is resolved from the ServiceLocator and added.
        /// </summary>
        public virtual void RequestNavigate(Uri target, NavigationParameters navigationParameters)
        {
            // This stub asks no IConfirmNavigationRequest view whether navigation may go ahead and
            // keeps no navigation journal, unlike Prism's region navigation service.
            if (target == null) throw new ArgumentNullException(nameof(target));
            var contract = target.OriginalString.Split('?')[0];
            var context = new NavigationContext(this, target, navigationParameters);

            var view = _views.FirstOrDefault(v => (GetView(contract) == v || v.GetType().Name == contract || v.GetType().FullName == contract)
                                                  && NavigationAware(v).All(n => n.IsNavigationTarget(context)));
            if (view == null)
            {
                view = ServiceLocator.Current.GetInstance<object>(contract);
                if (!_views.Contains(view)) Add(view, _named.ContainsKey(contract) ? null : contract);
            }

            // Here the target is resolved and added before the old views get OnNavigatedFrom;
            // Prism notifies the active views first and only then loads the target.
            foreach (var previous in _active.Where(v => v != view).ToList())
            {
                foreach (var aware in NavigationAware(previous)) aware.OnNavigatedFrom(context);
                Deactivate(previous);
            }
            Activate(view);
            foreach (var aware in NavigationAware(view)) aware.OnNavigatedTo(context);
        }

        static IEnumerable<INavigationAware> NavigationAware(object view)
        {
            if (view is INavigationAware aware) yield return aware;
            if (view is DependencyObject && DataContextOf(view) is INavigationAware dataContext && !ReferenceEquals(dataContext, view))
                yield return dataContext;
        }

        static object DataContextOf(object view) => (view as FrameworkElement)?.DataContext;
    }

    /// <summary>Regions by name; a region is created the first time its name is asked for.</summary>
    sealed class RegionCollection : IRegionCollection
    {
        readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();
        readonly Func<string, IRegion> _create;

        public RegionCollection(Func<string, IRegion> create) { _create = create; }

        internal object SyncRoot => _regions;

        public IRegion this[string regionName]
        {
            get
            {
                IRegion region;
                lock (_regions)
                {
                    // An unknown name creates a region here, unlike Prism, whose region collection
                    // throws KeyNotFoundException; so RequestNavigate on a name no control has
                    // claimed builds an empty region instead of failing.
                    if (_regions.TryGetValue(regionName, out region)) return region;
                    region = _create(regionName);
                    _regions.Add(regionName, region);
                }
                return region;
            }
        }

        public void Add(IRegion region)
        {
            lock (_regions)
            {
                if (_regions.ContainsKey(region.Name)) throw new ArgumentException($"A region named '{region.Name}' already exists.", nameof(region));
                // This stub does not set the added region's RegionManager, unlike Prism's
                // collection, which sets it to its own manager on Add.
                _regions.Add(region.Name, region);
            }
        }

        public bool Remove(string regionName)
        {
            lock (_regions) return _regions.Remove(regionName);
        }

        public bool ContainsRegionWithName(string regionName)
        {
            lock (_regions) return _regions.ContainsKey(regionName);
        }

        public IEnumerator<IRegion> GetEnumerator()
        {
            lock (_regions) return _regions.Values.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Keeps the regions in memory, creating each when its name is first used; the views
    /// registered for a region are added to it when it is created (or at once if it exists).
    /// Also carries the RegionName / RegionManager attached properties that XAML uses; a control
    /// given a RegionName shows that region's views (see RegionAdapter).
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager),
                new PropertyMetadata(null));

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);

        /// <summary>Shows the region in the control; kept apart so that the WPF controls load only here.</summary>
        static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => RegionAdapter.OnRegionNameChanged(d, (string)e.NewValue);

        readonly RegionCollection _regions;
        readonly IRegionBehaviorFactory _behaviors;
        readonly Dictionary<string, List<Func<object>>> _registeredViews = new Dictionary<string, List<Func<object>>>();

        public RegionManager() : this(null) { }

        public RegionManager(IRegionBehaviorFactory behaviorFactory)
        {
            _behaviors = behaviorFactory;
            _regions = new RegionCollection(CreateRegion);
        }

        public IRegionCollection Regions => _regions;

        IRegion CreateRegion(string name)
        {
            var region = new Region { Name = name, RegionManager = this };
            if (_behaviors != null)
            {
                foreach (var key in _behaviors)
                {
                    var behavior = _behaviors.CreateFromKey(key);
                    behavior.Region = region;
                    behavior.Attach();
                }
            }
            // Called under the collection's lock, which also guards _registeredViews.
            if (_registeredViews.TryGetValue(name, out var views))
                foreach (var getView in views)
                    region.Add(getView());
            return region;
        }

        /// <summary>The view is resolved from the ServiceLocator by its type.</summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
            => RegisterViewWithRegion(regionName, () => ServiceLocator.Current.GetInstance(viewType));

        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            if (getContentDelegate == null) throw new ArgumentNullException(nameof(getContentDelegate));
            bool exists;
            lock (_regions.SyncRoot)
            {
                if (!_registeredViews.TryGetValue(regionName, out var list))
                    _registeredViews.Add(regionName, list = new List<Func<object>>());
                list.Add(getContentDelegate);
                exists = _regions.ContainsRegionWithName(regionName);
            }
            if (exists)
                _regions[regionName].Add(getContentDelegate());
            return this;
        }

        public void RequestNavigate(string regionName, Uri source) => RequestNavigate(regionName, source, null);

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), null);

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), navigationParameters);

        /// <summary>
        /// As with Prism, a failed navigation does not throw to the caller (who passes no result
        /// callback here); the failure is written to the trace listeners.
        /// </summary>
        public void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters)
        {
            try
            {
                Regions[regionName].RequestNavigate(source, navigationParameters);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Navigation of region '{0}' to '{1}' failed: {2}", regionName, source, ex);
            }
        }
    }
}
