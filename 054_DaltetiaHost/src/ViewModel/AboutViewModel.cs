/*
 * Gives the About flyout a version string built once from BuildInfo, an IsOpen flag and a
 * copy-to-clipboard command; MEF shares one instance, so every importer sees the same open state.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Data;

namespace Daltetia.Host.ViewModel {
    [Export(typeof(AboutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class AboutViewModel : BindableBase {
        private readonly DelegateCommand<string> _copyToClipboardCommand;
        private bool _isOpen;

        public ICommand CopyToClipboardCommand => _copyToClipboardCommand;

        [ImportingConstructor]
        public AboutViewModel() {
            Version = $"{BuildInfo.BuildNo} {BuildInfo.MileStone}";
            _copyToClipboardCommand = new DelegateCommand<string>((string v) => {
                try {
                    // Any exception from the clipboard is swallowed, so a failed copy reports
                    // nothing and never reaches the UI.
                    Clipboard.SetText(v);
                }
                catch (Exception) {
                }
            });
        }
  
        public bool IsOpen {
            get => _isOpen;
            set {
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        public string Version { get; }
    }
}
