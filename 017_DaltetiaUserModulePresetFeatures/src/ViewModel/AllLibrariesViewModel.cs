/*
 * Acts as the root node of the user preset library tree. On its first refresh it fills the item
 * list with one LibraryViewModel per discovered user library. Selecting a library deselects every
 * other one and stores its library id in the settings. Event aggregator subscriptions add
 * libraries when they are created or installed and remove them when deleted;
 * AllLibrariesRemovedEvent is published once the list becomes empty. Changes to _itemsSource are
 * made under a lock on that collection, and changes of the current item on _items are routed into
 * Select. After loading, the user is asked to recover or discard provisional presets, and files
 * dropped on the node are filtered and queued as background import tasks.
 */
namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
  using GongSolutions.Wpf.DragDrop;

  using Prism.Commands;
  using Prism.Events;

  using Daltetia.Host.Infrastructure;
  using Daltetia.Host.Infrastructure.Events;
  using Daltetia.Host.Infrastructure.Providers;
  using Daltetia.Host.Infrastructure.ViewModel;
  using Daltetia.ModuleConfig;
  using Daltetia.ModulePreset.Infrastructure;
  using Daltetia.UserModulePreset.Features.Module.Events;

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Threading;

  using static Daltetia.UserModulePreset.Features.Module.Properties.Settings;

  /// <summary>
  /// The Shared creation policy makes the MEF container hand one instance to all importers, so the
  /// constructor's event subscriptions and toolbar wiring exist only once.
  /// </summary>
  [Export(typeof(AllLibrariesViewModel))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class AllLibrariesViewModel : LevelItemViewModelBase, IDisposable, IDropTarget
  {
    #region fields

    private readonly IDiscoveredPresetLibraries _librarys;
    private readonly DialogProvider _dialogProvider;
    private readonly RepositoryToolbarViewModel _toolbar;
    private readonly ImportExternalFileIntoUserLibraryTaskFactory _importTaskFactory;
    private readonly IFileDropListAuthorizationFilterProvider _dropListAuthorizationFilterProvider;
    private readonly IDropPayloadDragOverEffectsProvider _effectsProvider;
    private readonly BackgroundTasksViewModel _backgroundTasks;
    private readonly IEventAggregator _eva;
    /// <summary>
    /// Assigned to every LibraryViewModel this class creates, so a library's select action comes
    /// back into Select here.
    /// </summary>
    private readonly DelegateCommand<LibraryViewModel> _selectCommand;
    /// <summary>
    /// Lets Dispose(bool) run its cleanup once; later calls, for example from
    /// ApplicationClosingEvent followed by an explicit Dispose, do nothing.
    /// </summary>
    private bool _isDisposed;
    private readonly DelegateCommand _deleteAllCommand;

    #endregion fields

    #region properties

    /// <summary>Gets the name of the preset library tree node.</summary>
    public string Name => "Root";

    public ICommand EditNameCommand { get; }

    public ICommand GotFocusCommand { get; }

    /// <summary>
    /// Gets the command used for the selection of a preset library.
    /// </summary>
    public ICommand SelectCommand => _selectCommand;

    #endregion properties

    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AllLibrariesViewModel"/> class.
    /// </summary>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="dropListAuthorizationFilterProvider">Filters the dropped files.</param>
    /// <param name="librarys">The librarys.</param>
    /// <param name="backgroundTasks">Queue of the background tasks.</param>
    /// <param name="effectsProvider">Provides the drag over effects.</param>
    /// <param name="importTaskFactory">Creates the import tasks.</param>
    /// <param name="toolbar">The repository toolbar.</param>
    /// <param name="dialogProvider">Shows the dialogs.</param>
    [ImportingConstructor]
    internal AllLibrariesViewModel(
      IEventAggregator eventAggregator,
      IFileDropListAuthorizationFilterProvider dropListAuthorizationFilterProvider,
      IDiscoveredPresetLibraries librarys,
      BackgroundTasksViewModel backgroundTasks,
      DefaultDropListEffectsProviders effectsProvider,
      ImportExternalFileIntoUserLibraryTaskFactory importTaskFactory,
      RepositoryToolbarViewModel toolbar,
      DialogProvider dialogProvider)
    {
      _librarys = librarys;
      _toolbar = toolbar;
      _dialogProvider = dialogProvider;
      _importTaskFactory = importTaskFactory;
      _dropListAuthorizationFilterProvider = dropListAuthorizationFilterProvider;
      // Only the PresetLibrariesFiles provider is kept; DragOver applies it to every drag over
      // this node.
      _effectsProvider = effectsProvider.PresetLibrariesFiles;
      _backgroundTasks = backgroundTasks;

      // Refresh returns at once when items already exist, so running this command again does not
      // add duplicate libraries.
      RefreshViewCommand = new DelegateCommand(async () => await Refresh());
      EditNameCommand = new DelegateCommand<LibraryViewModel>(StartEditing);

      _eva = eventAggregator;

      // ShowAll returns true, so the filter hides nothing.
      _items.Filter = new Predicate<object>(p => ShowAll(p));
      // Moving the current item of the view, as InsertLibrary and Add do, selects that library
      // through Items_CurrentChanged.
      _items.CurrentChanged += Items_CurrentChanged;
      _selectCommand = new DelegateCommand<LibraryViewModel>(Select);

      // Provide the GotFocusCommand, so the root module library sets the toolbar, when the root node is selected.
      GotFocusCommand = new DelegateCommand(GotFocus);

      // The library events use ThreadOption.UIThread, so the handlers that change the item
      // collection run on the UI thread; the closing handler runs on the publisher's thread.
      _eva.GetEvent<LibraryDeletedEvent>().Subscribe(Remove, ThreadOption.UIThread);
      _eva.GetEvent<UserLibraryCreatedEvent>().Subscribe(InsertLibrary, ThreadOption.UIThread);
      _eva.GetEvent<UserLibraryInstalledEvent>().Subscribe(InsertLibrary, ThreadOption.UIThread);
      _eva.GetEvent<ApplicationClosingEvent>().Subscribe(FlushBeforeShutdown);

      // Can execute only while the view has items; the CollectionChanged handler below re-raises
      // CanExecuteChanged so the toolbar button follows the item count.
      _deleteAllCommand = new DelegateCommand(() => RemoveAll(), () => !_items.IsEmpty);
      _itemsSource.CollectionChanged += (s, e) => _deleteAllCommand.RaiseCanExecuteChanged();
      // The toolbar's delete-all button acts on this node's libraries.
      _toolbar.DeleteAllLibrariesCommand = _deleteAllCommand;
    }

    private void RemoveAll()
    {
      // Works on a copy because Remove changes _itemsSource during the loop; libraries whose
      // provider is not IPresetLibraryRemovable are left in place.
      List<LibraryViewModel> items = Items.OfType<LibraryViewModel>().ToList();
      foreach (var item in items)
      {
        if (item.PresetProvider is IPresetLibraryRemovable presetLibraryRemovable)
        {
          presetLibraryRemovable.MoveToRecycleBin();
          Remove(item);
          _deleteAllCommand.RaiseCanExecuteChanged();
        }
      }
    }

    private void InsertLibrary(IUserDriveModulePresetLibraryProvider library)
    {
      var vm = CreateViewModel(library);
      lock (_itemsSource)
      {
        _itemsSource.Add(vm);
        // Making the new library current raises CurrentChanged, which selects it.
        _items.MoveCurrentTo(vm);
      }
    }
    #endregion constructors

    #region Methods

    private void StartEditing(LibraryViewModel obj)
    {
      obj.IsEditingName = true;
    }

    private void Remove(LibraryViewModel obj)
    {
      bool empty = false;
      lock (_itemsSource)
      {
        if (_items.IsCurrentAfterLast || _items.IsCurrentBeforeFirst)
        {
          //Move CurrentItem back so CurrentItem is NotNull
          _items.MoveCurrentToPrevious();
        }

        _itemsSource.Remove(obj);
        empty = _items.IsEmpty;
      }

      // Published after the lock is released, so subscribers do not run while the collection is
      // locked.
      if (empty) _eva.GetEvent<AllLibrariesRemovedEvent>().Publish();
    }

    private void FlushBeforeShutdown() => Dispose();

    private void Items_CurrentChanged(object sender, EventArgs e)
    {
      var viewModel = (LibraryViewModel)Items.CurrentItem;
      // A null current item, such as after the view moves before the first entry, selects nothing.
      if (viewModel == null) return;

      Select(viewModel);
    }

    /// <summary>
    /// Create a view model from the specified libray. This methods ensures a dispatcher invokation to create
    /// objects, that raise 'data binding' events.
    /// </summary>
    /// <param name="library">User local drive librar</param>
    private LibraryViewModel CreateViewModel(IUserDriveModulePresetLibraryProvider library)
    {
      LibraryViewModel vm = null;
      SafeGuiInvoker.TryInvoke(
        () =>
        {
          vm = new LibraryViewModel(library, _eva);
          vm.SelectCommand = _selectCommand;
        },
        true);

      return vm;
    }

    /// <summary>
    /// Unlike the public Add overload, this one makes the added library current and so selects it.
    /// </summary>
    private void Add(LibraryViewModel obj)
    {
      lock (_itemsSource)
      {
        _itemsSource.Add(obj);
        _items.MoveCurrentTo(obj);
      }
    }

    private async Task Refresh()
    {
      lock (_itemsSource)
      {
        // The list is loaded only once; a refresh with items present changes nothing.
        if (_itemsSource.Any()) return;
      }

      // Show the LibraryViewModels.
      var vms = _librarys.UserLibraries
                         .ToList()
                         .Select(library => CreateViewModel(library))
                         .ToList();

      // View models are built outside the lock, then added in one locked batch, and the view is
      // refreshed so its filter applies to them.
      lock (_itemsSource)
      {
        vms.ForEach(_itemsSource.Add);
        _items.Refresh();
      }

      // With one library it is selected; with several, the one whose LibraryId equals the saved
      // Default.SelectedLibrary is chosen, else the first; with none, nothing is selected.
      // Example: three libraries, saved id matches the second, so the second is selected.
      if (vms.Count == 1)
      {
        Select(vms.First());
      }
      else if (vms.Count > 1)
      {
        // The cast throws if a library's provider does not implement
        // IDriveModulePresetLibraryConnection.
        var vmToSelect = vms.FirstOrDefault(l => ((IDriveModulePresetLibraryConnection)l.PresetProvider).LibraryId == Default.SelectedLibrary);
        if (vmToSelect == null)
        {
          Select(vms.First());
        }
        else
        {
          Select(vmToSelect);
        }
      }

      // Resets the toolbar, as when the root node gets focus.
      GotFocus();

      // The recovery prompt comes only after the libraries are shown and one is selected.
      await RestoreProvisionalPreset();
    }

    private async Task RestoreProvisionalPreset()
    {
      lock (_itemsSource)
      { if (_items.IsEmpty) return; }

      List<LibraryViewModel> libraryVms = ItemsOfTypeCopy<LibraryViewModel>();

      // Example: provisional counts 2, 0 and 1 give a sum of 3, the title "3 recoverable presets
      // found", and two affected libraries.
      int sumOfUncomittedPresets = libraryVms.Sum(i => i.ProvisionalPresetProvider.Count);
      IEnumerable<LibraryViewModel> affectLibraries = libraryVms.Where(i => i.ProvisionalPresetProvider.Count > 0);

      if (sumOfUncomittedPresets > 0)
      {
        var presetTense = sumOfUncomittedPresets == 1 ? "preset" : "presets";
        var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings()
        {
          AffirmativeButtonText = "Recover " + presetTense,
          NegativeButtonText = "Discard " + presetTense
        };

        var response = await _dialogProvider.ShowMessageAsync(
          $"{sumOfUncomittedPresets} recoverable {presetTense} found",
          "How do you wish to handle these presets?",
          MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative,
          settings);

        // Discarding clears provisional data in all libraries; any other dialog result takes the
        // recover branch.
        if (response == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative)
        {
          libraryVms.ForEach(i => i.ProvisionalPresetProvider.Clear());
        }
        else
        {
          // The visitor walks each affected library's presets in pre-order and calls setColor for
          // each one.
          var visitor = new PreOrderTreeVisitorProvider();
          foreach (LibraryViewModel lib in affectLibraries)
          {
            List<int> alteredPresets = lib.ProvisionalPresetProvider.FetchKeyList();

            void setColor(DriveModulePresetInfo preset)
            {
              // A preset whose Id is in the provisional key list is flagged altered together with
              // its parent; after the walk, the library's root is flagged as well.
              if (alteredPresets.Contains(preset.Id))
              {
                SafeGuiInvoker.TryInvoke(() =>
                {
                  preset.IsAltered = true;
                  preset.Parent.IsAltered = true;
                }, true);
              }
            }

            visitor.VisitPresets(lib.Subject, setColor);
            SafeGuiInvoker.TryInvoke(() => lib.Subject.Root.IsAltered = true, true);
          }
        }
      }
    }

    /// <summary>
    /// Called when the node is gets focus.
    /// </summary>
    private void GotFocus()
    {
      _toolbar.Reset();
    }

    private bool ShowAll(object p)
    {
      return true;
    }

    private bool ShowForDeveloper(object p)
    {
      // Alles zeigen
      return true;
    }

    #endregion Methods

    /// <summary>
    /// Builds the view model directly and does not move the current item, so unlike InsertLibrary
    /// it selects nothing and publishes no event.
    /// </summary>
    internal LibraryViewModel Add(IUserDriveModulePresetLibraryProvider library)
    {
      LibraryViewModel vm = new LibraryViewModel(library, _eva)
      {
        SelectCommand = _selectCommand
      };

      lock (_itemsSource)
      {
        _itemsSource.Add(vm);
      }

      return vm;
    }

    public ICommand RefreshViewCommand { get; }

    /// <summary>
    /// Deselects all other libraries under the lock, so only vm stays selected.
    /// </summary>
    internal void Select(LibraryViewModel vm)
    {
      lock (_itemsSource)
      {
        var restVms = _itemsSource.OfType<LibraryViewModel>().Except(new[] { vm });

        var vmsToDeselect = restVms.Where(i => i.IsSelected).ToList();
        vmsToDeselect.ForEach(i => i.IsSelected = false);

        // Settings are saved only when the selection actually changes, but LibrarySelectedEvent is
        // published on every call, even for an already selected library.
        if (!vm.IsSelected)
        {
          vm.IsSelected = true;
          Default.SelectedLibrary = ((IDriveModulePresetLibraryConnection)vm.PresetProvider).LibraryId;
          Default.Save();
        }

        _eva.GetEvent<LibrarySelectedEvent>().Publish(vm);
      }
    }

    public void DragOver(IDropInfo dropInfo)
    {
      _effectsProvider.Apply(dropInfo);
    }

    public void Drop(IDropInfo dropInfo)
    {
      // Parse sorts the dropped files into approved and repudiated ones and reports a summary
      // state.
      var result = _dropListAuthorizationFilterProvider.Parse(dropInfo);
      switch (result.State)
      {
        case FileDropListAuthorizationSummary.NoFilesDropped:
          break;

        case FileDropListAuthorizationSummary.AllRepudiated:
          break;

        // Drops with approved files, with or without repudiated ones, queue an import of the
        // approved files. The other states do nothing.
        case FileDropListAuthorizationSummary.AllApproved:
          {
            _backgroundTasks.Enqueue(_importTaskFactory.Create(result.ApprovedIFiles));
            break;
          }

        case FileDropListAuthorizationSummary.ApprovedAndRepudiated:
          {
            _backgroundTasks.Enqueue(_importTaskFactory.Create(result.ApprovedIFiles));
            break;
          }

        case FileDropListAuthorizationSummary.DataObjectExpected:
          break;
      }
    }

    /// <summary>
    /// Drag enter and leave need no handling; effects are set in DragOver.
    /// </summary>
    public void DragEnter(IDropInfo dropInfo) { }

    public void DragLeave(IDropInfo dropInfo) { }

    #region IDisposable

    // https://docs.microsoft.com/de-de/dotnet/standard/garbage-collection/implementing-dispose
    private void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        if (disposing)
        {
          // Removes the constructor's subscriptions, so library and closing events no longer reach
          // this instance.
          _eva.GetEvent<LibraryDeletedEvent>().Unsubscribe(Remove);
          _eva.GetEvent<UserLibraryCreatedEvent>().Unsubscribe(InsertLibrary);
          _eva.GetEvent<UserLibraryInstalledEvent>().Unsubscribe(InsertLibrary);
          _eva.GetEvent<ApplicationClosingEvent>().Unsubscribe(FlushBeforeShutdown);
          _items.CurrentChanged -= Items_CurrentChanged;

          lock (_itemsSource)
          {
            // Disposes every library view model that implements IDisposable; the items stay in the
            // collection.
            _itemsSource.OfType<IDisposable>().ToList().ForEach(i => i.Dispose());
          }
        }
        _isDisposed = true;
      }
    }

    public void Dispose()
    {
      // Ändern Sie diesen Code nicht. Fügen Sie oben in der Methode Dispose(bool disposing)Bereinigungscode ein.
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    #endregion IDisposable
  }
}
