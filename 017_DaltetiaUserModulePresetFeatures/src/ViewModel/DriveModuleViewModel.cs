/*
 * Presents one DriveModule to the view. Init wraps the module's input in a view model chosen by
 * input kind and wraps its outputs in OutputDspViewModel instances. It then keeps that list in
 * step with the module's RouteAdded and RouteRemoved events. The constructor only stores services,
 * so Init must run before any member other than PresetAppliedTrigger is used. Outputs is shared
 * with WPF bindings through _outputsLock, and every change made here happens under that lock. A
 * left click flips IsSelected and announces the module, and Dispose undoes the event wiring and
 * disposes the outputs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(DriveModuleViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModuleViewModel : BindableBase, IDisposable
    {
        #region Fields
        private DriveModule _subject;
        private PresetNumber _presetNumber;
        private readonly IEventAggregator _eventAggregator;
        private readonly ComponentNameResolverProvider _componentNameResolverProvider;
        private bool _isSelected;
        private ICommand _mouseLeftButtonDownCommand;
        private bool _isDisposed;
        private readonly object _outputsLock = new object();
        #endregion Fields

        #region Import Methods
        [ImportingConstructor]
        public DriveModuleViewModel(ComponentNameResolverProvider componentNameResolverProvider, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _componentNameResolverProvider = componentNameResolverProvider;
            PresetAppliedTrigger = new AutoResetPulsedProperty();
        }
        #endregion Import Methods

        #region Methods
        public void Init(DriveModule module)
        {
            _subject = module;

            Outputs = new ObservableCollection<OutputDspViewModel>();
            // Registers _outputsLock with WPF so bindings lock it while reading Outputs; this is
            // why every Add, Insert and Remove below takes the same lock.
            SafeGuiInvoker.TryInvoke(() => BindingOperations.EnableCollectionSynchronization(Outputs, _outputsLock), true);

            // The input view model follows the runtime type of module.Input; any other input kind
            // throws here, after Outputs exists but before any output or route handler is added.
            if (module.Input is IInputDspModel)
            {
                Input = new InputDspViewModel(module);
            }
            else if (module.Input is IDanteDirectInputModel)
            {
                Input = new DanteDirectInputChannelViewModel(module);
            }
            else
            {
                throw new NotImplementedException();
            }

            // Initial outputs keep the order of module.Outputs; only routes added later are placed
            // by ChannelNo.
            module.Outputs.ToList().ForEach(i =>
            {
                var outputDspViewModel = new OutputDspViewModel(i, _componentNameResolverProvider);
                lock (_outputsLock)
                {
                    Outputs.Add(outputDspViewModel);
                }
            });

            Subject.RouteAdded += Subject_RouteAdded;
            Subject.RouteRemoved += Subject_RouteRemoved;

            _mouseLeftButtonDownCommand = new DelegateCommand<MouseButtonEventArgs>(MouseLeftButtonDown);

            // Only DSP inputs carry a preset number; for other inputs _presetNumber keeps its
            // default.
            if (module.Input is IInputDspModel inputDsp)
            {
                _presetNumber = inputDsp.PresetNumber;
            }
        }

        public AutoResetPulsedProperty PresetAppliedTrigger { get; }

        public string LogicalName => Subject.LogicalName;

        public ObservableCollection<OutputDspViewModel> Outputs { get; private set; }

        public InputChannelViewModelBase Input { get; private set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public ICommand MouseLeftButtonDownCommand => _mouseLeftButtonDownCommand;

        public DriveModule Subject => _subject;

        /// <summary>
        /// The published array always holds just this Subject, whether the click selected or
        /// deselected it.
        /// </summary>
        private void MouseLeftButtonDown(MouseButtonEventArgs mouseButtonEventArgs)
        {
            IsSelected = !IsSelected;
            _eventAggregator.GetEvent<MultiplePresetDriveModulesSelectedEvent>().Publish(new[] { Subject });
        }

        /// <summary>
        /// Equal when obj is the wrapped DriveModule instance itself or this view model, by
        /// reference, so a DriveModule can be matched against these view models directly.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj == Subject || obj == this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private void Subject_RouteAdded(object sender, OuputDspAddedEventArgs e)
        {
            // Runs synchronously on the UI dispatcher; with no application or dispatcher the route
            // is not added. The new output goes before the first one with a higher ChannelNo. With
            // channels 1, 3, 5 and a new 4, channel 5 is found at index 2 and 4 is inserted there,
            // giving 1, 3, 4, 5. A new 7 finds none and is appended, and an equal ChannelNo lands
            // after the existing one.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                lock (_outputsLock)
                {
                    var existingRouteViewModel = Outputs.FirstOrDefault(x => x.ChannelNo > e.OutputDsp.ChannelNo);
                    if (existingRouteViewModel == null)
                    {
                        Outputs.Add(new OutputDspViewModel(e.OutputDsp, _componentNameResolverProvider));
                    }
                    else
                    {
                        var index = Outputs.IndexOf(existingRouteViewModel);
                        Outputs.Insert(index, new OutputDspViewModel(e.OutputDsp, _componentNameResolverProvider));
                    }
                }
            });
        }

        private void Subject_RouteRemoved(object sender, OuputDspRemovedEventArgs e)
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                lock (_outputsLock)
                {
                    // Matching relies on OutputDspViewModel.Equals against the removed model, and
                    // a route with no view model is ignored. The view model is disposed before it
                    // leaves the collection.
                    var existingRouteViewModel = Outputs.FirstOrDefault(o => o.Equals(e.OutputDsp));
                    if (existingRouteViewModel == null)
                    {
                        return;
                    }

                    existingRouteViewModel.DisposeOf();
                    Outputs.Remove(existingRouteViewModel);
                }
            });
        }

        private void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing, and the null checks let Dispose run before
            // Init. Outputs are disposed but stay in the collection.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (Subject != null)
                    {
                        Subject.RouteAdded -= Subject_RouteAdded;
                        Subject.RouteRemoved -= Subject_RouteRemoved;
                    }

                    if (Outputs != null)
                    {
                        Outputs.ToList().ForEach(i => i.Dispose());
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Methods
    }
}
