/*
 * Builds a MetroWindow message box. The constructor sets the title and text, shows one icon image
 * and collapses whichever button grid is not wanted. After the window closes,
 * PositiveButtonClicked tells the caller whether the positive button closed it.
 */
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;

namespace Alvavex.UI
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : MetroWindow
    {
        public CustomMessageBox(string Title, string Message, AlvavexMessageBoxIcon Icon, AlvavexMessageBoxButtons Buttons = AlvavexMessageBoxButtons.OneButton)
        {
            InitializeComponent();

            this.Title = Title;
            this.TextBlockMessage.Text = Message;
            // Each case only makes one image visible. Any other icon value leaves all three images
            // at the visibility set in the XAML.
            switch (Icon)
            {
                case AlvavexMessageBoxIcon.Error:
                    this.ErrorImage.Visibility = Visibility.Visible;
                    break;

                case AlvavexMessageBoxIcon.Warning:
                    this.WarningImage.Visibility = Visibility.Visible;
                    break;

                case AlvavexMessageBoxIcon.Information:
                    this.InformationImage.Visibility = Visibility.Visible;
                    break;
            }
            // Both grids start present and the unused one is collapsed. OneButton hides the
            // two-button grid, and TwoButtons hides the single-button grid.
            switch (Buttons)
            {
                case AlvavexMessageBoxButtons.OneButton:
                    this.GridTwoButtons.Visibility = Visibility.Collapsed;
                    break;

                case AlvavexMessageBoxButtons.TwoButtons:
                    this.GridOneButton.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        public CustomMessageBox(Window Owner, string Title, string Message, AlvavexMessageBoxIcon Icon, AlvavexMessageBoxButtons Buttons = AlvavexMessageBoxButtons.OneButton)
            :this(Title, Message, Icon, Buttons)
        {
            // Owner is assigned only after the chained constructor has built all the content.
            this.Owner = Owner;
        }

        /// <summary>
        /// Starts false. PositiveButtonClick sets it just before closing, so a caller can read it
        /// once the window has closed.
        /// </summary>
        public bool PositiveButtonClicked { get; internal set; }
        private void PositiveButtonClick(object sender, RoutedEventArgs e)
        {
            this.PositiveButtonClicked = true;
            Close();
        }

        public void SetPositiveNegativeButton(string Positive, string Negative)
        {
            this.PositiveButton.Content = Positive;
            this.NegativeButton.Content = Negative;
        }
        /// <summary>
        /// Takes resource keys rather than display text and looks up each one through the
        /// localization manager.
        /// </summary>
        public void SetPositiveNegativeButtonFromResource(string Positive, string Negative)
        {
            this.PositiveButton.Content = FairbrieftClient.UI.Localization.Manager.Instance.GetLocalizedString(Positive);
            this.NegativeButton.Content = FairbrieftClient.UI.Localization.Manager.Instance.GetLocalizedString(Negative);
        }
    }
}
