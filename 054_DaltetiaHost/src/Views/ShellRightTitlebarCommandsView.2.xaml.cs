/*
 * MEF builds one shared instance of this title-bar panel, injecting TitleBarCommandsViewModel into
 * its constructor, which loads the XAML and then makes that view model the data context.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Daltetia.Host.Views
{
    using Daltetia.Host.ViewModel;

    [Export(typeof(ShellRightTitlebarCommandsView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class ShellRightTitlebarCommandsView : StackPanel
    {
        [ImportingConstructor]
        public ShellRightTitlebarCommandsView(TitleBarCommandsViewModel dataContext)
        {
            InitializeComponent();
            this.DataContext = dataContext;
        }
    }
}
