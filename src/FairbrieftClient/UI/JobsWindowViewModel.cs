using Alvavex.Wrappers;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace FairbrieftClient.UI
{
    /// <summary>
    /// View model of the main window: the jobs, the login state and the selected letter that the
    /// preview shows.
    /// </summary>
    public class JobsWindowViewModel : ViewModelBase
    {
        private bool InternalValidLogin;
        private bool InternalInvalidLoginSet;
        private bool InternalProcessingJobs;
        private JobData InternalSelectedJob;
        private int InternalSelectedCount;
        private Action InternalGoToProxySettings;

        public ObservableCollection<JobData> Jobs { get; } = new ObservableCollection<JobData>();

        public bool ValidLogin
        {
            get { return InternalValidLogin; }
            set { SetProperty(ref InternalValidLogin, value); }
        }

        /// <summary>
        /// True after a login check failed; the login mask then shows its error text.
        /// </summary>
        public bool InvalidLoginSet
        {
            get { return InternalInvalidLoginSet; }
            set { SetProperty(ref InternalInvalidLoginSet, value); }
        }

        public bool ProcessingJobs
        {
            get { return InternalProcessingJobs; }
            set { SetProperty(ref InternalProcessingJobs, value); }
        }

        /// <summary>
        /// The selected job's own changes (working file, mask violations, duplex) are passed on as
        /// changes of the Selected* values, so the preview follows them.
        /// </summary>
        public JobData SelectedJob
        {
            get { return InternalSelectedJob; }
            set
            {
                if (InternalSelectedJob != null)
                {
                    InternalSelectedJob.PropertyChanged -= SelectedJobPropertyChanged;
                }
                SetProperty(ref InternalSelectedJob, value);
                if (InternalSelectedJob != null)
                {
                    InternalSelectedJob.PropertyChanged += SelectedJobPropertyChanged;
                }
                SelectedJobPropertyChanged(this, null);
            }
        }

        public int SelectedCount
        {
            get { return InternalSelectedCount; }
            set { SetProperty(ref InternalSelectedCount, value); }
        }

        public string SelectedPath => SelectedJob?.InternalPath;

        public ObservableCollection<AttachmentDocument> SelectedAppendPages => SelectedJob?.EndAttachments;

        /// <summary>
        /// Blank pages are inserted between the parts only for duplex letters with the
        /// PartialDocumentAlignment setting on, as when the letter is merged for upload.
        /// </summary>
        public bool SelectedPartialDocumentAlignment => SelectedJob != null && SelectedJob.Duplex && SettingsManager.Instance.Settings.PartialDocumentAlignment;

        public string SelectedDrawShapes => SelectedJob?.CheckMaskViolation;

        public Action GoToProxySettings
        {
            get { return InternalGoToProxySettings; }
            set { SetProperty(ref InternalGoToProxySettings, value); }
        }

        /// <summary>
        /// The news dialog opens at start while the stored news version is old.
        /// </summary>
        public bool IsNewsOpen { get; set; } = News.Version.IsOld(SettingsManager.Instance.Settings.Version);

        /// <summary>
        /// Logs in with the stored user and proxy settings off the UI thread. Returns the error code
        /// of the login job (3 for a proxy failure).
        /// </summary>
        public async Task<int> CheckLogin()
        {
            SettingsManager Manager = SettingsManager.Instance;
            string Bearer = "";
            int ErrorCode = 0;
            bool Valid = await Task.Run(() => FairbrieftUtils.CanLogin(Manager.Settings.Username, Manager.Settings.Password, out Bearer, out ErrorCode, out _,
                Manager.Settings.BaseURL, Manager.Settings.ProxyProtocol, Manager.Settings.ProxyHost, Manager.Settings.ProxyPort, Manager.Settings.ProxyUserName, Manager.Settings.ProxyPassword,
                Manager.Settings.ExtendedTraces ? $"{Manager.TracesFullPath}{Thread.CurrentThread.ManagedThreadId}" : null));
            Manager.Bearer = Bearer;
            ValidLogin = Valid;
            InvalidLoginSet = !Valid;
            return ErrorCode;
        }

        private void SelectedJobPropertyChanged(object Sender, PropertyChangedEventArgs Args)
        {
            OnPropertyChanged(nameof(SelectedPath));
            OnPropertyChanged(nameof(SelectedAppendPages));
            OnPropertyChanged(nameof(SelectedPartialDocumentAlignment));
            OnPropertyChanged(nameof(SelectedDrawShapes));
        }
    }
}
