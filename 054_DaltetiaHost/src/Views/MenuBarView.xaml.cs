/*
 * Code-behind that only loads the menu bar's XAML; it sets no data context itself.
 */
using System.Windows.Controls;

namespace Daltetia.Host.Views
{
    public sealed partial class MenuBarView : UserControl
    {
        #region Constructors

        public MenuBarView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
