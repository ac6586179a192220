/*
 * Tile of clickable shipping service icons whose mouse-up handlers toggle the bindable properties
 * for priority, receipt notification and delivery attempts. Each handler reads the current
 * property value and writes the new state back through the property, so anything bound to the tile
 * sees the change. Features and Certified are exposed for binding alongside, and no handler here
 * changes them.
 */
using Alvavex.Wrappers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Logique d'interaction pour ShipServicesSettingsTile.xaml
    /// </summary>
    public partial class ShipServicesSettingsTile : UserControl
    {
        public ShipServicesSettingsTile()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty PriorityProperty = DependencyProperty.Register("Priority", typeof(Priority), typeof(ShipServicesSettingsTile));
        public Priority Priority
        {
            get { return (Priority)GetValue(PriorityProperty); }
            set { SetValue(PriorityProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty ReceiptNotificationProperty = DependencyProperty.Register("ReceiptNotification", typeof(ReceiptNotification), typeof(ShipServicesSettingsTile));
        public ReceiptNotification ReceiptNotification
        {
            get { return (ReceiptNotification)GetValue(ReceiptNotificationProperty); }
            set { SetValue(ReceiptNotificationProperty, value); }
        }

        /// <summary>
        /// Registered without metadata like the others, so it starts at 0 until it is bound or set.
        /// 0 matches neither icon slot in DeliveryAttemptSettingConverter.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty DeliveryAttemptsProperty = DependencyProperty.Register("DeliveryAttempts", typeof(int), typeof(ShipServicesSettingsTile));
        public int DeliveryAttempts
        {
            get { return (int)GetValue(DeliveryAttemptsProperty); }
            set { SetValue(DeliveryAttemptsProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty FeaturesProperty = DependencyProperty.Register("Features", typeof(IFeatures), typeof(ShipServicesSettingsTile));
        public IFeatures Features
        {
            get { return (IFeatures)GetValue(FeaturesProperty); }
            set { SetValue(FeaturesProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty CertifiedProperty = DependencyProperty.Register("Certified", typeof(Certified), typeof(ShipServicesSettingsTile));
        public Certified Certified
        {
            get { return (Certified)GetValue(CertifiedProperty); }
            set { SetValue(CertifiedProperty, value); }
        }

        private void PriorityMouseUp(object sender, MouseButtonEventArgs e)
        {
            Priority NewValue;
            // Two-state toggle: STANDARD becomes WITHIN_24H, and any other value, not only
            // WITHIN_24H, goes back to STANDARD.
            if (Priority != Priority.STANDARD)
            {
                NewValue = Priority.STANDARD;
            }
            else
            {
                NewValue = Priority.WITHIN_24H;
            }
            Priority = NewValue;
        }

        private void ReceiptNotificationPaperMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Flips only the paper part and keeps the digital part: NONE becomes PAPER, PAPER
            // becomes NONE, DIGITAL becomes BOTH and BOTH becomes DIGITAL. A value outside these
            // four cases is left as it is.
            switch (ReceiptNotification)
            {
                case ReceiptNotification.BOTH:
                    ReceiptNotification = ReceiptNotification.DIGITAL;
                    break;
                case ReceiptNotification.DIGITAL:
                    ReceiptNotification = ReceiptNotification.BOTH;
                    break;
                case ReceiptNotification.NONE:
                    ReceiptNotification = ReceiptNotification.PAPER;
                    break;
                case ReceiptNotification.PAPER:
                    ReceiptNotification = ReceiptNotification.NONE;
                    break;
            }
        }

        private void ReceiptNotificationDigitalMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mirror of the paper handler for the digital part: for example, PAPER becomes BOTH
            // and BOTH becomes PAPER.
            switch (ReceiptNotification)
            {
                case ReceiptNotification.BOTH:
                    ReceiptNotification = ReceiptNotification.PAPER;
                    break;
                case ReceiptNotification.DIGITAL:
                    ReceiptNotification = ReceiptNotification.NONE;
                    break;
                case ReceiptNotification.NONE:
                    ReceiptNotification = ReceiptNotification.DIGITAL;
                    break;
                case ReceiptNotification.PAPER:
                    ReceiptNotification = ReceiptNotification.BOTH;
                    break;
            }
        }

        private void OneDeliveryAttemptMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the one-attempt icon while it is selected clears the value to 0. From 0 or
            // 2 it selects 1, so the two attempt icons act as exclusive choices and neither may be
            // selected.
            DeliveryAttempts = (DeliveryAttempts == 1) ? 0 : 1;
        }

        private void TwoDeliveryAttemptMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same pattern for two attempts: 2 goes to 0, and 0 or 1 goes to 2.
            DeliveryAttempts = (DeliveryAttempts == 2) ? 0 : 2;
        }
    }
}
