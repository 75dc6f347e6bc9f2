/*
 * Presents one output channel of a module. Title follows an OutputChannelTitleObserver built on
 * the channel model. Name is resolved again on each read through ComponentNameResolverProvider, so
 * changes to the component number or name only raise PropertyChanged for Name and bindings re-read
 * it. Dispose removes the three subscriptions made in the constructor and by reading Name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using CountlyAnalytics;
using GongSolutions.Wpf.DragDrop;
using MahApps.Metro.Controls.Dialogs;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
	/// <summary>
	/// Output preset viewmodel
	/// </summary>
	[DebuggerDisplay("{ChannelNo} {Name}")]
	internal sealed class OutputDspViewModel : BindableBase, IDisposable
	{
		/// <summary>
		/// Title is seeded from the observer once; after that only TitleFormatter_Changed updates
		/// it.
		/// </summary>
		public OutputDspViewModel(IOutputDspModel subject, ComponentNameResolverProvider componentNameResolverProvider)
		{
			_subject = subject;
			_componentNameResolverProvider = componentNameResolverProvider;
			_presetNumber = componentNameResolverProvider.ResolveComponentNumber(subject);
			_presetNumber.PropertyChanged += ComponentNumberChanged;
			_titleFormatter = new OutputChannelTitleObserver(subject);
			_titleFormatter.Changed += TitleFormatter_Changed;
			Title = _titleFormatter.Title;
		}

		private void TitleFormatter_Changed(object sender, OutputChannelTitleChangedEventArgs e)
		{
			// Title has a plain auto-property setter, so the change has to be raised explicitly.
			Title = e.NewTitle;
			RaisePropertyChanged(nameof(Title));
		}

		private void ComponentNumberChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(Name));

		}

		/// <summary>
		/// Output channel title
		/// </summary>
		public string Title { get; private set; }

		/// <summary>
		/// Channel output number of module
		/// </summary>
		public int ChannelNo => _subject.ChannelNo;

		public IOutputDspModel Subject => _subject;

		/// <summary>
		/// Resolved add number and name
		/// </summary>
		public string Name => _componentNameResolverProvider.ResolveName(_subject, ComponentNameChanged).Trim();
		private void ComponentNameChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(Name));
		}

		public bool IsDropFocused { get => _isDropFocused; set => SetProperty(ref _isDropFocused, value); }

		#region Properties
		private bool _isDropFocused;

		private readonly IOutputDspModel _subject;
		private readonly ComponentNameResolverProvider _componentNameResolverProvider;
		private readonly OutputChannelTitleObserver _titleFormatter;
		#endregion

		/// <summary>
		/// Compares by reference: an instance equals itself or the IOutputDspModel object it wraps.
		/// </summary>
		public override bool Equals(object obj) => obj == _subject || obj == this;
		public override int GetHashCode() => base.GetHashCode();

		#region IDisposable Support

		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					_componentNameResolverProvider.RemoveSubscription(_subject, ComponentNameChanged);
					_titleFormatter.Changed -= TitleFormatter_Changed;
					_presetNumber.PropertyChanged -= ComponentNumberChanged;
				}
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Dispose Implementation
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private bool _isDisposed = false;
		private readonly InfoComponentNumber _presetNumber;


		#endregion
	}
}
