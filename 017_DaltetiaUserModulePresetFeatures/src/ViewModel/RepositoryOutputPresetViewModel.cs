/*
 * Adapts an output channel view model from the ModulePreset infrastructure for the repository
 * list, exposing a one-based channel title and the channel's name. It forwards only Name change
 * notifications. Dispose removes that single subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CountlyAnalytics;
using GongSolutions.Wpf.DragDrop;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
	internal sealed class RepositoryOutputPresetViewModel : BindableBase, IDisposable
	{
		/// <summary>
		/// Adds one to ChannelNo, so channel 0 shows as "1" and channel 3 as "4". It is computed on
		/// each read, and no change is raised for it.
		/// </summary>
		public string Title => (_outputDspViewModel.ChannelNo + 1).ToString();
		public string Name => _outputDspViewModel.Name;

		public RepositoryOutputPresetViewModel(
			Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel outputDspViewModel)
		{
			_outputDspViewModel = outputDspViewModel;
			_outputDspViewModel.PropertyChanged += OutputDspViewModel_PropertyChanged;
		}

		private void OutputDspViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel.Name))
			{
				RaisePropertyChanged(nameof(Name));
			}
		}

		#region Properties
		private readonly Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel _outputDspViewModel;
		#endregion

		#region IDisposable Support

		#endregion
		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					_outputDspViewModel.PropertyChanged -= OutputDspViewModel_PropertyChanged;
				}
				_isDisposed = true;
			}
		}

		public void Dispose()
        {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private bool _isDisposed;
	}
}
