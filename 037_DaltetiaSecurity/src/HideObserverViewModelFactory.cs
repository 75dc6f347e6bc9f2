/*
 * Builds hide observers and aggregates, and supplies the concealment rule they use. The
 * single-entity Create subscribes the observer to the entity's PropertyChanged and to
 * CurrentUserSecuityPrincipal.SessionChanged, stores the brand id and value getter, and computes
 * the first result. The aggregate overloads subscribe to each observer and compute whether any of
 * them is concealed. Later updates go through the Safe methods, which run the evaluation on the
 * WPF application dispatcher.
 */
namespace Daltetia.Security
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;

    using Daltetia.Data;

    [Export(typeof(IHideObserverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class HideObserverViewModelFactory : IHideObserverFactory
    {
        private readonly ReadOnlyCollection<Type> _hideTypes;

        public HideObserverViewModelFactory()
        {
            // Lists the types in the EntityBase assembly whose names contain Hide, once per
            // factory; Shared creation means one list per container.
            this._hideTypes = typeof(EntityBase).Assembly
                .GetTypes()
                .Where(i => i.Name.Contains("Hide"))
                .ToList()
                .AsReadOnly();
        }
        
        public IHideObserver Create<TEntityBase>(TEntityBase hideEntity, Func<TEntityBase, int> valueGetter)
            where TEntityBase : EntityBase
        {
            if (hideEntity == null)
            {
                throw new ArgumentNullException(nameof(hideEntity));
            }

            if (valueGetter == null)
            {
                throw new ArgumentNullException(nameof(valueGetter));
            }

            if (Debugger.IsAttached && !this._hideTypes.Contains(hideEntity.GetType()))
            {
                if (valueGetter == null)
                {
                    throw new ArgumentException(nameof(hideEntity), Properties.Resources.HideTypeExpectedExMsg);
                }
            }

            var vm = new HideObserverViewModel<TEntityBase>();

            // The observer subscribes to the static session event here and removes itself only in
            // Dispose.
            CurrentUserSecuityPrincipal.SessionChanged += vm.SessionChanged;
            vm._hideEntity = hideEntity;
            vm._hideEntity.PropertyChanged += vm.HideChanged;
            // The brand id is read once; a Device that does not implement IDevice throws
            // InvalidCastException here.
            vm._oemBrandId = ((Daltetia.IO.IDevice)hideEntity.Device).DeviceInfo.OemBrandId;
            vm._valueGetter = valueGetter;
            vm._safeEval = this.SafeHideEval;
            vm._eval = this.IsConcealedEvaluator;
            // The first result is computed on the calling thread without the dispatcher, and Level
            // stays 0 until the first update.
            vm._isConcealed = this.IsConcealedEvaluator(vm._valueGetter(vm._hideEntity), vm._oemBrandId);

            return vm;
        }

        public IAggregateHideObservers Create(
            IHideObserver hide1,
            IHideObserver hide2,
            IHideObserver hide3)
        {
            // Any two arguments that are the same reference are rejected, so the aggregate never
            // subscribes twice to one observer.
            if (ReferenceEquals(hide1, hide2))
            {
                throw new ArgumentException();
            }

            if (ReferenceEquals(hide2, hide3))
            {
                throw new ArgumentException();
            }

            if (ReferenceEquals(hide1, hide3))
            {
                throw new ArgumentException();
            }

            var vm = new AggregateHideObserversViewModel { items = new List<IHideObserver> { hide1, hide2, hide3 } };

            foreach (var item in vm.items)
            {
                item.PropertyChanged += vm.HideChanged;
            }

            vm._isConcealed = this.IsAnyHideConcealed(vm);
            vm._safeEval = this.GuiSafeAggrgatedHidesIsAnyHideConcealed;

            return vm;
        }

        public IAggregateHideObservers Create(params IHideObserver[] hides)
        {
            // Duplicates are found with the observers' default equality; a null array makes
            // Distinct throw ArgumentNullException.
            if (hides.Distinct().Count() < hides.Length)
            {
                throw new ArgumentException(Properties.Resources.DuplicateObserversFoundExMsg);
            }

            var vm = new AggregateHideObserversViewModel { items = new List<IHideObserver>(hides) };

            foreach (var item in vm.items)
            {
                item.PropertyChanged += vm.HideChanged;
            }

            vm._isConcealed = this.IsAnyHideConcealed(vm);
            vm._safeEval = this.GuiSafeAggrgatedHidesIsAnyHideConcealed;

            return vm;
        }

        internal void SafeHideEval(int entityHideLevel, string oemBrandId, Action<int, bool> update)
        {
            // Invoke blocks until the UI thread has run the update. Without an application or
            // dispatcher, the update is skipped and the observer keeps its old state.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        update(entityHideLevel, this.IsConcealedEvaluator(entityHideLevel, oemBrandId));
                    }
                    catch (Exception)
                    {
                        // A failing evaluation reports the entity as concealed.
                        update(entityHideLevel, true);
                    }
                });
            }
        }

        internal void GuiSafeAggrgatedHidesIsAnyHideConcealed(AggregateHideObserversViewModel vm, Action<bool> update)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        var eval = this.IsAnyHideConcealed(vm);
                        update(eval);
                    }
                    catch (Exception)
                    {
                        // In the aggregate, a failure reports no concealed member.
                        update(false);
                    }
                });
            }
        }

        internal bool IsAnyHideConcealed(AggregateHideObserversViewModel viewModel)
            => viewModel.items.Any(i => i.IsConcealed);

        /// <summary>
        /// When the account id equals the brand id, hide level 1 shows everything, and a level
        /// above 1 shows only entities below that level; in every other case only entity levels of
        /// 0 or below are shown. Example: with a matching account and HideLevel 3, entity level 2
        /// is shown and level 3 is concealed, while a different account conceals level 2.
        /// </summary>
        internal bool IsConcealedEvaluator(int entityHideLevel, string oemBrandId)
        {
            var isOem = oemBrandId == CurrentUserSecuityPrincipal.AccountId;

            if (isOem && CurrentUserSecuityPrincipal.HideLevel == 1)
            {
                return false;
            }
            else if (isOem && CurrentUserSecuityPrincipal.HideLevel > 1)
            {
                return entityHideLevel >= CurrentUserSecuityPrincipal.HideLevel;
            }

            return entityHideLevel > 0;
        }
    }
}
