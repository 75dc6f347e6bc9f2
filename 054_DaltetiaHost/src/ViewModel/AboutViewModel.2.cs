using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace Daltetia.Host.ViewModel;

/// <summary>
///    About information view model.
/// </summary>
[Export(typeof(AboutViewModel))]
[PartCreationPolicy(CreationPolicy.Shared)]
public sealed class AboutViewModel : BindableBase
{
   private readonly DelegateCommand<string> _copyToClipboardCommand;

   [ImportingConstructor]
   public AboutViewModel(IEventAggregator eventAggregator)
   {
      _copyToClipboardCommand = new DelegateCommand<string>(v =>
      {
         try
         {
            // SetText throws for null text or when another process holds the clipboard; every
            // exception is swallowed, so a failed copy shows no message.
            Clipboard.SetText(v);
         }
         catch (Exception)
         {
         }
      });
   }

   /// <summary>
   ///    Gets the copy to clipboard command.
   /// </summary>
   public ICommand CopyToClipboardCommand => _copyToClipboardCommand;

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

   /// <summary>
   ///    Gets the build number.
   /// </summary>
   public string Version => BuildInfo.BuildNo;

   private bool _isOpen;
}
