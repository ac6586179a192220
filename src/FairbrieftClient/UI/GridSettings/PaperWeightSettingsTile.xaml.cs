/*
 * Backs a tile for choosing paper weight. Each option panel in the markup carries its Grammage
 * value in Tag, and a mouse-up on a panel copies that value into the bindable Grammage property.
 * Features is only stored for the markup to bind against.
 */
using System.Windows;
using System.Windows.Controls;
using Alvavex.Wrappers;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.UI.GridSettings
{
    public partial class PaperWeightSettingsTile
    {
        /// <summary>
        /// Registered without metadata, so it starts at default(Grammage), the value zero, until it
        /// is bound or set.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty GrammageProperty = DependencyProperty.Register("Grammage", typeof(Grammage), typeof(PaperWeightSettingsTile));
        public Grammage Grammage
        {
            get
            {
                return (Grammage)GetValue(GrammageProperty);
            }
            set
            {
                SetValue(GrammageProperty, value);
            }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty FeaturesProperty = DependencyProperty.Register("Features", typeof(IFeatures), typeof(PaperWeightSettingsTile));
        public IFeatures Features
        {
            get
            {
                return (IFeatures)GetValue(FeaturesProperty);
            }
            set
            {
                SetValue(FeaturesProperty, value);
            }
        }

        public PaperWeightSettingsTile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clicks from anything other than a StackPanel are ignored, as are panels whose Tag is not
        /// a Grammage, so an untagged panel changes nothing.
        /// </summary>
        private void PanelMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            StackPanel Panel = sender as StackPanel;
            if (Panel != null)
            {
                object Argument = Panel.Tag;
                if (Argument is Grammage)
                {
                    Grammage = (Grammage)Argument;
                }
            }
        }
    }
}
