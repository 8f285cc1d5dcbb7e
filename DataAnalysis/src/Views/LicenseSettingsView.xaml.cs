using System.Windows.Controls;

namespace DataAnalysis.Views
{
    /// <summary>
    /// The licence page of the settings window; its DataContext is a LicenseSettingsViewModel.
    /// </summary>
    public partial class LicenseSettingsView : UserControl
    {
        public LicenseSettingsView()
        {
            InitializeComponent();
        }
    }
}
