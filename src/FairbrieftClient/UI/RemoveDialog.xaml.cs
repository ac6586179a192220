using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace FairbrieftClient.UI
{
  /// <summary>
  /// Logica di interazione per RemoveDialog.xaml
  /// </summary>
  public partial class RemoveDialog : MetroWindow
  {
    /// <summary>
    /// The caller reads this after the dialog closes; it is true only when Remove was clicked.
    /// </summary>
    public bool RemoveSelected = false;
    public RemoveDialog(bool Multiple = false)
    {
      InitializeComponent();
      // Without Multiple the message text keeps the single-letter text the XAML gives it.
      if (Multiple)
      {
        MessageText.Text = Localization.Manager.Instance.GetLocalizedString("RemoveDialogMsgN");
      }
      Title = Localization.Manager.Instance.GetLocalizedString("RemoveDialogTitle");
    }

    private void RemoveClick(object sender, RoutedEventArgs e)
    {
      RemoveSelected = true;
      Close();
    }

    private void CancelClick(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
