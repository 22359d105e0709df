using System.Windows.Controls;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// View of the Dejavoo configuration.
    /// </summary>
    public partial class DejavooConfiguratorView : UserControl
    {
        public DejavooConfiguratorView()
        {
            InitializeComponent();
        }
    }
}
