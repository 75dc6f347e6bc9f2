using System.ComponentModel.Composition;
using System.Windows.Input;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using Daltetia.Host.Events;

namespace Daltetia.Host.ViewModel;

/// <summary>
///    Applications updates demands view model.
/// </summary>
[Export(typeof(UpdatesViewModel))]
[PartCreationPolicy(CreationPolicy.Shared)]
public sealed class UpdatesViewModel : BindableBase
{
   private readonly ICommand _checkForUpdatesCommand;
   private readonly ICommand _installPreviousCommand;

   [ImportingConstructor]
   public UpdatesViewModel(IEventAggregator eventAggregator)
   {
      // Events are resolved once here; both commands only publish them, with no payload and no
      // can-execute predicate, so they are never disabled.
      var checkUpdatesEvent = eventAggregator.GetEvent<CheckForUpdatesEvent>();
      _checkForUpdatesCommand = new DelegateCommand(() => { checkUpdatesEvent.Publish(); });

      var installPreviousEvent = eventAggregator.GetEvent<InstallPreviousEvent>();
      _installPreviousCommand = new DelegateCommand(() => { installPreviousEvent.Publish(); });
   }

   /// <summary>
   ///    Gets the check for updates command.
   /// </summary>
   public ICommand CheckForUpdatesCommand => _checkForUpdatesCommand;

   public ICommand InstallPreviousCommand => _installPreviousCommand;

   /// <summary>
   ///    Gets or sets a value indicating whether this instance is open.
   /// </summary>
   public bool IsOpen
   {
      get => _isOpen;

      set
      {
         _isOpen = value;
         // Raised on every assignment, even when the value is unchanged.
         RaisePropertyChanged(nameof(IsOpen));
      }
   }

   private bool _isOpen;
}
