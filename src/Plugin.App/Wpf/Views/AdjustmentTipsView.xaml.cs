using System.Windows.Controls;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// View of the tips adjustment.
    /// </summary>
    public partial class AdjustmentTipsView : UserControl
    {
        public AdjustmentTipsView()
        {
            InitializeComponent();
        }
    }
}
