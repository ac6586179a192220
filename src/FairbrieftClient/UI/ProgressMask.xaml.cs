using System.Windows.Controls;

namespace FairbrieftClient.UI
{
    /// <summary>
    /// Interaction logic for ProgressMask.xaml
    /// </summary>
    public partial class ProgressMask : UserControl
    {
        public ProgressMask()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Percentage sent, 0 to 100.
        /// </summary>
        public double ProgressBarValue
        {
            get { return Bar.Value; }
            set { Bar.Value = value; }
        }
    }
}
