/*
 * Keeps the list of preset library view models for an OEM user and the single selected library. On
 * an OEM session it loads the master libraries into an empty list, then offers to recover or
 * discard uncommitted presets. It adds and removes items as library events arrive, and it shows
 * only items whose OemId matches the current account. It also persists the selection and publishes
 * it. Files dropped on the list go to a background import. Access to the shared `_itemsSource` is
 * wrapped in `lock`, and `Dispose`, which runs on `ApplicationClosingEvent`, undoes every
 * subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.Security;
using GongSolutions.Wpf.DragDrop;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel;

/// <summary>
/// With the Shared creation policy, MEF creates one instance per container, so every importer sees
/// the same list and the same event subscriptions.
/// </summary>
[Export(typeof(AllLibrariesViewModel))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class AllLibrariesViewModel : LevelItemViewModelBase, IDisposable, IDropTarget
{
	/// <summary>
	/// Set once by `Dispose(bool)`, so any later call to `Dispose` does nothing.
	/// </summary>
	private bool _isDisposed;
	
	[ImportingConstructor]
	internal AllLibrariesViewModel(
		IEventAggregator        eventAggregator               ,
		BackgroundTasksViewModel  backgroundTasks,
		DefaultDropListEffectsProviders          effectsProvider               ,
		Lazy<OemImportPresetLibraryCommand> importLib                     ,
		DialogProvider dialogProvider,
		IFileDropListAuthorizationFilterProvider dropListAuthorizationFilterProvider,
		ImportExternalFileIntoOemLibraryTaskFactory importTaskFactory,
		RepositoryToolbarViewModel              toolbar                       ,
		IDiscoveredPresetLibraries                librarys)
	{
		_toolbar                      = toolbar               ;
		_librarys                     = librarys                ;
		_dialogProvider = dialogProvider;
		_importLib = importLib;
		_importTaskFactory = importTaskFactory;
		_dropListAuthorizationFilterProvider = dropListAuthorizationFilterProvider;
		// Only the preset-library-files effects are kept; `DragOver` delegates to them and
		// `Dispose` disposes them.
		_effectsProvider = effectsProvider.PresetLibrariesFiles;
		_backgroundTasks = backgroundTasks;
		
		RefreshViewCommand  = new DelegateCommand(async () => await Refresh());
		EditNameCommand     = new DelegateCommand<LibraryViewModel>(StartEditing);
		_eva = eventAggregator  ;
		_selectCommand = new DelegateCommand<LibraryViewModel>(Select);
		// When the user is not an OEM, the filter rejects every item, so the view is empty even if
		// `_itemsSource` is not.
		_items.Filter      = p => ShowForOem(p);
		// Moving the view's current item, as `Installed`, `LibraryCreated` and `Refresh` do, runs
		// `Select` through this handler.
		_items.CurrentChanged += Items_CurrentChanged;
		GotFocusCommand          = new DelegateCommand(GotFocus);

		// These handlers change the bound collection view, so they are delivered on the UI thread.
		_eva.GetEvent<LibraryDeletedEvent>()     .Subscribe(Remove        , ThreadOption.UIThread);
		_eva.GetEvent<MasterLibraryCreatedEvent>().Subscribe(LibraryCreated, ThreadOption.UIThread);
		_eva.GetEvent<InitialLibraryCreatedEvent>().Subscribe(LibraryCreated, ThreadOption.UIThread);
		
		_eva.GetEvent<MasterLibraryInstalledEvent>().Subscribe(Installed, ThreadOption.UIThread);

		// No thread option is given, so Prism calls `FlushBeforeShutdown` on the publisher's
		// thread.
		_eva.GetEvent<ApplicationClosingEvent>().Subscribe(FlushBeforeShutdown);

		CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
		// `CanExecute` checks the filtered view, so items hidden by the filter do not enable
		// delete-all.
		_deleteAllCommand = new DelegateCommand(() => RemoveAll(), () => !_items.IsEmpty);
		_itemsSource.CollectionChanged += ItemsSource_CollectionChanged;
		_toolbar.DeleteAllLibrariesCommand = _deleteAllCommand;

	}

	/// <summary>
	/// Re-evaluates delete-all after every add, remove or clear on the source, including the clear
	/// done when a default user signs in.
	/// </summary>
	private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		_deleteAllCommand.RaiseCanExecuteChanged();
	}

	private readonly RepositoryToolbarViewModel _toolbar;
	private readonly IDiscoveredPresetLibraries _librarys;
	private readonly DialogProvider _dialogProvider;
	private readonly Lazy<OemImportPresetLibraryCommand> _importLib;
	private readonly IEventAggregator _eva;
	private readonly DelegateCommand<LibraryViewModel> _selectCommand;
	private readonly DelegateCommand _deleteAllCommand;

	private void RemoveAll()
	{
		// The list is copied because `Remove` changes the source during the loop. Libraries whose
		// provider is not `IPresetLibraryRemovable` are skipped and stay in the list.
		var libraries = this.Items.OfType<LibraryViewModel>().ToList();
		foreach (var lib in libraries)
		{
			if (lib.PresetProvider is IPresetLibraryRemovable removable)
			{
				removable.MoveToRecycleBin();
				Remove(lib);
				_deleteAllCommand.RaiseCanExecuteChanged();
			}
		}
	}

	/// <summary>
	/// Ignores libraries installed for another OEM account. A matching one is added and made
	/// current, which selects it.
	/// </summary>
	private void Installed(IMasterDriveModulePresetLibraryProvider library)
	{
		if (library.OemId == CurrentUserSecuityPrincipal.AccountId)
		{
			var vm = this.CreateViewModel(library);
			lock (_itemsSource)
			{
				_itemsSource.Add(vm);
				_items.MoveCurrentTo(vm);
			}
		}
	}

	public ICommand EditNameCommand { get; }

	private void StartEditing(LibraryViewModel obj)
	{
		obj.IsEditingName = true;
	}

	private void FlushBeforeShutdown()
	{
		Dispose();
	}

	private void Items_CurrentChanged(object sender, EventArgs e)
	{
		LibraryViewModel library;
		lock (this._itemsSource)
		{
			library = this._items.CurrentItem as LibraryViewModel;
		}
		if (library != null)
		{
			Select(library);
		}
	}


	/// <summary>
	/// `vm` stays null if the delegate passed to `SafeGuiInvoker.TryInvoke` does not run. Each item
	/// shares `_selectCommand`, so its `SelectCommand` calls `Select` here.
	/// </summary>
	private LibraryViewModel CreateViewModel(IMasterDriveModulePresetLibraryProvider library)
	{
		LibraryViewModel vm = null;
		SafeGuiInvoker.TryInvoke(()=>
		{
			vm = new LibraryViewModel(library, this._eva)
			{
					SelectCommand = this._selectCommand
			};
		}, true);

		return vm;
	}

	/// <summary>
	/// Unlike `Installed`, this does not check OemId; the view filter still hides libraries of
	/// other accounts.
	/// </summary>
	private void LibraryCreated(IMasterDriveModulePresetLibraryProvider library)
	{
		var libraryVm = CreateViewModel(library);
		lock (_itemsSource)
		{
			_itemsSource.Add(libraryVm);
			_items.MoveCurrentTo(libraryVm);
		}
	}


	private void Remove(LibraryViewModel obj)
	{
		var removeAll = false;

		lock (_itemsSource)
		{
			// If the current position is past either end of the view, it is moved back a step
			// before the removal.
			if (_items.IsCurrentAfterLast || _items.IsCurrentBeforeFirst)
			{
				_items.MoveCurrentToPrevious();
			}

			_itemsSource.Remove(obj);
			obj.DisposeOf();
			removeAll = _items.IsEmpty;
		}

		// Published outside the lock, and only when this removal leaves the filtered view empty.
		if (removeAll) _eva.GetEvent<AllLibrariesRemovedEvent>().Publish();
	}

	private async Task Refresh()
	{
		lock (_itemsSource)
		{
			// Loads only into an empty list. A session change to a default user clears the list, so
			// the next OEM session loads again.
			if (_itemsSource.Any()) return;
		}

		// The libraries are built into view models on a pool thread; each one is created through
		// `CreateViewModel`.
		var vms = await Task.Factory.StartNew(() => _librarys.MasterLibraries.ToList().Select(library => this.CreateViewModel(library)).ToList());
		lock (_itemsSource)
		{
			vms.ForEach(_itemsSource.Add);
			_items.Refresh();
			// If nothing passes the filter, there is no selection, no toolbar reset and no
			// recovery prompt.
			if (_items.IsEmpty) return;
		}
		// Makes the first visible library current, which selects it through
		// `Items_CurrentChanged`.
		_items.MoveCurrentToFirst();
		
		GotFocus();
		await RestoreProvisionalPreset();
	}
	private async Task RestoreProvisionalPreset()
	{
		lock (_itemsSource)
		{
			if (_items.IsEmpty) return;
		}
		var libraryViewModels = ItemsOfTypeCopy<LibraryViewModel>();
		
		// Example: two libraries with 1 and 2 provisional presets give 3, so the dialog reads "3
		// recoverable presets found"; a total of 1 uses the singular "preset".
		var sumOfUncomittedPresets      = libraryViewModels.Sum(i => i.ProvisionalPresetProvider.Count);
		// `Where` is evaluated lazily, only when the recover branch runs `foreach` over it.
		var affectLibraries             = libraryViewModels.Where(i => i.ProvisionalPresetProvider.Count > 0);
		
		if (sumOfUncomittedPresets > 0)
		{
			var presetTense = sumOfUncomittedPresets == 1 ? "preset":"presets";
			var settings = new MetroDialogSettings
			{
					AffirmativeButtonText = $"Recover {presetTense}",
					NegativeButtonText    = $"Discard {presetTense}",
			};
			
			var response = await _dialogProvider.ShowMessageAsync(
				$"{sumOfUncomittedPresets} recoverable {presetTense} found",
				$"How do you wish to handle these presets?",
				MessageDialogStyle.AffirmativeAndNegative,
				settings);
			
			// Discard clears the provisional store of every library, not just the affected ones.
			// Any other response takes the recover path.
			if (response == MessageDialogResult.Negative)
			{
				libraryViewModels.ForEach(i => i.ProvisionalPresetProvider.Clear());
			}
			else
			{
				var visitor = new PreOrderTreeVisitorProvider();
				foreach (var lib in affectLibraries)
				{
					var alteredPresets = lib.ProvisionalPresetProvider.FetchKeyList();
					// Walks the library tree pre-order and flags each preset whose Id is in the
					// provisional key list, plus its parent, as altered; the root is flagged
					// afterwards.
					visitor.VisitPresets(lib.Subject, (preset) =>
					{
						if(alteredPresets.Contains(preset.Id))
						{
							SafeGuiInvoker.TryInvoke(() =>
							                         {
								                         preset.IsAltered = true;
								                         preset.Parent.IsAltered = true;
							                         }, true);
						}
						
					});
					SafeGuiInvoker.TryInvoke(()=>lib.Subject.Root.IsAltered = true, true);
				}
			}
			
		}
	}

	
	
	public string Name => "Root";
	public ICommand GotFocusCommand { get; }
	public ICommand SelectCommand => _selectCommand;

	/// <summary>
	/// Only `DefaultUser` and `Oem` are handled. An OEM session calls `Refresh`, which loads only
	/// when the list was emptied by an earlier default-user session.
	/// </summary>
	private async void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
	{
		var value = e.ToUser.UserType;
		switch (value)
		{
			case AuthorisedUserType.DefaultUser:
				lock (_itemsSource)
				{
					_itemsSource.Clear();
				}
				break;
	         
			case AuthorisedUserType.Oem:
				await Refresh();
				break;
		}
	}

	/// <summary>
	/// Items are cast to `LibraryViewModel`, so the source must hold only that type.
	/// </summary>
	private bool ShowForOem(object p)
	{
		var item    = (LibraryViewModel) p;
		var library = item.PresetProvider;
		return CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Oem && library.OemId == CurrentUserSecuityPrincipal.AccountId;
	}

	private bool ShowForDeveloper(object p)
	{
		return true;
	}

	public ICommand RefreshViewCommand { get; }

	private void GotFocus()
	{
		this._toolbar.Reset();
	}

	/// <summary>
	/// Every other item in the unfiltered source is deselected, not just the visible ones.
	/// </summary>
	internal void Select(LibraryViewModel vm)
	{
		Console.WriteLine(vm.ToString());
		lock (this._itemsSource)
		{
			this._itemsSource.Except(new[] {vm}).ToList().ForEach(i => ((LibraryViewModel)i).IsSelected = false);
		}

		vm.IsSelected = true;

		// The provider must implement `IDriveModulePresetLibraryConnection`; its `LibraryId` is
		// saved so the selection persists in user settings.
		Settings.Default.SelectedLibrary = ((IDriveModulePresetLibraryConnection)vm.PresetProvider).LibraryId;
		Settings.Default.Save();
		this._eva.GetEvent<LibrarySelectedEvent>().Publish(vm);
	}

	private          ImportExternalFileIntoOemLibraryTaskFactory _importTaskFactory;
	private readonly IFileDropListAuthorizationFilterProvider _dropListAuthorizationFilterProvider;
	private readonly IDropPayloadDragOverEffectsProvider _effectsProvider;
	private readonly BackgroundTasksViewModel      _backgroundTasks;

	#region DragDrop

	public void DragOver(IDropInfo dropInfo)
	{
		this._effectsProvider.Apply(dropInfo);
	}

	/// <summary>
	/// Both approved cases queue a single import task built from the approved file list; the import
	/// runs in the background-tasks view model.
	/// </summary>
	public void Drop(IDropInfo dropInfo)
	{
		var result = this._dropListAuthorizationFilterProvider.Parse(dropInfo);
		// NoFilesDropped, DataObjectExpected and AllRepudiated import nothing. When some files are invalid,
		// the approved ones are still queued.
		switch (result.State)
		{
			case FileDropListAuthorizationSummary.NoFilesDropped:
				break;
			case FileDropListAuthorizationSummary.DataObjectExpected:
				break;
			case FileDropListAuthorizationSummary.AllApproved:
				this._backgroundTasks.Enqueue(
				                              this._importTaskFactory.Create(result.ApprovedIFiles)
				                             );
				break;
			case FileDropListAuthorizationSummary.ApprovedAndRepudiated:
					this._backgroundTasks.Enqueue(
					                              this._importTaskFactory.Create(result.ApprovedIFiles)
					                             );
				break;
			case FileDropListAuthorizationSummary.AllRepudiated:
				break;
		}
		
	}

	/// <summary>
	/// `IDropTarget` requires these members; entering and leaving need no handling here.
	/// </summary>
	public void DragEnter(IDropInfo dropInfo) {}
	public void DragLeave(IDropInfo dropInfo) {}

	#endregion


	/// <summary>
	/// Removes every handler the constructor added and disposes the item view models that implement
	/// `IDisposable`. It also clears the filter, so the view no longer calls back into this
	/// instance.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (!this._isDisposed)
		{
			if (disposing)
			{
				this._effectsProvider.DisposeOf();
				this._eva.GetEvent<LibraryDeletedEvent>().Unsubscribe(this.Remove);
				this._eva.GetEvent<MasterLibraryCreatedEvent>().Unsubscribe(this.LibraryCreated);
				this._eva.GetEvent<InitialLibraryCreatedEvent>().Unsubscribe(this.LibraryCreated);

				this._eva.GetEvent<MasterLibraryInstalledEvent>().Unsubscribe(this.Installed);
				this._eva.GetEvent<ApplicationClosingEvent>().Unsubscribe(FlushBeforeShutdown);
				lock (this._itemsSource)
				{
					this._itemsSource.OfType<IDisposable>().ToList().ForEach(i => i.Dispose());
				}

				CurrentUserSecuityPrincipal.SessionChanged -= this.CurrentUserSecuityPrincipal_SessionChanged;
				this._items.CurrentChanged -= Items_CurrentChanged;
				_itemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
				this._items.Filter = null;
				
			}


			this._isDisposed = true;
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

}
