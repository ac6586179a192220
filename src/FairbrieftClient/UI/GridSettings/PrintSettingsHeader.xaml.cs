/*
 * Backs a header that applies one print setting to a whole list of jobs at once. Each setting
 * keeps its own last value, seeded from the global settings when the header is created. Its setter
 * stores the new value and then pushes it to every job in Jobs through ExecuteChange. Reading a
 * setting returns that stored value, not anything read back from the jobs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Alvavex.Wrappers;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.UI.GridSettings
{
    public partial class PrintSettingsHeader
    {
        /// <summary>
        /// These fields are read once per instance during construction, so later changes to the
        /// global settings do not reach them.
        /// </summary>
        private bool InternalColor = SettingsManager.Instance.Settings.Color;
        private bool InternalDuplex = SettingsManager.Instance.Settings.Duplex;
        private Grammage InternalGrammage = SettingsManager.Instance.Settings.Grammage;
        private Envelope InternalEnvelope = SettingsManager.Instance.Settings.Envelope;

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty JobsProperty = DependencyProperty.Register("Jobs", typeof(ObservableCollection<JobData>), typeof(PrintSettingsHeader));
        public ObservableCollection<JobData> Jobs
        {
            get
            {
                return (ObservableCollection<JobData>)GetValue(JobsProperty);
            }
            set
            {
                SetValue(JobsProperty, value);
            }
        }

        /// <summary>
        /// Runs the change on the jobs concurrently and returns only after every job has been
        /// handled. Jobs must be set first, since Parallel.ForEach throws on a null source.
        /// </summary>
        public void ExecuteChange(System.Action<JobData> ChangeFunc)
        {
            Parallel.ForEach(Jobs, J => { ChangeFunc.Invoke(J); });
        }

        public bool Color
        {
            get
            {
                return InternalColor;
            }
            set
            {
                InternalColor = value;
                ExecuteChange(Job => { Job.Color = value; });
            }
        }

        public bool Duplex
        {
            get
            {
                return InternalDuplex;
            }
            set
            {
                InternalDuplex = value;
                ExecuteChange(Job => { Job.Duplex = value; });
            }
        }

        public Grammage Grammage
        {
            get
            {
                return InternalGrammage;
            }
            set
            {
                InternalGrammage = value;
                ExecuteChange(Job => { Job.Grammage = value; });
            }
        }

        public Envelope Envelope
        {
            get
            {
                return InternalEnvelope;
            }
            set
            {
                InternalEnvelope = value;
                ExecuteChange(Job => { Job.Envelope = value; });
            }
        }

        public PrintSettingsHeader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the event handled keeps a click inside the popup from bubbling up to its
        /// containers.
        /// </summary>
        private void Popup_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
