using System.Windows;

namespace MFTSoftware.UI
{
    /// <summary>
    /// An indeterminate progress bar whose Title the caller sets.
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        public ProgressBarWindow()
        {
            InitializeComponent();
        }
    }
}
