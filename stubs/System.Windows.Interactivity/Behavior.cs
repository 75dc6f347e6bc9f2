// Stand-in for the Blend SDK System.Windows.Interactivity (not served by NuGet here): only the members this program calls.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Reusable logic attached to one element. A Freezable, so that in an element's
    /// Interaction.Behaviors its bindings see the element's DataContext and names.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        private DependencyObject _associatedObject;

        internal Behavior(Type associatedType)
        {
            AssociatedType = associatedType;
        }

        protected Type AssociatedType { get; }

        protected DependencyObject AssociatedObject => _associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject) return;
            if (_associatedObject != null)
                throw new InvalidOperationException($"{GetType().Name} is already attached to another object.");
            if (dependencyObject != null && !AssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {AssociatedType.Name}.");
            _associatedObject = dependencyObject;
            if (dependencyObject != null) OnAttached();
        }

        public void Detach()
        {
            if (_associatedObject == null) return;
            OnDetaching();
            _associatedObject = null;
        }

        /// <summary>Called after AssociatedObject is set.</summary>
        protected virtual void OnAttached() { }

        /// <summary>Called while AssociatedObject is still set, before it is cleared.</summary>
        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        // Attached logic holds event subscriptions, so a behaviour is never frozen.
        protected override bool FreezeCore(bool isChecking) => false;
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviours of one element: each is attached while it is in the collection.</summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly List<Behavior> _attached = new List<Behavior>();

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) => Sync();
        }

        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject associatedObject)
        {
            Detach();
            AssociatedObject = associatedObject;
            Sync();
        }

        internal void Detach()
        {
            foreach (var behavior in _attached) behavior.Detach();
            _attached.Clear();
            AssociatedObject = null;
        }

        private void Sync()
        {
            foreach (var removed in _attached.Where(b => !Contains(b)).ToList())
            {
                removed.Detach();
                _attached.Remove(removed);
            }
            if (AssociatedObject == null) return;
            foreach (var added in this.Where(b => !_attached.Contains(b)).ToList())
            {
                added.Attach(AssociatedObject);
                _attached.Add(added);
            }
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();

        protected override bool FreezeCore(bool isChecking) => false;
    }

    public static class Interaction
    {
        // Registered under another name so XAML goes through GetBehaviors, which creates the
        // collection on first use.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
            new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as BehaviorCollection)?.Detach();
            (e.NewValue as BehaviorCollection)?.Attach(d);
        }
    }
}
