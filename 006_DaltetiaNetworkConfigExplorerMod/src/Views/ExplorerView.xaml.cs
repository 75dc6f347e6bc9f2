/*
 * Code-behind for the explorer view. MEF exports it under a contract name, and its importing
 * constructor receives the ExplorerViewModel, which becomes the data context after the XAML is
 * loaded.
 */
using System.ComponentModel.Composition;
using Daltetia.NetworkConfig.Explorer.Module.ViewModel;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;
using System.Windows;

namespace Daltetia.NetworkConfig.Explorer.Module.Views
{
    [Export("NetworkConfig.Explorer.View")]
    public partial class ExplorerView : UserControl
    {
        [ImportingConstructor]
        internal ExplorerView(ExplorerViewModel vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
        }
    }
}
