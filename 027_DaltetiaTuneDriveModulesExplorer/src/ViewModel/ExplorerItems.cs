/*
 * Keeps the shared list of explorer items and decides which DSP channels of the drive modules may
 * be selected, so that selection never mixes inputs with outputs. Each drive module contributes
 * one input DSP and a list of output channels; the helpers collect these across all modules and
 * report the first selected one. The item base class stores a position and size, keeps X and Y in
 * step with the position, and raises ExtentChanged after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Prism;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    /// <summary>
    /// Shared creation means the MEF container hands the same collection to every importer, so all
    /// selection queries see one common item set.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ExplorerItemsObservableCollection : ObservableCollection<ExplorerItemViewModelBase>
    {
        readonly IEventAggregator _eva;

        [ImportingConstructor]
        public ExplorerItemsObservableCollection(IEventAggregator eva)
        {
            _eva = eva;
        }

        public void DeselectAllIOChannels()
        {
            FetchAllInputChannels()
                .ForEach(i => i.IsSelected = false);
            FetchAllOutputChannels()
                .ForEach(i => i.IsSelected = false);
        }

        /// <summary>
        /// ignoreChannel is compared by reference, so the one item or channel passed in keeps its
        /// selection while everything else is cleared.
        /// </summary>
        public void DeselectIOChannels(object ignoreChannel)
        {
            this
                .ToList()
                .ForEach(i =>
                {
                    if (i != ignoreChannel) i.IsSelected = false;
                    // The module's output channels are cleared only inside this branch, that is,
                    // only for modules whose InputDsp implements IChannelSelectable.
                    if (i is DriveModuleViewModelBase driveModuleVM && driveModuleVM.InputDsp is IChannelSelectable inputChannel)
                    {
                        if (inputChannel != ignoreChannel)
                        {
                            inputChannel.IsSelected = false;
                        }

                        driveModuleVM.Channels
                            .OfType<IChannelSelectable>()
                            .ToList()
                            .ForEach(outChan =>
                            {
                                if (outChan != ignoreChannel)
                                {
                                    outChan.IsSelected = false;
                                }
                            });
                    }
                });
        }
        /// <summary>
        /// Only channels count here; the IsSelected flag of the top-level items themselves is not
        /// consulted.
        /// </summary>
        private bool IsAtLeastOneItemSelected
        {
            get
            {
                var somethingSelected = false;
                FindFirstSelected(i => somethingSelected = true,
                                  o => somethingSelected = true,
                                  () => somethingSelected = false);
                return somethingSelected;
            }
        }

        /// <summary>
        /// Outputs may be selected when an output is already selected or nothing is; an input being
        /// selected blocks them.
        /// </summary>
        public bool CanSelectOutputChannels
        {
            get
            {
                var res = false;

                FindFirstSelected(
                    i => res = false,
                    o => res = true,
                    () => res = true);

                return res;
            }
        }

        /// <summary>
        /// Mirror of CanSelectOutputChannels: inputs stay selectable unless the first selected
        /// channel found is an output.
        /// </summary>
        public bool CanSelectInputChannels
        {
            get
            {
                var res = false;

                FindFirstSelected(
                    i => res = true,
                    o => res = false,
                    () => res = true);

                return res;
            }
        }

        /// <summary>
        /// Modules whose InputDsp is not an InputDspViewModel are dropped by the OfType filter.
        /// </summary>
        private List<InputDspViewModel> FetchAllInputChannels()
            => this.OfType<DriveModuleViewModelBase>()
                   .Select(dm => dm.InputDsp)
                   .OfType<InputDspViewModel>()
                   .ToList();

        private List<OutputDspViewModelBase> FetchAllOutputChannels()
            => this.OfType<DriveModuleViewModelBase>()
                   .SelectMany(i => i.Channels)
                   .ToList();

        public List<InputDspViewModel> FetchInputSelection()
        {
            var inputChan = FetchAllInputChannels();
            return inputChan.Where(m => m.IsSelected).ToList();
        }

        public List<OutputDspViewModelBase> FetchOutputSelection()
        {
            var outputChan = FetchAllOutputChannels();
            return outputChan.Where(m => m.IsSelected).ToList();
        }

        /// <summary>
        /// Calls exactly one of the three callbacks; inputs are scanned first, in collection order,
        /// so if both kinds are selected the input case wins.
        /// </summary>
        void FindFirstSelected(Action<InputDspViewModel> inputSelected, Action<OutputDspViewModelBase> outputSelected, Action nothingSelected)
        {
            var inputChan = FetchAllInputChannels();
            var outputChan = FetchAllOutputChannels();

            foreach (var m in inputChan)
            {
                if (m.IsSelected)
                {
                    inputSelected(m);
                    return;
                }
            }

            var theOutputChannel = outputChan.FirstOrDefault(i => i.IsSelected);
            if (theOutputChannel == null) nothingSelected();
            else
            {
                outputSelected(theOutputChannel);
            }
        }
    }

    internal abstract class ExplorerItemViewModelBase : BindableBase, IMovable, Daltetia.Host.Infrastructure.IMovable
    {
        bool _isSelected;
        double _x;
        double _y;
        bool _isVisible;
        bool _isSelectable;

        /// <summary>
        /// Together these back Extent, so Extent always reflects the last Move or Resized call.
        /// </summary>
        protected Point _currentPosition;
        protected Size _currentSize;

        protected abstract void UpdatePosition(Point position);
        public abstract void Move(Vector vector, double width, double height);
        public abstract void Released();
        public abstract void Released(double width, double height);

        public event EventHandler ExtentChanged;
        protected void OnExtentChanged()
        {
            ExtentChanged?.Invoke(this, EventArgs.Empty);
        }

        public Rect Extent
            => new Rect(_currentPosition, _currentSize);

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsSelectable
        {
            get => _isSelectable;
            set => SetProperty(ref _isSelectable, value);
        }

        public double X
        {
            get => _x;
            set => SetProperty(ref _x, value);
        }

        public double Y
        {
            get => _y;
            set => SetProperty(ref _y, value);
        }

        /// <summary>
        /// Moving to the current point returns early, so no property notifications, UpdatePosition
        /// call or ExtentChanged event are produced.
        /// </summary>
        public void Move(Point point)
        {
            if (_currentPosition.Equals(point)) return;

            _currentPosition = point;
            X = _currentPosition.X;
            Y = _currentPosition.Y;

            UpdatePosition(point);

            OnExtentChanged();
        }

        public void Move(Vector vector)
        {
            // A zero-length vector is a no-op, matching the early return of Move(Point).
            if (vector.LengthSquared == 0) return;

            // The offset is applied to the X and Y properties, which both Move overloads keep
            // equal to the stored position; for example X 10 and Y 5 moved by (3, -2) gives (13,
            // 3).
            var newX = this.X + vector.X;
            var newY = this.Y + vector.Y;

            this._currentPosition.X = newX;
            this._currentPosition.Y = newY;
            Y = newY;
            X = newX;

            // The derived class is told the new position before ExtentChanged fires, so handlers
            // read an Extent that already holds it.
            UpdatePosition(new Point(this._currentPosition.X, this._currentPosition.Y));

            OnExtentChanged();
        }

        /// <summary>
        /// Only the size changes here; UpdatePosition is not called, but ExtentChanged still fires
        /// when the size differs.
        /// </summary>
        public void Resized(Size newSize)
        {
            if (_currentSize.Equals(newSize)) return;

            _currentSize = newSize;

            OnExtentChanged();
        }
    }
}
