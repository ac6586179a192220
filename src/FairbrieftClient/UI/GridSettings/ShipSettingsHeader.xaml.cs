/*
 * Header control that holds one set of shipping settings and pushes each change into every job of
 * the bound Jobs collection. Each property setter stores the new value in its backing field, then
 * writes it to all jobs in parallel through ExecuteChange. Setting Certified first resets the
 * settings that depend on that mode, through those same setters. Only then does it raise a change
 * notification for every property, so bindings reread all values.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using static Alvavex.Wrappers.FairbrieftPrinterSettings;
using System.Windows.Input;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Logique d'interaction pour ShipSettingsHeader.xaml
    /// </summary>
    public partial class ShipSettingsHeader : UserControl, INotifyPropertyChanged
    {
        [Bindable(true)]
        public static readonly DependencyProperty JobsProperty = DependencyProperty.Register("Jobs", typeof(ObservableCollection<JobData>), typeof(ShipSettingsHeader));
        public ObservableCollection<JobData> Jobs
        {
            get { return (ObservableCollection<JobData>)GetValue(JobsProperty); }
            set { SetValue(JobsProperty, value); }
        }

        public ShipSettingsHeader()
        {
            InitializeComponent();
        }

        public void ExecuteChange(Action<JobData> ChangeFunc)
        {
            // Runs on pool threads in no set order and returns after every job is done. A null
            // Jobs makes Parallel.ForEach throw, so the setters below need Jobs bound first.
            Parallel.ForEach(Jobs, (J) => {
                ChangeFunc(J);
            });
        }

        private DateTime InternalDate = DateTime.Now;
        public DateTime Date
        {
            get
            {
                return InternalDate;
            }
            set
            {
                InternalDate = value;
                ExecuteChange((Job) => {
                    Job.PrintDate = value;
                });
            }
        }

        /// <summary>
        /// Starting values come from the saved settings when the control is built. Field
        /// initializers bypass the setters, so no job is touched until a property is set.
        /// </summary>
        private Certified InternalCertified = SettingsManager.Instance.Settings.Certified;
        public Certified Certified
        {
            get
            {
                return InternalCertified;
            }

            set
            {
                InternalCertified = value;
                // Resets the dependent settings, and each setter used here also writes to all
                // jobs. NONE resets attempts to 0, receipt notification to NONE and priority to
                // STANDARD. THROW_IN resets only attempts, and STANDARD resets only priority. Any
                // other value changes nothing else.
                switch (InternalCertified)
                {
                    case Certified.NONE:
                        DeliveryAttempts = 0;
                        ReceiptNotification = ReceiptNotification.NONE;
                        Priority = Priority.STANDARD;
                        break;
                    case Certified.THROW_IN:
                        DeliveryAttempts = 0;
                        break;
                    case Certified.STANDARD:
                        Priority = Priority.STANDARD;
                        break;
                }
                // Raised after the dependent fields have changed, with null as the name, so
                // bindings reread every property. The other setters raise no notification
                // themselves.
                NotifyAllPropertiesHaveChanged();
                ExecuteChange((Job) => {
                    Job.Certified = value;
                });
            }
        }
        private Priority InternalPriority = SettingsManager.Instance.Settings.Priority;
        public Priority Priority
        {
            get
            {
                return InternalPriority;
            }

            set
            {
                InternalPriority = value;
                ExecuteChange((Job) => {
                    Job.Priority = value;
                });
            }
        }
        private ReceiptNotification InternalReceiptNotification = SettingsManager.Instance.Settings.ReceiptNotification;
        public ReceiptNotification ReceiptNotification
        {
            get
            {
                return InternalReceiptNotification;
            }

            set
            {
                InternalReceiptNotification = value;
                ExecuteChange((Job) => {
                    Job.ReceiptNotification = value;
                });
            }
        }

        private int InternalDeliveryAttempts = 0;
        public int DeliveryAttempts
        {
            get
            {
                return InternalDeliveryAttempts;
            }

            set
            {
                InternalDeliveryAttempts = value;
                ExecuteChange((Job) => {
                    Job.DeliveryAttempts = value;
                });
            }
        }
        private void Popup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Check boxes leave the press unhandled so they can still toggle. A press on any other
            // sender is stopped from bubbling out of the popup.
            if(!(sender is CheckBox))
            {
                e.Handled = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyAllPropertiesHaveChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
