/*
 * Tile for choosing the Certified mode. Each clickable panel carries a Certified value in its Tag,
 * and a click copies that value into the bindable Certified property; Features is exposed for
 * binding alongside.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using static Alvavex.Wrappers.FairbrieftPrinterSettings;
using Alvavex.Wrappers;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Logique d'interaction pour ShipTypeSettingsTile.xaml
    /// </summary>
    public partial class ShipTypeSettingsTile : UserControl
    {
        public ShipTypeSettingsTile()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty CertifiedProperty = DependencyProperty.Register("Certified", typeof(Certified), typeof(ShipTypeSettingsTile));
        public Certified Certified
        {
            get { return (Certified)GetValue(CertifiedProperty); }
            set { SetValue(CertifiedProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty FeaturesProperty = DependencyProperty.Register("Features", typeof(IFeatures), typeof(ShipTypeSettingsTile));
        public IFeatures Features
        {
            get { return (IFeatures)GetValue(FeaturesProperty); }
            set { SetValue(FeaturesProperty, value); }
        }

        private void PanelMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A sender that is not a StackPanel, or whose Tag is not a Certified, is ignored, and
            // Certified keeps its value.
            if (sender is StackPanel)
            {
                object tag = ((StackPanel)sender).Tag;
                if (tag is Certified)
                {
                    Certified = (Certified)tag;
                }
            }
        }
    }
}
