/*
 * Main MetroWindow exported as a shared part: the imported ShellViewModel becomes its DataContext,
 * and the window state is saved through the provider each time closing begins.
 */
using System;
using System.ComponentModel.Composition;

using MahApps.Metro.Controls;

using Prism.Regions;

using Daltetia.Host.ViewModel;
using Daltetia.Session;

namespace Daltetia.Host.Views {

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class ShellView : MetroWindow {

        [ImportingConstructor]
        public ShellView(IRegionManager regionManager, Lazy<ISaveWindowStateProvider> windowState) {
            InitializeComponent();

            // Lazy defers resolving the provider until the first close.
            Closing += (s, e) => windowState.Value.Save(this);
        }

        [Import]
        private ShellViewModel ViewModel { set => DataContext = value; }
    }
}
