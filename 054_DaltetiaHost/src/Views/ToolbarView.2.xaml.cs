/*
 * Code-behind that only loads the toolbar's XAML; it has no MEF export and no data context of its
 * own.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Daltetia.Host.Views
{
    public sealed partial class ToolbarView : UserControl
    {
        #region Constructors

        public ToolbarView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
