/*
 * Wraps a DeviceInfoState, exposing its source info and state bytes, and acts as a drag source
 * whose payload is a dragged MatchStatusViewModel's SessionInfo. Two instances are equal, and hash
 * alike, when their wrapped DeviceInfoState values are equal.
 */
using GongSolutions.Wpf.DragDrop;
using Prism.Mvvm;
using System;
using System.Windows;

namespace Daltetia.Cataloguing.ViewModel
{
	public abstract class SessionFileFileViewModelBase : BindableBase, IDragSource,
		IEquatable<SessionFileFileViewModelBase>
	{
		private readonly DeviceInfoState _deviceInfoState;
		public SessionSourceDeviceInfo SourceInfo => _deviceInfoState.SourceInfo;
		public byte[] DeviceState => _deviceInfoState.DeviceState;

		protected SessionFileFileViewModelBase(DeviceInfoState deviceInfoState)
		{
			_deviceInfoState = deviceInfoState;
		}

		public void StartDrag(IDragInfo dragInfo)
		{
			// Items of any other type get no Data here, though CanStartDrag has already set the
			// Move effect.
			if (dragInfo.SourceItem is MatchStatusViewModel vm)
			{
				dragInfo.Effects = DragDropEffects.Move;
				dragInfo.Data = vm.SessionInfo;
			}
		}

		/// <summary>
		/// Every drag is allowed; the payload is chosen later in StartDrag.
		/// </summary>
		public bool CanStartDrag(IDragInfo dragInfo)
		{
			dragInfo.Effects = DragDropEffects.Move;
			return true;
		}

		public void Dropped(IDropInfo dropInfo)
		{

		}
		
		public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
		{

		}

		public void DragCancelled()
		{

		}

		public bool TryCatchOccurredException(System.Exception exception)
		{
			return false;
		}

		public bool Equals(SessionFileFileViewModelBase other)
		{
			if (other == null)
				return false;

			return other._deviceInfoState.Equals(_deviceInfoState);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SessionFileFileViewModelBase);
		}

		public override int GetHashCode()
		{
			// A null state hashes as 0 rather than throwing.
			return _deviceInfoState?.GetHashCode() ?? 0.GetHashCode();
		}
	}
}
