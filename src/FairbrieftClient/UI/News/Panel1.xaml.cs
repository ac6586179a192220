/*
 * Code-behind for the first of the four news pages. It loads its XAML and returns a fixed
 * more-info address through IMoreInfoLink.
 */
using FairbrieftClient.UI;
using System.Windows;
using System.Windows.Controls;

namespace FairbrieftClient.UI.News
{
    /// <summary>
    /// Interaction logic for Panel1.xaml
    /// </summary>
    public partial class Panel1 : UserControl, IMoreInfoLink
    {
        public Panel1()
        {
            InitializeComponent();
        }

        public string GetLink() => "https://update.example/fairbrieft/redirect.php?page=VER_3_11_0_News1";
    }
}
