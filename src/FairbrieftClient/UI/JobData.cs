/*
 * Tracks one PDF letter through local preparation and server submission, and exposes its print
 * options and status to WPF bindings. The constructor copies defaults from SettingsManager and
 * calls Start. Start's background task counts pages, then runs CheckPDFA, which chains into
 * CheckFileCheckMask, the optional CheckAddresses relocation, and Upload. SendSettings is a
 * separate public step that sends the options for the uploaded job. The State property gates this
 * chain: each step returns early unless State holds the value it expects, then moves State on.
 * Changing duplex or the end attachments queues a new task that recounts pages and checks and
 * uploads again.
 */
using Alvavex.Wrappers;
using FairbrieftClient.Utils;
using SimpleJSON;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FairbrieftClient.UI
{
    /// <summary>
    /// The property setters compare with the backing field and call NotifySubscribers only on a
    /// real change, so reassigning the current value raises nothing. Some setters also rewrite
    /// other backing fields directly, such as Certified, Envelope and Priority. They rely on that
    /// single broadcast to refresh every dependent binding, so a new side effect added to a setter
    /// needs no extra notification.
    /// </summary>
    public class JobData : INotifyPropertyChanged
    {
        #region PrivateMembers

        // Internals
        private string Source;
        /// <summary>
        /// Settings are read through the shared manager at the moment each step runs. Only the
        /// defaults copied in the constructor are snapshotted, so a settings change after
        /// construction still affects later checks, uploads and proxy use, but not this job's own
        /// options.
        /// </summary>
        private SettingsManager Manager = SettingsManager.Instance;
        /// <summary>
        /// Every background task started for this job is appended here so that StopProcessing can
        /// wait for all of them. The list is never cleared, so it grows by one entry per duplex
        /// change or attachment change.
        /// </summary>
        private List<Task> TasksList = new List<Task>();
        /// <summary>
        /// Replaced on every Start. The token only keeps a queued task from starting once it is
        /// cancelled; a step that is already running is not interrupted. ALVAVEXUpload reads
        /// IsCancellationRequested after a successful upload to undo it. Until Start runs this
        /// field is null, so nothing may queue a task before then.
        /// </summary>
        private CancellationTokenSource CancelTokenSrc;
        /// <summary>
        /// Supplied by the owner and consulted only by Upload in ALVAVEX mode, right before any
        /// network call.
        /// </summary>
        private Func<bool> LoginIsValid;

        // Property mirrors
        private bool InternalColor;
        private bool InternalDuplex;
        private String InternalCheckMaskViolation;
        private FairbrieftPrinterSettings.Grammage InternalGrammage;
        private FairbrieftPrinterSettings.Priority InternalPriority;
        private FairbrieftPrinterSettings.ReceiptNotification InternalReceiptNotification;
        private FairbrieftPrinterSettings.Certified InternalCertified;
        private AddressStatus InternalAddressStatus;

        /// <summary>
        /// CheckPDFA accepts only this state, so the first pass started by Start runs the whole
        /// chain.
        /// </summary>
        private JobState InternalState = JobState.AwaitingPDFACheck;
        /// <summary>
        /// Stays at 1 until GetPageCount succeeds. AvailableEnvelopes and the Envelope getter use
        /// this provisional value meanwhile.
        /// </summary>
        private long InternalPageCount = 1;
        /// <summary>
        /// Automatic is resolved to a concrete envelope only in ALVAVEXSendSettings, through
        /// GetBestEnvelope over the envelopes available at that moment.
        /// </summary>
        private FairbrieftPrinterSettings.Envelope InternalEnvelope = FairbrieftPrinterSettings.Envelope.Automatic;
        private DateTime InternalPrintDate = DateTime.Now;
        private bool InternalProcessingAttachment = false;
        /// <summary>
        /// The DeliveryAttempts setter keeps this between 0 and MaxAttempts - 1. Certified writes
        /// it directly for THROW_IN.
        /// </summary>
        private int InternalDeliveryAttempts;

        /// <summary>
        /// Serves two limits. It caps server retries: Attempt runs 0 to 3, so a request executes up
        /// to four times. It also bounds DeliveryAttempts at MaxAttempts - 1, which is 2.
        /// </summary>
        const int MaxAttempts = 3;

        /// <summary>
        /// Maps the duplex flag to the page count of the main document alone, without attachments.
        /// Filled and read by GetPageCount2, so each duplex value is counted at most once.
        /// </summary>
        private Dictionary<bool, long> PageCountCache = new Dictionary<bool, long>();
        private string InternalDescription = "";

        #endregion

        #region PublicMembers

        /// <summary>
        /// Starts as an empty Image with no Source, so ThumbnailNotReady reads true until
        /// CacheThumbnail swaps in a rendered image on the UI thread.
        /// </summary>
        public Image Thumbnail { get; private set; } = new Image() { Width = 64, Height = 90};
        /// <summary>
        /// Documents appended after the main file when pages are counted, when the check mask is
        /// tested and when the letter is uploaded. Any change to the collection triggers
        /// EndAttachmentsCollectionChanged.
        /// </summary>
        public ObservableCollection<AttachmentDocument> EndAttachments { get; } = new ObservableCollection<AttachmentDocument>();

        // Public API
        public JobData(string Path, bool DeleteAfterUsage, bool Duplex, string Source, Func<bool> LoginIsValid)
        {
            // InternalPath is the file actually processed. Conversion and relocation later point
            // it at generated copies, while Path keeps showing the original through Source.
            InternalPath = Path;
            // The backing field is set before the Duplex setter runs. When the setter runs it then
            // sees no change and queues no recount task. That matters because CancelTokenSrc is
            // still null here and reading its Token would throw.
            InternalDuplex = Duplex;
            this.DeleteAfterUsage = DeleteAfterUsage;
            this.LoginIsValid = LoginIsValid;
            this.Duplex = Duplex;
            this.Source = Source;
            // Order matters. Grammage comes before Envelope, because the Envelope setter checks
            // availability against the current grammage, the provisional page count of 1 and
            // duplex. Certified comes before ReceiptNotification, Priority and DeliveryAttempts,
            // so those setters already apply the certified rules, for example forcing Priority to
            // STANDARD.
            Grammage = Manager.Settings.Grammage;
            // If the default equals the current Automatic value, the setter returns without
            // checking availability. A SEALED default also forces the duplex field on, bypassing
            // the Duplex setter.
            Envelope = Manager.Settings.Envelope;
            Color = Manager.Settings.Color;
            Certified = Manager.Settings.Certified;
            ReceiptNotification = Manager.Settings.ReceiptNotification;
            Priority = Manager.Settings.Priority;
            DeliveryAttempts = Manager.Settings.DeliveryAttempts;
            Description = Manager.Settings.Description;

            // Subscribed only after the defaults are applied. The collection is still empty, so no
            // recheck task is queued before Start.
            EndAttachments.CollectionChanged += EndAttachmentsCollectionChanged;

            // Opens InternalPath with Process.Start, so after conversion or relocation the viewer
            // shows the generated copy, not the original.
            ViewDocumentCommand = new Alvavex.UI.CommonStyle.ExtensionCmd(a => { Process.Start(InternalPath); });
            // Called last, so the background chain sees all options already set.
            Start();
        }

        /// <summary>
        /// Runs the three steps in sequence on one worker. GetPageCount comes first, so the
        /// envelope checks inside the upload chain use the real count. CheckPDFA carries on through
        /// the mask check, address check and upload on the same worker. The thumbnail is rendered
        /// after that chain returns, so it shows the converted or relocated file. Calling Start
        /// again replaces CancelTokenSrc, and earlier tasks keep the old token.
        /// </summary>
        public void Start()
        {
            CancelTokenSrc = new CancellationTokenSource();
            // Passing the token means a cancellation before the worker picks up the task skips it
            // entirely. Once it runs, the steps complete unless they fail.
            TasksList.Add( Task.Run(() => {
                GetPageCount();
                CheckPDFA();
                CacheThumbnail();
            }, CancelTokenSrc.Token));
        }

        /// <summary>
        /// Renders page 1 at 64 by 90 on the calling worker thread and publishes the image on the
        /// UI thread. Force skips the readiness test and always re-renders. CheckAddresses uses
        /// this after it replaces InternalPath with a relocated file.
        /// </summary>
        private void CacheThumbnail(bool Force = false)
        {
            if (!Force)
            {
                bool IsReady = false;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                    IsReady = !this.ThumbnailNotReady;
                }));
                if (IsReady)
                    return;
            }

            BitmapSource Bitmap = null;
            // The module is opened on the escaped InternalPath with the license values and
            // disposed as soon as the bitmap exists.
            using (PdfModule Module = new PdfModule(PdfModule.EscapeInputFilename(InternalPath), SettingsManager.LicenseCompany, SettingsManager.LicenseKey, "", true))
            {
                Bitmap = Module.RenderAsBitmapImage(1, 64, 90);
                // A frozen WPF bitmap may be read from other threads. That lets an image created
                // on this worker be used as the Source of an Image built on the dispatcher thread.
                if (Bitmap.CanFreeze)
                    Bitmap.Freeze();
            }

            // The Image control is created inside the dispatcher callback because WPF controls
            // belong to the UI thread. Both names are raised so that bindings on Thumbnail and
            // ThumbnailNotReady refresh together.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                Thumbnail = new Image() { Source = Bitmap, Width = 64, Height = 90 };
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Thumbnail)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThumbnailNotReady)));
            }));
        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread. Temp files are deleted first, then a
        /// server job that was uploaded but not sent is removed. Both helpers catch and log their
        /// own exceptions.
        /// </summary>
        ~JobData()
        {
            RemoveTempFiles();
            RemoveUnsentJob();
        }

        /// <summary>
        /// The returned task completes only after all recorded tasks have ended and the unsent
        /// server job has been removed. ContinueWith is given no options, so removal still runs
        /// when some tasks were cancelled or faulted.
        /// </summary>
        public Task StopProcessing()
        {
            CancelTokenSrc.Cancel();
            return Task.WhenAll(TasksList.ToArray()).ContinueWith(_ => {
                RemoveUnsentJob();
            });
        }

        /// <summary>
        /// Acts only when the job has a server ID and its settings were not sent. It sends a Remove
        /// operation with the same credentials, bearer, base URL and proxy options as the upload.
        /// ID is reset to 0 afterwards, so later calls, such as the finalizer after StopProcessing,
        /// do nothing. A failure is logged and keeps ID, so a later call tries again.
        /// </summary>
        private void RemoveUnsentJob()
        {
            try
            {
                if (State != JobState.SettingsSent && ID != 0)
                {
                    using (var Job = new FairbrieftJob())
                    {
                        Job.SetProperty(FairbrieftProperties.Username, Manager.Settings.Username);
                        Job.SetProperty(FairbrieftProperties.Password, Manager.Settings.Password);
                        Job.SetProperty(FairbrieftProperties.Authorization, Manager.Bearer);
                        Job.SetProperty(FairbrieftProperties.JobID, ID.ToString());
                        Job.SetProperty(FairbrieftProperties.Operation, FairbrieftOperations.Remove);
                        // A blank base URL leaves the job library's own default in place. The
                        // proxy block below likewise sends a port only when it is positive, and
                        // credentials only when both name and password are present.
                        if (!String.IsNullOrWhiteSpace(Manager.Settings.BaseURL))
                            Job.SetProperty(FairbrieftProperties.BaseURL, Manager.Settings.BaseURL);
                        if (!String.IsNullOrWhiteSpace(Manager.Settings.ProxyHost))
                        {
                            Job.SetProperty(FairbrieftProperties.ProxyType, Manager.Settings.ProxyProtocol.ToString());
                            Job.SetProperty(FairbrieftProperties.ProxyHost, Manager.Settings.ProxyHost);
                            if (Manager.Settings.ProxyPort > 0)
                                Job.SetProperty(FairbrieftProperties.ProxyPort, Manager.Settings.ProxyPort.ToString());
                            if (!String.IsNullOrWhiteSpace(Manager.Settings.ProxyUserName) && !String.IsNullOrWhiteSpace(Manager.Settings.ProxyPassword))
                            {
                                Job.SetProperty(FairbrieftProperties.ProxyUserName, Manager.Settings.ProxyUserName);
                                Job.SetProperty(FairbrieftProperties.ProxyPassword, Manager.Settings.ProxyPassword);
                            }
                        }
                        // Execute is the throwing variant, so any failure lands in the catch
                        // before ID is cleared.
                        Job.Execute();
                        QuickLogger.LogInfo($"Job {ID} removed from server");
                        ID = 0;
                    }
                }
            }
            catch (Exception e)
            {
                QuickLogger.LogWarning($"Error querying server to remove unsent job: {e}");
            }
        }

        /// <summary>
        /// With DeleteAfterUsage both the processed file and the source are removed. Otherwise only
        /// InternalPath is removed, and only when a Source exists, since InternalPath is then a
        /// generated copy. For example, after a PDF/A conversion without DeleteAfterUsage, the temp
        /// copy goes and the user's original stays.
        /// </summary>
        private void RemoveTempFiles()
        {
            try
            {
                if (DeleteAfterUsage)
                {
                    RemoveFileCleanDir(InternalPath);
                    RemoveFileCleanDir(Source);
                }
                else if (SourceDefined)
                {
                    RemoveFileCleanDir(InternalPath);
                }
            }
            catch (Exception e)
            {
                QuickLogger.LogWarning($"Problem removing temp files: {e}");
            }
        }

        /// <summary>
        /// Null paths are ignored. The containing folder is removed only when the deletion left it
        /// empty, so a temp folder still holding other files survives. Errors are logged for this
        /// path only, so the second call in RemoveTempFiles still runs.
        /// </summary>
        private static void RemoveFileCleanDir(String FilePath)
        {
            if (FilePath != null)
            {
                try
                {
                    if (File.Exists(FilePath))
                    {
                        File.Delete(FilePath);
                    }

                    string FolderPath = System.IO.Path.GetDirectoryName(FilePath);
                    if (Directory.Exists(FolderPath) && !Directory.EnumerateFileSystemEntries(FolderPath).Any())
                    {
                        Directory.Delete(FolderPath);
                    }
                }
                catch (Exception e)
                {
                    QuickLogger.LogWarning($"Cannot remove file or clean directory: {FilePath}; {e}");
                }
            }
        }

        /// <summary>
        /// Any change to the attachments invalidates earlier results. An uploaded but unsent job is
        /// removed, the state is reset so CheckFileCheckMask accepts it, and the letter is checked
        /// and uploaded again.
        /// </summary>
        private void EndAttachmentsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on a new worker with the current token, so several quick edits can queue
            // overlapping rechecks, each appended to TasksList.
            TasksList.Add(Task.Run(() => {
                RemoveUnsentJob();
                State = JobState.AwaitingMaskCheck;
                // The page count is refreshed before the mask check, so envelope choices and
                // page-dependent mask rules see the letter with its new attachments.
                GetPageCount();
                CheckFileCheckMask();
            }, CancelTokenSrc.Token));
        }

        #endregion

        #region PropertyChanged Notifications

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A PropertyChangedEventArgs with a null name tells WPF bindings that every property may
        /// have changed. Derived properties such as SimpleStatus, AvailableEnvelopes and the
        /// messages refresh without being named.
        /// </summary>
        public void NotifySubscribers()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        #endregion

        #region PublicProperties

        /// <summary>
        /// 0 means no server job exists. ALVAVEXUpload sets it from the server reply, and
        /// RemoveUnsentJob clears it again.
        /// </summary>
        public ulong ID { get; private set; }
        public bool DeleteAfterUsage { get; private set; }
        /// <summary>
        /// Temp copy of the exact uploaded bytes, written by PrepareBackup and moved into place by
        /// DoBackup. It stays null when backup was off at upload time.
        /// </summary>
        public string BackupPath { get; private set; }
        public string InternalPath { get; private set; }
        /// <summary>
        /// Path stays the same through conversion and relocation. Each of those steps stores the
        /// old path in Source before InternalPath is replaced, so Equals and GetHashCode keep
        /// matching for the job's lifetime.
        /// </summary>
        public string Path
        {
            get
            {
                if (SourceDefined)
                    return Source;

                return InternalPath;
            }
        }

        /// <summary>
        /// True when the caller passed a source, or once CheckPDFA or CheckAddresses moved the
        /// original path into Source.
        /// </summary>
        public bool SourceDefined
        {
            get { return Source != null; }
        }

        /// <summary>
        /// Text comes from the description EnumUtils gives for the current State.
        /// </summary>
        public String ErrorMessage
        {
            get
            {
                return EnumUtils.GetEnumDescription(State);
            }
        }

        public String WarningMessage
        {
            get
            {
                return EnumUtils.GetEnumDescription(AddressStatus);
            }
        }

        /// <summary>
        /// True while the placeholder from the field initializer, which has no Source, is still in
        /// place.
        /// </summary>
        public bool ThumbnailNotReady
        {
            get
            {
                return (Thumbnail == null || Thumbnail.Source == null);
            }
        }

        /// <summary>
        /// Created once in the constructor. It opens InternalPath, not Path.
        /// </summary>
        public ICommand ViewDocumentCommand { get; }

        /// <summary>
        /// Precedence runs from error to information. Any of the five failure states yields Error
        /// whatever the address status. Otherwise an invalid address of any kind gives Warning, and
        /// a relocated one gives Information. For example, CheckMaskSink with a Relocated address
        /// gives Error; AwaitingUpload with InvalidSender gives Warning.
        /// </summary>
        public SimpleStatus SimpleStatus
        {
            get
            {
                if ( State == JobState.CannotSendSettings ||
                     State == JobState.CannotUpload ||
                     State == JobState.CheckMaskSink ||
                     State == JobState.EnvelopeSink ||
                     State == JobState.MaxSizeSink
                   )
                    return SimpleStatus.Error;

                if (AddressStatus == AddressStatus.Invalid ||
                    AddressStatus == AddressStatus.InvalidRecipient ||
                    AddressStatus == AddressStatus.InvalidSender)
                    return SimpleStatus.Warning;

                if (AddressStatus == AddressStatus.Relocated)
                    return SimpleStatus.Information;

                return SimpleStatus.OK;
            }
        }

        /// <summary>
        /// Mirrors SimpleStatus, so it turns true for exactly the five failure states listed there.
        /// </summary>
        public bool Error
        {
            get { return SimpleStatus == SimpleStatus.Error; }
        }

        /// <summary>
        /// One image per SimpleStatus member, named after it, for example Resources/warning.png.
        /// </summary>
        public Uri StateImage
        {
            get { return new Uri($"Resources/{SimpleStatus.ToString().ToLower()}.png", UriKind.Relative); }
        }

        /// <summary>
        /// The State description wins. The AddressStatus description is used only when that is
        /// blank, and null is returned when both are blank.
        /// </summary>
        public String SimpleStatusMessage
        {
            get
            {
                String StateMessage = EnumUtils.GetEnumDescription(State);
                if (String.IsNullOrWhiteSpace(StateMessage))
                {
                    StateMessage = EnumUtils.GetEnumDescription(AddressStatus);
                    if (String.IsNullOrWhiteSpace(StateMessage))
                        return null;
                }
                return StateMessage;
            }
        }

        /// <summary>
        /// The value can only be chosen when Certified is STANDARD. There it is clamped to 0 to
        /// MaxAttempts - 1: setting 5 stores 2, and setting -1 stores 0. Any other certified mode
        /// forces 0, whatever value is assigned.
        /// </summary>
        public int DeliveryAttempts
        {
            get
            {
                return InternalDeliveryAttempts;
            }
            set
            {
                if (Certified == FairbrieftPrinterSettings.Certified.STANDARD)
                {
                    if (InternalDeliveryAttempts != value)
                    {
                        if (value > MaxAttempts - 1)
                            InternalDeliveryAttempts = MaxAttempts - 1;
                        else if (value < 0)
                            InternalDeliveryAttempts = 0;
                        else
                            InternalDeliveryAttempts = value;

                        NotifySubscribers();
                    }
                }
                else
                {
                    if (InternalDeliveryAttempts != 0)
                    {
                        InternalDeliveryAttempts = 0;
                        NotifySubscribers();
                    }
                }
            }
        }

        /// <summary>
        /// Each real change is logged together with the job's Path.
        /// </summary>
        public String Description
        {
            get
            {
                return InternalDescription;
            }
            set
            {
                if (InternalDescription != value)
                {
                    InternalDescription = value;
                    QuickLogger.LogInfo("Description for '" + Path + "' changed: " + Description);
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// Grammage feeds AvailableEnvelopes, so a change can alter the envelopes the Envelope
        /// getter accepts the next time it is read.
        /// </summary>
        public FairbrieftPrinterSettings.Grammage Grammage
        {
            get
            {
                return InternalGrammage;
            }
            set
            {
                if (InternalGrammage != value)
                {
                    InternalGrammage = value;
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// Priority is free only when Certified is not STANDARD. Under STANDARD, any assignment
        /// stores Priority.STANDARD instead of the given value.
        /// </summary>
        public FairbrieftPrinterSettings.Priority Priority
        {
            get
            {
                return InternalPriority;
            }
            set
            {
                if (Certified != FairbrieftPrinterSettings.Certified.STANDARD)
                {
                    if (InternalPriority != value)
                    {
                        InternalPriority = value;
                        NotifySubscribers();
                    }
                }
                else
                {
                    if (InternalPriority != FairbrieftPrinterSettings.Priority.STANDARD)
                    {
                        InternalPriority = FairbrieftPrinterSettings.Priority.STANDARD;
                        NotifySubscribers();
                    }
                }
            }
        }

        public FairbrieftPrinterSettings.ReceiptNotification ReceiptNotification
        {
            get
            {
                return InternalReceiptNotification;
            }
            set
            {
                if (InternalReceiptNotification != value)
                {
                    InternalReceiptNotification = value;
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// Side effects are written after the new value is stored, so dependent setters see it.
        /// NONE clears the receipt notification and zeroes attempts through the DeliveryAttempts
        /// setter, which forces 0 because Certified is no longer STANDARD. THROW_IN zeroes attempts
        /// directly. STANDARD resets priority. One NotifySubscribers covers all of these.
        /// </summary>
        public FairbrieftPrinterSettings.Certified Certified
        {
            get
            {
                return InternalCertified;
            }
            set
            {
                if (InternalCertified != value)
                {
                    InternalCertified = value;
                    switch (value)
                    {
                        case FairbrieftPrinterSettings.Certified.NONE:
                            InternalReceiptNotification = FairbrieftPrinterSettings.ReceiptNotification.NONE;
                            DeliveryAttempts = 0;
                            break;
                        case FairbrieftPrinterSettings.Certified.THROW_IN:
                            InternalDeliveryAttempts = 0;
                            break;
                        case FairbrieftPrinterSettings.Certified.STANDARD:
                            InternalPriority = FairbrieftPrinterSettings.Priority.STANDARD;
                            break;
                    }

                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// The getter repairs the field silently. If the stored envelope is not suitable for the
        /// current grammage, page count and duplex, it falls back to Automatic when that is
        /// offered, else to None, with no notification. Each read builds AvailableEnvelopes anew,
        /// up to twice.
        /// </summary>
        public FairbrieftPrinterSettings.Envelope Envelope
        {
            get
            {
                if (!AvailableEnvelopes.Contains(InternalEnvelope))
                    InternalEnvelope = AvailableEnvelopes.Contains(FairbrieftPrinterSettings.Envelope.Automatic) ? FairbrieftPrinterSettings.Envelope.Automatic : FairbrieftPrinterSettings.Envelope.None;

                return InternalEnvelope;
            }
            // An unsuitable value becomes None rather than being rejected. Choosing SEALED sets
            // the duplex field directly, so no page recount task starts and CheckEnvelopeValidity
            // is not called.
            set
            {
                if (InternalEnvelope != value)
                {
                    if (AvailableEnvelopes.Contains(value))
                    {
                        InternalEnvelope = value;
                        if (value == FairbrieftPrinterSettings.Envelope.SEALED)
                        {
                            InternalDuplex = true;
                        }
                    }
                    else
                    {
                        InternalEnvelope = FairbrieftPrinterSettings.Envelope.None;
                    }
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// Set only after a successful settings send, to the fixed value assigned in
        /// ALVAVEXSendSettings.
        /// </summary>
        public double Price { get; private set; }

        public DateTime PrintDate
        {
            get
            {
                return InternalPrintDate;
            }
            set
            {
                if (InternalPrintDate != value)
                {
                    InternalPrintDate = value;
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// A new collection is built on every read from the feature set for the current grammage,
        /// page count and duplex, so callers see changes at once. ReloadAvailableEnvelopes is what
        /// makes bindings read it again.
        /// </summary>
        public ObservableCollection<FairbrieftPrinterSettings.Envelope> AvailableEnvelopes
        {
            get
            {
                return new ObservableCollection<FairbrieftPrinterSettings.Envelope>(Manager.Settings.Features.GetSuitableEnvelopes(Grammage, PageCount, Duplex));
            }
        }

        /// <summary>
        /// Holds the display form produced by CheckMaskViolationToShapes. CheckFileCheckMask
        /// empties it when the mask passes.
        /// </summary>
        public String CheckMaskViolation
        {
            get
            {
                return InternalCheckMaskViolation;
            }
            set
            {
                if (InternalCheckMaskViolation != value)
                {
                    InternalCheckMaskViolation = value;
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// Rule names from the last failed mask check. Both are null after a pass or before any
        /// check. CheckAddresses reads them to decide which address block failed.
        /// </summary>
        public HashSet<string> CheckMaskFailureMandatoryRules { get; private set; }
        public HashSet<string> CheckMaskFailureForbiddenRules { get; private set; }


        public AddressStatus AddressStatus
        {
            get
            {
                return InternalAddressStatus;
            }
            set
            {
                if (InternalAddressStatus != value)
                {
                    InternalAddressStatus = value;
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// Counts the whole letter as GetPageCount assembles it: the main file, existing
        /// attachments and any blank pages inserted for duplex alignment.
        /// </summary>
        public long PageCount
        {
            get
            {
                return InternalPageCount;
            }
            set
            {
                if (InternalPageCount != value)
                {
                    InternalPageCount = value;
                    NotifySubscribers();
                }
            }
        }

        public bool Color
        {
            get
            {
                return InternalColor;
            }
            set
            {
                if (InternalColor != value)
                {
                    InternalColor = value;
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// The recount runs on a worker. NotifySubscribers and CheckEnvelopeValidity below run at
        /// once with the old page count, and the worker triggers a new mask check only if the count
        /// actually changed.
        /// </summary>
        public bool Duplex
        {
            get
            {
                return InternalDuplex;
            }
            set
            {
                if (InternalDuplex != value)
                {
                    InternalDuplex = value;
                    // Uses the current token, so this recheck is skipped if StopProcessing already
                    // cancelled it.
                    TasksList.Add(Task.Run(() => {
                        Int64 OldPageCount = PageCount;
                        GetPageCount();
                        if (OldPageCount != PageCount)
                        {
                            // Trigger mask checkup again because page count differs, so adjust-to-page rules
                            // will evaluate differently as well (e.g. "External has no even/uneven pages").
                            // The letter is uploaded again, so an uploaded but unsent job is removed first.
                            RemoveUnsentJob();
                            State = JobState.AwaitingMaskCheck;
                            CheckFileCheckMask();
                        }
                    }, CancelTokenSrc.Token));
                    NotifySubscribers();
                    // Lets a job parked in EnvelopeSink return to AwaitingSettingsSend when the
                    // new duplex value offers more than one envelope, and the reverse.
                    CheckEnvelopeValidity();
                }
            }
        }

        /// <summary>
        /// The setter is public, so outside code can move the job between states. Only the two
        /// listed failure states are logged here; the other states are logged by the steps that set
        /// them.
        /// </summary>
        public JobState State
        {
            get
            {
                return InternalState;
            }
            set
            {
                if (InternalState != value)
                {
                    InternalState = value;
                    switch (InternalState)
                    {
                        case JobState.CannotUpload:
                            QuickLogger.LogError($"Cannot upload file: {Path}");
                            break;
                        case JobState.CannotSendSettings:
                            QuickLogger.LogError($"Cannot set settings for file: {Path} with JobID: {ID}");
                            break;
                    }
                    NotifySubscribers();
                }
            }
        }

        /// <summary>
        /// Taken from Path, so it keeps the original name. CheckPDFA uses it as the output name in
        /// the temp folder, and the converted copy keeps the same file name.
        /// </summary>
        public String FileName
        {
            get
            {
                return System.IO.Path.GetFileName(Path);
            }
        }

        public String FileNameNoExt
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(Path);
            }
        }

        /// <summary>
        /// A flag with change notification. Nothing in this class reads it.
        /// </summary>
        public bool ProcessingAttachment
        {
            get
            {
                return InternalProcessingAttachment;
            }
            set
            {
                if (InternalProcessingAttachment != value)
                {
                    InternalProcessingAttachment = value;
                    NotifySubscribers();
                }
            }
        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Both names are raised so that the envelope list is rebuilt and the Envelope getter
        /// applies its fallback against the new list.
        /// </summary>
        public void ReloadAvailableEnvelopes()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableEnvelopes)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Envelope)));
        }

        /// <summary>
        /// Runs only as the first step after Start. If the file's reported version needs
        /// conversion, a PDF/A copy is written to the temp folder under the original file name and
        /// becomes InternalPath. It then advances to AwaitingMaskCheck and continues the chain on
        /// the same thread.
        /// </summary>
        private void CheckPDFA()
        {
            if (State != JobState.AwaitingPDFACheck)
            {
                QuickLogger.LogError($"Wrong call to CheckPDFA for job: {this}");
                return;
            }

            string EscapedInputPath = PdfModule.EscapeInputFilename(InternalPath);
            string Version = PdfModule.GetVersionInfo(EscapedInputPath, SettingsManager.LicenseCompany, SettingsManager.LicenseKey);
            QuickLogger.LogInfo($"PDF version of {Path}: {Version}");
            if (PdfModule.RequiresPDFA(Version))
            {
                QuickLogger.LogInfo($"Conversion required for file '{Path}'");
                string OutputDir = FileUtils.GetFairbrieftTempFolder();
                PdfModule.ProcessNonPDFAFile(EscapedInputPath, SettingsManager.LicenseCompany, SettingsManager.LicenseKey, OutputDir, FileName);
                // On the first conversion the original path becomes Source, which keeps Path
                // unchanged. When Source already exists, the current InternalPath is a copy and is
                // deleted before being replaced.
                if (Source == null)
                    Source = InternalPath;
                else
                    File.Delete(InternalPath);

                InternalPath = System.IO.Path.Combine(OutputDir, FileName);
            }
            State = JobState.AwaitingMaskCheck;
            CheckFileCheckMask();
        }

        /// <summary>
        /// Runs only when AutoPositionAddresses is on and both address rules exist in the mask
        /// rules. First it may read and test the text in the mask's sender and recipient regions.
        /// Then, if other rules failed or the address status is not Valid, it locates the addresses
        /// from OCR, blanks them and redraws them inside the mask regions on page 1.
        /// </summary>
        private void CheckAddresses()
        {
            if (!Manager.Settings.AutoPositionAddresses)
                return;

            CheckMaskRule SenderCheckMaskRule = Manager.Settings.CheckMaskRules.Get("Ruecklaufadresse", "Sender");
            CheckMaskRule RecipientCheckMaskRule = Manager.Settings.CheckMaskRules.Get("Adressfeld", "Recipient");

            if (SenderCheckMaskRule == null || RecipientCheckMaskRule == null)
                return;

            bool OnlySenderWrong = false;
            bool OnlyRecipientWrong = false;
            bool OtherFailures = false;

            // Each flag is set when either the German or the English rule name for that block is
            // among the failures. More than two mandatory failures, or any forbidden failure,
            // means something other than the two address blocks failed.
            if (CheckMaskFailureMandatoryRules != null)
            {
                OnlySenderWrong = CheckMaskFailureMandatoryRules.Contains("Ruecklaufadresse") || CheckMaskFailureMandatoryRules.Contains("Sender");
                OnlyRecipientWrong = CheckMaskFailureMandatoryRules.Contains("Adressfeld") || CheckMaskFailureMandatoryRules.Contains("Recipient");
                OtherFailures |= CheckMaskFailureMandatoryRules.Count > 2;
            }

            if (CheckMaskFailureForbiddenRules != null)
            {
                OtherFailures |= CheckMaskFailureForbiddenRules.Count > 0;
            }

            // The region text test runs only when neither address rule failed. The rectangles come
            // from GetRect in millimetres, with 5 as its second argument, both on page 1.
            if (!OnlySenderWrong && !OnlyRecipientWrong)
            {
                System.Drawing.Rectangle SenderRect = SenderCheckMaskRule.GetRect(CheckMaskRuleDistanceUnit.Millimeters, 5);
                JSONObject SenderRegionJSON = new JSONObject();
                SenderRegionJSON.Add("ID", "Sender");
                SenderRegionJSON.Add("X", SenderRect.X);
                SenderRegionJSON.Add("Y", SenderRect.Y);
                SenderRegionJSON.Add("Width", SenderRect.Width);
                SenderRegionJSON.Add("Height", SenderRect.Height);
                SenderRegionJSON.Add("PageSelection", "1");
                SenderRegionJSON.Add("Unit", "mm");

                System.Drawing.Rectangle RecipientRect = RecipientCheckMaskRule.GetRect(CheckMaskRuleDistanceUnit.Millimeters, 5);
                JSONObject RecipientRegionJSON = new JSONObject();
                RecipientRegionJSON.Add("ID", "Recipient");
                RecipientRegionJSON.Add("X", RecipientRect.X);
                RecipientRegionJSON.Add("Y", RecipientRect.Y);
                RecipientRegionJSON.Add("Width", RecipientRect.Width);
                RecipientRegionJSON.Add("Height", RecipientRect.Height);
                RecipientRegionJSON.Add("PageSelection", "1");
                RecipientRegionJSON.Add("Unit", "mm");

                JSONArray RegionConfiguration = new JSONArray();
                RegionConfiguration.Add(SenderRegionJSON);
                RegionConfiguration.Add(RecipientRegionJSON);

                string RegionOutput = PdfModule.GetJSON(InternalPath, RegionConfiguration.ToString(), SettingsManager.LicenseCompany, SettingsManager.LicenseKey);
                JSONNode RegionNode = JSONNode.Parse(RegionOutput);
                // Continues only if the reply is an array whose first entry has a Regions array of
                // exactly two objects. Any other shape is logged and leaves AddressStatus as it
                // was.
                if (RegionNode.IsArray && RegionNode.AsArray.Count > 0 && RegionNode.AsArray[0].IsObject &&
                    RegionNode.AsArray[0].AsObject["Regions"] != null && RegionNode.AsArray[0].AsObject["Regions"].IsArray &&
                    RegionNode.AsArray[0].AsObject["Regions"].AsArray.Count == 2 &&
                    RegionNode.AsArray[0].AsObject["Regions"].AsArray[0].IsObject && RegionNode.AsArray[0].AsObject["Regions"].AsArray[1].IsObject)
                {
                    string SenderText, RecipientText;
                    JSONObject FirstRegion = RegionNode.AsArray[0].AsObject["Regions"].AsArray[0].AsObject;
                    JSONObject SecondRegion = RegionNode.AsArray[0].AsObject["Regions"].AsArray[1].AsObject;

                    // The two regions may come back in either order, so the ID of the first
                    // decides which text is the sender's.
                    if (FirstRegion["ID"].Value == "Sender")
                    {
                        SenderText = FirstRegion["Text"];
                        RecipientText = SecondRegion["Text"];
                    }
                    else
                    {
                        SenderText = SecondRegion["Text"];
                        RecipientText = FirstRegion["Text"];
                    }

                    // TestSenderRecipient's pair is mapped by AddressStatusFromTuple. An exception
                    // here is logged and leaves the previous status.
                    try
                    {
                        AddressStatus = AddressStatusFromTuple(FairbrieftClient.TextToolbox.Library.TextToolboxUtils.TestSenderRecipient(SenderText, RecipientText));
                        QuickLogger.LogInfo($"Job address status: {AddressStatus}");
                    }
                    catch (Exception e)
                    {
                        QuickLogger.LogWarning($"CheckAddress: cannot get text from region -> {e}");
                    }
                }
                else
                {
                    QuickLogger.LogWarning("CheckAddress: cannot get text from region.");
                }
            }

            // Relocation is attempted whenever another rule failed or the status is anything but
            // Valid. That includes the cases where the region test above was skipped.
            if (OtherFailures || AddressStatus != AddressStatus.Valid)
            {
                // hOCR is requested for page 1 only, so relocation considers only the first page.
                string HOCRData = PdfModule.GetHOCR(InternalPath, "1", SettingsManager.LicenseCompany, SettingsManager.LicenseKey);
                using (var Job = new TextToolboxJob())
                {
                    byte[] HOCRBytes = Encoding.UTF8.GetBytes(HOCRData);
                    unsafe
                    {
                        fixed (byte* p = HOCRBytes)
                        {
                            // The hOCR bytes are handed over as a pointer and length inside the
                            // input name. The pointer is valid only while fixed pins the array, so
                            // ExecuteNoThrow and the reads that follow must stay inside this
                            // block.
                            Job.SetProperty(TextToolboxProperty.InputFilename, $"#;{(IntPtr)p}#{HOCRBytes.Count()}");
                            Job.SetProperty(TextToolboxProperty.AddressRecognition, "1");
                            if (Job.ExecuteNoThrow() == 0)
                            {
                                string Output = Job.GetProperty(TextToolboxProperty.AddressRecognition, TextToolboxProperty.Output);
                                if (!string.IsNullOrWhiteSpace(Output))
                                {
                                    QuickLogger.LogInfo($"TextToolbox AddressRecognition.Output: '{Output}'");
                                    JSONNode RootNode = JSONNode.Parse(Output);
                                    // Needs a non-empty object whose first member has a numeric
                                    // SuggestedLeftMargin and Sender and Recipient objects.
                                    // Otherwise nothing changes and no log is written.
                                    if (RootNode.IsObject && RootNode.AsObject.Count > 0 &&
                                        RootNode.AsObject[0]["SuggestedLeftMargin"] != null && RootNode.AsObject[0]["SuggestedLeftMargin"].IsNumber &&
                                        RootNode.AsObject[0]["Sender"] != null && RootNode.AsObject[0]["Sender"].IsObject &&
                                        RootNode.AsObject[0]["Recipient"] != null && RootNode.AsObject[0]["Recipient"].IsObject)
                                    {
                                        JSONObject senderNode = RootNode.AsObject[0]["Sender"].AsObject;
                                        JSONObject recipientNode = RootNode.AsObject[0]["Recipient"].AsObject;

                                        // Missing text or coordinates mark both addresses Invalid
                                        // and end without relocating.
                                        if (senderNode["Text"] == null || senderNode["LTRB"] == null ||
                                            recipientNode["Text"] == null || recipientNode["LTRB"] == null)
                                        {
                                            QuickLogger.LogInfo("AddressRecognition yielded missing info");
                                            AddressStatus = AddressStatus.Invalid;
                                            return;
                                        }


                                        // +------------+
                                        // | SENDER     |
                                        // |            |
                                        // | RECIEVER   |
                                        // +------------+

                                        string SenderRecognition = senderNode["Text"].Value;
                                        JSONArray SenderLTRB = senderNode["LTRB"].AsArray;
                                        string RecipientRecognition = recipientNode["Text"].Value;
                                        JSONArray RecipientLTRB = recipientNode["LTRB"].AsArray;

                                        // Rectangle.FromLTRB derives width and height from the
                                        // edges: LTRB 20, 40, 100, 70 gives X 20, Y 40, width 80,
                                        // height 30.
                                        System.Drawing.Rectangle SenderRect = System.Drawing.Rectangle.FromLTRB(SenderLTRB[0], SenderLTRB[1], SenderLTRB[2], SenderLTRB[3]);
                                        System.Drawing.Rectangle RecipientRect = System.Drawing.Rectangle.FromLTRB(RecipientLTRB[0], RecipientLTRB[1], RecipientLTRB[2], RecipientLTRB[3]);
                                        bool RecognizedRecipientIsEmpty = string.IsNullOrEmpty(RecipientRecognition);
                                        bool RecognizedSenderIsEmpty = string.IsNullOrEmpty(SenderRecognition);

                                        // An empty recognized text yields the matching invalid
                                        // status and stops before any redaction.
                                        if (RecognizedRecipientIsEmpty && RecognizedSenderIsEmpty)
                                        {
                                            AddressStatus = AddressStatus.Invalid;
                                            return;
                                        }
                                        else if (RecognizedRecipientIsEmpty)
                                        {
                                            AddressStatus = AddressStatus.InvalidRecipient;
                                            return;
                                        }
                                        else if (RecognizedSenderIsEmpty)
                                        {
                                            AddressStatus = AddressStatus.InvalidSender;
                                            return;
                                        }

                                        int SuggestedLeftMargin = RootNode.AsObject[0]["SuggestedLeftMargin"].AsInt;

                                        // The redaction box grows only up and to the left. With X
                                        // 20, Y 40, W 80, H 30, the box becomes X 15, Y 35, W 85,
                                        // H 35, so the right edge stays at 100 and the bottom edge
                                        // at 70.
                                        int Sensitivity = 5;
                                        JSONObject _SenderRect = new JSONObject();
                                        _SenderRect["X"] = SenderRect.X - Sensitivity;
                                        _SenderRect["Y"] = SenderRect.Y - Sensitivity;
                                        _SenderRect["Width"] = SenderRect.Width + Sensitivity;
                                        _SenderRect["Height"] = SenderRect.Height + Sensitivity;

                                        JSONObject _RecipientRect = new JSONObject();
                                        _RecipientRect["X"] = RecipientRect.X - Sensitivity;
                                        _RecipientRect["Y"] = RecipientRect.Y - Sensitivity;
                                        _RecipientRect["Width"] = RecipientRect.Width + Sensitivity;
                                        _RecipientRect["Height"] = RecipientRect.Height + Sensitivity;

                                        // One redaction entry for page 1 covering both expanded
                                        // rectangles.
                                        JSONArray _RedactConf = new JSONArray();
                                        _RedactConf.Add(_SenderRect);
                                        _RedactConf.Add(_RecipientRect);

                                        JSONObject _RedactJson = new JSONObject();
                                        _RedactJson.Add("PageSelection", "1");
                                        _RedactJson.Add("Redact", _RedactConf);

                                        JSONArray _ConfArr = new JSONArray();
                                        _ConfArr.Add(_RedactJson);

                                        JSONArray TextFlags = new JSONArray();
                                        TextFlags.Add("Multiline");

                                        // The new fields take the mask rule rectangles in points,
                                        // with their X possibly moved by FixLeftMargin, anchored
                                        // top left on page 1. The sender text is 8 point and the
                                        // recipient 10 point Arial, both multiline.
                                        JSONObject SenderPlacement = new JSONObject();
                                        SenderPlacement.Add("Rect", FixLeftMargin(SuggestedLeftMargin, SenderCheckMaskRule.GetRectJSONArray(CheckMaskRuleDistanceUnit.Points)));
                                        SenderPlacement.Add("Page", 1);
                                        SenderPlacement.Add("Anchor", "TopLeft");
                                        JSONArray SenderPlacementArray = new JSONArray();
                                        SenderPlacementArray.Add(SenderPlacement);

                                        JSONObject SenderFO = new JSONObject();
                                        SenderFO.Add("Type", "Text");
                                        SenderFO.Add("FontSize", 8);
                                        SenderFO.Add("FontName", "Arial");
                                        SenderFO.Add("FontStyle", "Normal");
                                        SenderFO.Add("Name", "Sender");
                                        SenderFO.Add("Value", SenderRecognition);
                                        SenderFO.Add("Flags", TextFlags);
                                        SenderFO.Add("Annotation", SenderPlacementArray);

                                        JSONObject RecipientPlacement = new JSONObject();
                                        RecipientPlacement.Add("Rect", FixLeftMargin(SuggestedLeftMargin, RecipientCheckMaskRule.GetRectJSONArray(CheckMaskRuleDistanceUnit.Points)));
                                        RecipientPlacement.Add("Page", 1);
                                        RecipientPlacement.Add("Anchor", "TopLeft");
                                        JSONArray RecipientPlacementArray = new JSONArray();
                                        RecipientPlacementArray.Add(RecipientPlacement);

                                        JSONObject RecipientFO = new JSONObject();
                                        RecipientFO.Add("Type", "Text");
                                        RecipientFO.Add("FontSize", 10);
                                        RecipientFO.Add("FontName", "Arial");
                                        RecipientFO.Add("FontStyle", "Normal");
                                        RecipientFO.Add("Name", "Recipient");
                                        // Literal backslash-n sequences in the recognized
                                        // recipient become real line breaks. The sender text is
                                        // used unchanged.
                                        RecipientFO.Add("Value", RecipientRecognition.Replace("\\n", "\n"));
                                        RecipientFO.Add("Flags", TextFlags);
                                        RecipientFO.Add("Annotation", RecipientPlacementArray);

                                        JSONArray _FOArr = new JSONArray();
                                        _FOArr.Add(SenderFO);
                                        _FOArr.Add(RecipientFO);

                                        JSONObject _FODesc = new JSONObject();
                                        _FODesc.Add("Create", _FOArr);



                                        // Both intermediate files use fixed names inside the
                                        // folder GetFairbrieftTempFolder returns.
                                        string OutputDir = FileUtils.GetFairbrieftTempFolder();
                                        string scrubOutput = $"{OutputDir}\\output1.pdf";
                                        string reloOutput = $"{OutputDir}\\output2.pdf";

                                        // The first Execute blanks the recognized address areas
                                        // and creates text fields at the mask positions, writing
                                        // output1. The second reuses the same job with its earlier
                                        // properties still set, reads output1 and swaps the output
                                        // file and the form editor step to flattening filled
                                        // fields, writing output2.
                                        using (var AutoPosJob = new PdfModuleJob())
                                        {
                                            AutoPosJob.SetProperty(AlvavexProperty.LicenseCompany, SettingsManager.LicenseCompany);
                                            AutoPosJob.SetProperty(AlvavexProperty.LicenseKey, SettingsManager.LicenseKey);
                                            AutoPosJob.SetProperty(AlvavexProperty.InputFilename, InternalPath);
                                            AutoPosJob.SetProperty(AlvavexProperty.OutputFilename, scrubOutput);
                                            AutoPosJob.SetProperty(AlvavexProperty.Redact, "1");
                                            AutoPosJob.SetSubProperty(AlvavexProperty.Redact, AlvavexProperty.Configuration, _ConfArr.ToString());
                                            AutoPosJob.SetProperty(AlvavexProperty.FormEditor, _FODesc.ToString());
                                            AutoPosJob.Execute();

                                            AutoPosJob.SetProperty(AlvavexProperty.InputFilename, scrubOutput);
                                            AutoPosJob.SetProperty(AlvavexProperty.OutputFilename, reloOutput);
                                            AutoPosJob.SetProperty(AlvavexProperty.FormEditor, $"{{\"Flatten\":{{\"OnlyFilled\":true}}}}");
                                            AutoPosJob.Execute();
                                        }

                                        // Path returns Source when one exists, so this keeps the
                                        // original path as Source and Path stays unchanged.
                                        // InternalPath moves to the flattened second output.
                                        Source = Path;
                                        InternalPath = reloOutput;
                                        // Relocated is what CheckFileCheckMask looks for to run
                                        // one more mask check on the new file.
                                        AddressStatus = AddressStatus.Relocated;

                                        // Updating cached thumbnail
                                        CacheThumbnail(true);
                                    }
                                }
                                else
                                {
                                    QuickLogger.LogError("Cannot retrieve AddressRecognition output");
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Does nothing unless AutoDetectLeftMargin is on. It moves X right to the suggested margin
        /// only when the margin lies right of X by less than a third of the width. With X 50 and W
        /// 300: margin 120 (70 &lt; 99) sets X to 120; margin 160 (110 ≥ 99) or 40 (not greater)
        /// leaves X alone. The width is kept, so the right edge moves too. The array is changed in
        /// place and returned.
        /// </summary>
        private JSONArray FixLeftMargin(int OriginalLeft, JSONArray CurrentXYWH)
        {
            if (!Manager.Settings.AutoDetectLeftMargin)
                return CurrentXYWH;

            int X = CurrentXYWH[0];
            if (OriginalLeft > X)
            {
                int W = CurrentXYWH[2];
                if (OriginalLeft - X < 0.33 * W)
                {
                    CurrentXYWH[0] = OriginalLeft;
                }
            }
            return CurrentXYWH;
        }

        /// <summary>
        /// Item1 is read as the sender's result and Item2 as the recipient's. True and false gives
        /// InvalidRecipient, false and true gives InvalidSender, both true gives Valid, and both
        /// false gives Invalid.
        /// </summary>
        private AddressStatus AddressStatusFromTuple(Tuple<bool, bool> Tuple)
        {
            if (Tuple.Item1 && Tuple.Item2)
                return AddressStatus.Valid;

            if (Tuple.Item1 && !Tuple.Item2)
                return AddressStatus.InvalidRecipient;

            if (!Tuple.Item1 && Tuple.Item2)
                return AddressStatus.InvalidSender;

            return AddressStatus.Invalid;
        }

        /// <summary>
        /// Runs only in AwaitingMaskCheck. With no mask configured it goes straight to upload.
        /// Otherwise it tests the letter, including attachments. On a pass it runs the address
        /// check and uploads. On a failure it records the violations and tries relocation. A
        /// relocation leads to exactly one more pass with IsLastAttempt set, which skips
        /// CheckAddresses, so there are at most two checks.
        /// </summary>
        private void CheckFileCheckMask(bool IsLastAttempt = false)
        {
            if (State != JobState.AwaitingMaskCheck)
            {
                QuickLogger.LogError($"Wrong call to CheckFileCheckMask for job: {this}");
                return;
            }

            if (string.IsNullOrWhiteSpace(Manager.Settings.CheckMask))
            {
                State = JobState.AwaitingUpload;
                Upload();
                return;
            }

            bool Valid = false;
            string ViolationString = "";

            // With attachments, the letter is merged into output.pdf in the temp folder, checked
            // and deleted. Without attachments, the file itself is checked.
            if (EndAttachments.Count > 0)
            {
                string OutputDir = FileUtils.GetFairbrieftTempFolder();
                string OutputPath = $"{OutputDir}\\output.pdf";
                using (var Job = new PdfModuleJob())
                {
                    // Build letter
                    List<string> Attachments = new List<string>();
                    Attachments.Add(InternalPath);
                    foreach (AttachmentDocument attachment in EndAttachments)
                    {
                        // Attachments whose file no longer exists are left out without a log
                        // entry, here and in the other builders.
                        if (File.Exists(attachment.Document))
                            Attachments.Add(attachment.Document);
                    }
                    string PdfModuleInput = "";
                    // Each escaped name is followed by a semicolon, so two files give a list of
                    // the form first;second; with a trailing separator.
                    foreach (String file in Attachments)
                        PdfModuleInput += $"{PdfModule.EscapeInputFilename(file)};";
                    // The same Duplex and PartialDocumentAlignment condition is used in
                    // GetPageCount and in the upload path. That keeps the checked, counted and
                    // uploaded letters assembled alike.
                    if (Duplex && Manager.Settings.PartialDocumentAlignment)
                    {
                        Job.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                        Job.SetProperty(AlvavexProperty.InsertEmptyPageOmitLast, "1");
                        Job.SetProperty(AlvavexProperty.JoinHistory, "1");
                    }
                    Job.SetProperty(AlvavexProperty.LicenseCompany, SettingsManager.LicenseCompany);
                    Job.SetProperty(AlvavexProperty.LicenseKey, SettingsManager.LicenseKey);
                    Job.SetProperty(AlvavexProperty.InputFilename, PdfModuleInput);
                    Job.SetProperty(AlvavexProperty.OutputFilename, OutputPath);
                    Job.Execute();
                }

                Valid = PdfToolboxUtils.IsCheckMaskValid(SettingsManager.LicenseCompany, SettingsManager.LicenseKey, OutputPath, Manager.Settings.CheckMask, null, out ViolationString);
                File.Delete(OutputPath);
            }
            else
            {
                Valid = PdfToolboxUtils.IsCheckMaskValid(SettingsManager.LicenseCompany, SettingsManager.LicenseKey, InternalPath, Manager.Settings.CheckMask, null, out ViolationString);
            }

            // On a pass, any relocation done by CheckAddresses below is uploaded without a further
            // check, since the upload reads whatever InternalPath then points to.
            if (Valid)
            {
                QuickLogger.LogInfo($"(Local) CheckMask is valid for file \"{Path}\"");
                CheckMaskViolation = "";
                CheckMaskFailureMandatoryRules = null;
                CheckMaskFailureForbiddenRules = null;
                if (!IsLastAttempt)
                {
                    // Check address placement
                    CheckAddresses();
                }

                State = JobState.AwaitingUpload;
                Upload();
            }
            else
            {
                QuickLogger.LogWarning($"Invalid CheckMask for file \"{Path}\": {ViolationString}");
                {
                    // Violation text is converted for display, and the failed rule names are kept
                    // for CheckAddresses to read.
                    CheckMaskViolation = PdfToolboxUtils.CheckMaskViolationToShapes(ViolationString, out HashSet<String> FailureMandatoryRules, out HashSet<String> FailureForbiddenRules);
                    CheckMaskFailureMandatoryRules = FailureMandatoryRules;
                    CheckMaskFailureForbiddenRules = FailureForbiddenRules;

                    // Check address placement first before sinking into CheckMask fail state
                    if (!IsLastAttempt)
                    {
                        CheckAddresses();
                        if (AddressStatus == AddressStatus.Relocated)
                        {
                            QuickLogger.LogInfo("Addresses were relocated to their correct position, retest checkmask");
                            CheckFileCheckMask(IsLastAttempt: true);
                            return;
                        }
                    }

                    // Reached when relocation was not possible or this was already the retry. The
                    // chain stops here and nothing is uploaded.
                    State = JobState.CheckMaskSink;
                }
            }
        }

        /// <summary>
        /// Builds the same input list as the mask check but gives no output name, then reads the
        /// engine's PageCount property. Only a parsable count updates PageCount. If the settings
        /// default envelope is SEALED, it is then applied through the Envelope setter, which checks
        /// it against the new count. Failures are logged and the old count stays.
        /// </summary>
        public void GetPageCount()
        {
            try
            {
                using (var Job = new PdfModuleJob())
                {
                    // Build letter
                    List<string> Attachments = new List<string>();
                    Attachments.Add(InternalPath);
                    string PdfModuleInput;
                    long Count;

                    if (EndAttachments.Count > 0)
                    {
                        foreach (AttachmentDocument attachment in EndAttachments)
                        {
                            if (File.Exists(attachment.Document))
                                Attachments.Add(attachment.Document);
                        }
                    }
                    if (Duplex && Manager.Settings.PartialDocumentAlignment)
                    {
                        Job.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                        Job.SetProperty(AlvavexProperty.InsertEmptyPageOmitLast, "1");
                        Job.SetProperty(AlvavexProperty.JoinHistory, "1");
                    }
                    PdfModuleInput = "";
                    foreach (String file in Attachments)
                        PdfModuleInput += $"{PdfModule.EscapeInputFilename(file)};";
                    Job.SetProperty(AlvavexProperty.InputFilename, PdfModuleInput);
                    Job.SetProperty(AlvavexProperty.LicenseCompany, SettingsManager.LicenseCompany);
                    Job.SetProperty(AlvavexProperty.LicenseKey, SettingsManager.LicenseKey);
                    Job.Execute();

                    if (Int64.TryParse(Job.GetProperty("PageCount"), out Count))
                    {
                        PageCount = Count;
                        if (Manager.Settings.Envelope == FairbrieftPrinterSettings.Envelope.SEALED)
                            Envelope = FairbrieftPrinterSettings.Envelope.SEALED;
                    }
                    else
                        QuickLogger.LogError($"Cannot get page count for job: {this}");
                }
            }
            catch (Exception e)
            {
                QuickLogger.LogError($"Catched exception in GetPageCount: {e}");
            }
        }

        /// <summary>
        /// Counts the main file once per duplex value and then adds each attachment's own count.
        /// Unlike GetPageCount, it inserts alignment pages whenever Duplex is set, without
        /// PartialDocumentAlignment or OmitLast. If the count cannot be parsed, no cache entry is
        /// made and the lookup below throws KeyNotFoundException, which the catch logs.
        /// </summary>
        public void GetPageCount2()
        {
            try
            {
                if (!PageCountCache.ContainsKey(Duplex))
                {
                    using (var Job = new PdfModuleJob())
                    {
                        if (Duplex)
                        {
                            Job.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                            Job.SetProperty(AlvavexProperty.JoinHistory, "1");
                        }
                        Job.SetProperty(AlvavexProperty.InputFilename, PdfModule.EscapeInputFilename(InternalPath));
                        Job.SetProperty(AlvavexProperty.LicenseCompany, SettingsManager.LicenseCompany);
                        Job.SetProperty(AlvavexProperty.LicenseKey, SettingsManager.LicenseKey);
                        Job.Execute();

                        Int64 PageCount;
                        if (Int64.TryParse(Job.GetProperty("PageCount"), out PageCount))
                            PageCountCache[Duplex] = PageCount;
                        else
                            QuickLogger.LogError($"Cannot get page count for job: {InternalPath}");
                    }
                }

                PageCount = PageCountCache[Duplex] + CollectAttachmentPageCount();
            }
            catch (Exception e)
            {
                QuickLogger.LogError($"Catched exception in GetPageCount: {e}");
            }
        }

        /// <summary>
        /// Sums AttachmentDocument.GetPageCount over all attachments, with no alignment pages
        /// between them. An empty collection gives 0.
        /// </summary>
        private long CollectAttachmentPageCount()
        {
            long TotalAttachmentsPageCount = 0;
            foreach (AttachmentDocument attachment in EndAttachments)
            {
                TotalAttachmentsPageCount += attachment.GetPageCount();
            }
            return TotalAttachmentsPageCount;
        }

        /// <summary>
        /// This requires State == AwaitingUpload. In ALVAVEX mode, an invalid login sinks the job
        /// in CannotUpload before any network call.
        /// </summary>
        public void Upload()
        {
            if (State != JobState.AwaitingUpload)
            {
                QuickLogger.LogError($"Wrong call to Upload for job: {this}");
                return;
            }

            // Only the ALVAVEX branch contacts the server and checks the login.
            switch (Manager.Mode)
            {
                case AppMode.ALVAVEX:
                    if (LoginIsValid())
                    {
                        CheckEnvelopeValidity();
                        if (State != JobState.EnvelopeSink)
                        {
                            ALVAVEXUpload(0);
                        }
                    }
                    else
                    {
                        QuickLogger.LogWarning("Login is not valid, upload attempt avoided");
                        State = JobState.CannotUpload;
                    }
                    break;
                case AppMode.DATEVeG:
                    // Performs no network call. It logs the settings and moves to
                    // AwaitingSettingsSend, leaving ID at 0, so RemoveUnsentJob never acts for
                    // such a job.
                    DATEVeGUpload();
                    break;
                default:
                    QuickLogger.LogError($"Unexpected AppMode: {this}");
                    break;
            }
        }

        /// <summary>
        /// Moves a job between AwaitingSettingsSend and EnvelopeSink. One or no suitable envelope
        /// parks it in the sink, and two or more bring it back. Every other state is left
        /// untouched.
        /// </summary>
        public void CheckEnvelopeValidity()
        {
            switch (State)
            {
                case JobState.AwaitingSettingsSend:
                    if (AvailableEnvelopes.Count <= 1)
                        State = JobState.EnvelopeSink;
                    break;
                case JobState.EnvelopeSink:
                    if (AvailableEnvelopes.Count > 1)
                        State = JobState.AwaitingSettingsSend;
                    break;
            }
        }

        public void DATEVeGUpload()
        {
            QuickLogger.LogInfo($"DATEVeGUpload demo settings dump: Path: {Path}, JobID: {ID}, BaseURL: {Manager.Settings.BaseURL}, Color: {Color.ToString()}, Duplex: {Duplex.ToString()}, Envelope: {Envelope}, Grammage: {Grammage}");
            State = JobState.AwaitingSettingsSend;
        }

        /// <summary>
        /// Attempt starts at 0. A server error sleeps 1 to 2 seconds on the calling thread and
        /// calls itself with Attempt + 1, so one call makes up to four uploads. Authentication
        /// failures and oversize files stop without retrying.
        /// </summary>
        public void ALVAVEXUpload(int Attempt)
        {
            try
            {
                byte[] Memory = null;

                using (var Job = new FairbrieftJob())
                {
                    Job.SetProperty(FairbrieftProperties.Username, Manager.Settings.Username);
                    Job.SetProperty(FairbrieftProperties.Password, Manager.Settings.Password);
                    Job.SetProperty(FairbrieftProperties.Authorization, Manager.Bearer);
                    Job.SetProperty(FairbrieftProperties.InputFilename, InternalPath);
                    if (!String.IsNullOrWhiteSpace(Manager.Settings.BaseURL))
                        Job.SetProperty(FairbrieftProperties.BaseURL, Manager.Settings.BaseURL);
                    Job.SetProperty(FairbrieftProperties.Operation, FairbrieftOperations.Upload);

                    if (!String.IsNullOrWhiteSpace(Manager.Settings.ProxyHost))
                    {
                        // Only the first three characters of the proxy user name are logged
                        // followed by ***, for example adm*** for admin. Names of three characters
                        // or fewer are logged whole, and the password is not logged.
                        QuickLogger.LogInfo(String.Format("Upload using proxy ({0}) {1}@{2}:{3}",
                            Manager.Settings.ProxyProtocol,
                            Manager.Settings.ProxyUserName?.Length > 3 ? Manager.Settings.ProxyUserName.Substring(0, 3) + "***" : Manager.Settings.ProxyUserName,
                            Manager.Settings.ProxyHost,
                            Manager.Settings.ProxyPort
                        ));
                        Job.SetProperty(FairbrieftProperties.ProxyType, Manager.Settings.ProxyProtocol.ToString());
                        Job.SetProperty(FairbrieftProperties.ProxyHost, Manager.Settings.ProxyHost);
                        if (Manager.Settings.ProxyPort > 0)
                            Job.SetProperty(FairbrieftProperties.ProxyPort, Manager.Settings.ProxyPort.ToString());
                        if (!String.IsNullOrWhiteSpace(Manager.Settings.ProxyUserName) && !String.IsNullOrWhiteSpace(Manager.Settings.ProxyPassword))
                        {
                            Job.SetProperty(FairbrieftProperties.ProxyUserName, Manager.Settings.ProxyUserName);
                            Job.SetProperty(FairbrieftProperties.ProxyPassword, Manager.Settings.ProxyPassword);
                        }
                    }

                    // The thread id makes the trace file name differ between uploads running on
                    // different threads.
                    if (Manager.Settings.ExtendedTraces)
                        Job.SetProperty(FairbrieftProperties.TraceFilename, $"{Manager.TracesFullPath}{Thread.CurrentThread.ManagedThreadId}");

                    // Null means the file at InternalPath is uploaded as it is. Otherwise the
                    // buffer with attachments or inserted pages is uploaded through FilePtr and
                    // FileSize below.
                    Memory = GenerateInMemoryIfNeeded();

                    QuickLogger.LogInfo("Upload started");
                    uint ret;
                    if (Memory == null)
                    {
                        ret = Job.ExecuteNoThrow();
                    }
                    else
                    {
                        unsafe
                        {
                            fixed (byte* p = Memory)
                            {
                                // The pointer is meaningful only while fixed pins Memory, which is
                                // why ExecuteNoThrow is inside this block.
                                Job.SetProperty(FairbrieftProperties.FilePtr, ((IntPtr)p).ToString());
                                Job.SetProperty(FairbrieftProperties.FileSize, Memory.Length.ToString());
                                ret = Job.ExecuteNoThrow();
                            }
                        }
                    }

                    switch (ret)
                    {
                        case (uint)ErrorCode.OK:
                            {
                                UInt64 UploadedID;
                                // A success code without a parsable JobID is treated as
                                // CannotUpload.
                                if (UInt64.TryParse(Job.GetProperty("JobID"), out UploadedID))
                                {
                                    // A refreshed bearer token is stored on the shared manager, so
                                    // later requests from any job use it.
                                    if (Manager.Bearer != Job.GetProperty(FairbrieftProperties.Authorization))
                                    {
                                        QuickLogger.LogInfo("Token updated");
                                        Manager.Bearer = Job.GetProperty(FairbrieftProperties.Authorization);
                                    }

                                    // ID is set before State so that the state change notification
                                    // already shows the new ID.
                                    ID = UploadedID;
                                    State = JobState.AwaitingSettingsSend;
                                    QuickLogger.LogInfo($"Job uploaded: {this}");
                                    // The backup gets the same bytes that were uploaded, or a copy
                                    // of the file when no buffer was built.
                                    if (Manager.Settings.BackupEnabled)
                                    {
                                        PrepareBackup(Memory);
                                    }
                                }
                                else
                                {
                                    State = JobState.CannotUpload;
                                    QuickLogger.LogInfo($"Cannot get property JobID: {this}");
                                }

                                // Check user cancelled term
                                if (CancelTokenSrc.IsCancellationRequested)
                                {
                                    // StopProcessing may have been called during the upload.
                                    // RemoveUnsentJob acts only if the ID was parsed above.
                                    QuickLogger.LogInfo($"Just uploaded file ({ID}) must be removed due to cancellation");
                                    RemoveUnsentJob();
                                }
                            }
                            return;
                        // The server's reply decides the follow-up. A single parameter is taken as
                        // the violation text. Two parameters mean the second is a mask, which is
                        // re-run locally. Other replies end in CheckMaskSink.
                        case (uint)ErrorCode.CheckMask:
                            {
                                QuickLogger.LogWarning($"Server checkmask error for job: {this}");
                                String LastServerReply = Job.GetProperty(FairbrieftProperties.LastServerReply);

                                if (!String.IsNullOrWhiteSpace(LastServerReply))
                                {
                                    QuickLogger.LogWarning($">> ErrorCode.CheckMask: {LastServerReply}");

                                    // Read back detailed error message from server... could be multiple reasons from server.
                                    // Check out server supported checkmask descriptions and figure out what to filter out.
                                    JSONNode ErrorJSON = JSONNode.Parse(LastServerReply);
                                    // Both the type and a Params entry must be present before the
                                    // parameters are read.
                                    if (!String.IsNullOrWhiteSpace(ErrorJSON[FairbrieftServerExceptions.Type].Value) &&
                                        ErrorJSON[FairbrieftServerExceptions.Type].Value == FairbrieftServerExceptions.CheckMaskViolationException &&
                                        ErrorJSON[FairbrieftServerExceptions.Params] != null)
                                    {
                                        JSONArray ParamsArray = ErrorJSON[FairbrieftServerExceptions.Params].AsArray;
                                        if (ParamsArray.Count == 1)
                                        {
                                            QuickLogger.LogError($"Server returned only violated rules");
                                            string ServerViolation = ParamsArray[0];
                                            CheckMaskViolation = PdfToolboxUtils.CheckMaskViolationToShapes(ServerViolation, out HashSet<String> FailureMandatoryRules, out HashSet<String> FailureForbiddenRules);
                                            CheckMaskFailureMandatoryRules = FailureMandatoryRules;
                                            CheckMaskFailureForbiddenRules = FailureForbiddenRules;
                                        }
                                        else if (ParamsArray.Count == 2)
                                        {
                                            // If the local re-check passes, the break leaves the
                                            // switch and the job ends as CannotUpload below, not
                                            // CheckMaskSink.
                                            if (PdfToolboxUtils.IsCheckMaskValid(SettingsManager.LicenseCompany, SettingsManager.LicenseKey, InternalPath, ParamsArray[1], null, out string FailureMessage))
                                            {
                                                QuickLogger.LogError("Local re-check of server checkmask error did not yield problems locally.");
                                                break;
                                            }
                                            else
                                            {
                                                QuickLogger.LogWarning($"(Local re-check) Server checkMask is not valid for file \"{Path}\"): {FailureMessage}");
                                                CheckMaskViolation = PdfToolboxUtils.CheckMaskViolationToShapes(FailureMessage, out HashSet<String> FailureMandatoryRules, out HashSet<String> FailureForbiddenRules);
                                                CheckMaskFailureMandatoryRules = FailureMandatoryRules;
                                                CheckMaskFailureForbiddenRules = FailureForbiddenRules;
                                            }
                                        }
                                        else
                                        {
                                            // Do nothing if we cannot process it yet, move onto CheckMask Sink State.
                                            QuickLogger.LogError("Cannot process server reply.");
                                            break;
                                        }
                                    }
                                }

                                State = JobState.CheckMaskSink;
                                return;
                            }
                        // Return code 3 shares this handling with server errors, including the
                        // retries.
                        case 3: // DotNetAlvavexException
                        case (uint)ErrorCode.Server:
                            {
                                String LastServerReply = Job.GetProperty(FairbrieftProperties.LastServerReply);
                                String ErrorMessage = Job.GetProperty(FairbrieftProperties.ErrorMessage);
                                QuickLogger.LogError($"Execute returned {ret} ({ErrorMessage}) for job: {this}");
                                if (!String.IsNullOrWhiteSpace(LastServerReply))
                                {
                                    JSONNode ErrorJSON = JSONNode.Parse(LastServerReply);

                                    if (ErrorJSON != null && ErrorJSON.IsObject && ErrorJSON.AsObject["type"] != null)
                                    {
                                        string exceptionType = ErrorJSON.AsObject["type"].Value;
                                        // Wrong credentials return without setting a state, so the
                                        // job stays in AwaitingUpload and is not retried.
                                        if (exceptionType == "AuthenticationException")
                                        {
                                            QuickLogger.LogError(">> Wrong credentials, automatic upload canceled");
                                            return; // Stop immediately
                                        }
                                        if (exceptionType == "SystemException" && ErrorJSON.AsObject["params"] != null && ErrorJSON.AsObject["params"].IsArray)
                                        {
                                            JSONArray Params = ErrorJSON.AsObject["params"].AsArray;
                                            // A file size limit from the server is final and is
                                            // not retried.
                                            if (Params.Count > 0 && Params[0].Value.Contains("FileSizeLimitExceededException"))
                                            {
                                                QuickLogger.LogError($">> Document size is too large for server");
                                                State = JobState.MaxSizeSink;
                                                return; // Stop immediately
                                            }
                                        }
                                    }

                                    QuickLogger.LogError($">> ErrorCode.Server: {LastServerReply}");
                                }

                                // Attempt 0 fails, then retries 1, 2 and 3 are logged as 1/3 to
                                // 3/3. A failure at Attempt 3 falls through to CannotUpload.
                                if (Attempt < MaxAttempts)
                                {
                                    Random Rnd = new Random();
                                    Thread.Sleep(1000 + Rnd.Next(0, 1000));
                                    QuickLogger.LogInfo($"Attempting retry {Attempt + 1}/{MaxAttempts}...");
                                    ALVAVEXUpload(Attempt + 1);
                                    return;
                                }

                                State = JobState.CannotUpload;
                                return;
                            }

                    }

                    // This is reached for return codes without their own case and for the breaks
                    // out of the CheckMask case.
                    State = JobState.CannotUpload;
                    String InnerErrorMessage = Job.GetProperty(FairbrieftProperties.ErrorMessage);
                    QuickLogger.LogError($"Execute returned {ret} ({InnerErrorMessage}) for job: {this}");
                    return;
                }
            }
            catch (Exception e)
            {
                // An exception falls through to the two lines below. Every return inside the try
                // skips them.
                QuickLogger.LogError($"Catched exception: {e}");
            }
            State = JobState.CannotUpload;
            QuickLogger.LogWarning($"Cannot upload job: {this}");
        }

        /// <summary>
        /// Without attachments, a buffer is built only for duplex with PartialDocumentAlignment
        /// when the file reports an uneven merge history, and blank pages are inserted into it. Any
        /// other case returns null and the file is uploaded unchanged.
        /// </summary>
        private byte[] GenerateInMemoryIfNeeded()
        {
            // See if any further file processing is required and make in memory buffer for upload
            if (EndAttachments.Count > 0)
            {
                QuickLogger.LogInfo($"Letter contains {EndAttachments.Count} document(s) to be appended");
                // Build letter in memory and upload it
                return GenerateLetterInMemory();
            }
            else
            {
                string EscInputFilename = PdfModule.EscapeInputFilename(InternalPath);
                if (Duplex && Manager.Settings.PartialDocumentAlignment && PdfModule.WasMergedUneven(EscInputFilename, SettingsManager.LicenseCompany, SettingsManager.LicenseKey))
                {
                    QuickLogger.LogInfo($"Document \"{Path}\" has merge history on uneven");
                    return PdfModule.InsertEmptyPageAtJoinHistoryIfUnevenInMemory(EscInputFilename, SettingsManager.LicenseCompany, SettingsManager.LicenseKey);
                }
            }
            return null;
        }

        private byte[] GenerateLetterInMemory() // Memoization here is gone as this is a onetime calc method.
        {
            // Build intents array
            List<string> Attachments = new List<string>();
            // The main file comes first, then the attachments in collection order, all escaped the
            // same way as in the page count and mask check.
            Attachments.Add(PdfModule.EscapeInputFilename(InternalPath));
            foreach (AttachmentDocument attachment in EndAttachments)
            {
                if (File.Exists(attachment.Document))
                    Attachments.Add(PdfModule.EscapeInputFilename(attachment.Document));
            }

            // The alignment flag uses the same condition as GetPageCount and CheckFileCheckMask,
            // so the upload has the page count the user saw.
            return PdfModule.MergeInMemory(Attachments.ToArray(), SettingsManager.LicenseCompany, SettingsManager.LicenseKey, Duplex && Manager.Settings.PartialDocumentAlignment);
        }

        /// <summary>
        /// CannotSendSettings is also accepted, so a failed send can be retried by calling this
        /// again. In DATEVeG mode the best envelope is only logged and the job is marked
        /// SettingsSent.
        /// </summary>
        public void SendSettings()
        {
            if (State != JobState.AwaitingSettingsSend && State != JobState.CannotSendSettings)
            {
                QuickLogger.LogError($"Wrong call to SendSettings for job: {this}");
                return;
            }

            switch (Manager.Mode)
            {
                case AppMode.ALVAVEX:
                    ALVAVEXSendSettings(0);
                    break;
                case AppMode.DATEVeG:
                    QuickLogger.LogInfo($"Final envelope is {FairbrieftPrinterSettings.GetBestEnvelope(AvailableEnvelopes)}");
                    State = JobState.SettingsSent;
                    break;
                default:
                    QuickLogger.LogError($"Unexpected AppMode: {this}");
                    break;
            }
        }

        /// <summary>
        /// Sends the options for the uploaded job ID. On success it sets Price, marks SettingsSent
        /// and runs the backup if enabled. Server errors are retried like uploads, up to four
        /// executions. Other failures end in CannotSendSettings.
        /// </summary>
        public void ALVAVEXSendSettings(int Attempt)
        {
            try
            {
                String PrintAt;
                DateTime Moment;
                // A print date close to today, as judged by DateUtils.IsDayClose, is replaced by
                // the current UTC time. Otherwise the chosen date is converted to UTC. Both are
                // written in the round-trip O format, ending in Z for UTC values.
                if (DateUtils.IsDayClose(PrintDate))
                {
                    Moment = DateTime.UtcNow;
                    PrintAt = Moment.ToString("O");
                }
                else
                {
                    Moment = PrintDate;
                    Moment = Moment.ToUniversalTime();
                    PrintAt = Moment.ToString("O");
                }

                String EnvelopeSetting = "";
                // Reading Envelope applies its fallback first, so an envelope that no longer fits
                // arrives here as Automatic or None.
                FairbrieftPrinterSettings.Envelope ActualEnvelope = Envelope;
                switch (ActualEnvelope)
                {
                    // None parks the job in EnvelopeSink and returns before the final
                    // CannotSendSettings lines.
                    case FairbrieftPrinterSettings.Envelope.None:
                        State = JobState.EnvelopeSink;
                        QuickLogger.LogInfo($"File has not valid envelope ({ID}): {Path}");
                        return;
                    // Automatic is resolved against the current AvailableEnvelopes, so the page
                    // count and duplex at send time decide it.
                    case FairbrieftPrinterSettings.Envelope.Automatic:
                        ActualEnvelope = FairbrieftPrinterSettings.GetBestEnvelope(AvailableEnvelopes);
                        EnvelopeSetting = ActualEnvelope.ToString();
                        break;
                    default:
                        ActualEnvelope = Envelope;
                        EnvelopeSetting = ActualEnvelope.ToString();
                        break;
                }


                QuickLogger.LogInfo($"Settings to send for job => Path: {Path}, " +
                    $"JobID: {ID}, " +
                    $"Color: {Color}, " +
                    $"Duplex: {Duplex}, " +
                    $"Envelope: {EnvelopeSetting}, " +
                    $"Grammage: {Grammage}, " +
                    $"Certified: {Certified}, " +
                    $"Priority: {Priority}, " +
                    $"ReceiptNotification: {ReceiptNotification}, " +
                    $"DeliveryAttempts: {DeliveryAttempts}, " +
                    $"Description: {Description}, " +
                    $"PrintAt: {PrintAt}.");

                using (var Job = new FairbrieftJob())
                {
                    Job.SetProperty(FairbrieftProperties.Username, Manager.Settings.Username);
                    Job.SetProperty(FairbrieftProperties.Password, Manager.Settings.Password);
                    Job.SetProperty(FairbrieftProperties.Authorization, Manager.Bearer);
                    Job.SetProperty(FairbrieftProperties.JobID, ID.ToString());
                    // Flags are sent as 1 and 0, and the enum options by their member names.
                    Job.SetProperty(FairbrieftProperties.Color, Color ? "1" : "0");
                    Job.SetProperty(FairbrieftProperties.Duplex, Duplex ? "1" : "0");
                    Job.SetProperty(FairbrieftProperties.Envelope, EnvelopeSetting);
                    Job.SetProperty(FairbrieftProperties.Grammage, Grammage.ToString());
                    Job.SetProperty(FairbrieftProperties.Certified, Certified.ToString());
                    Job.SetProperty(FairbrieftProperties.Priority, Priority.ToString());
                    Job.SetProperty(FairbrieftProperties.ReceiptNotification, ReceiptNotification.ToString());
                    Job.SetProperty(FairbrieftProperties.DeliveryAttempts, DeliveryAttempts.ToString());
                    Job.SetProperty(FairbrieftProperties.PrintAt, PrintAt);
                    Job.SetProperty(FairbrieftProperties.Description, Description);
                    Job.SetProperty(FairbrieftProperties.Operation, FairbrieftOperations.SetSettings);
                    if (!String.IsNullOrWhiteSpace(Manager.Settings.BaseURL))
                        Job.SetProperty(FairbrieftProperties.BaseURL, Manager.Settings.BaseURL);

                    if (Manager.Settings.ExtendedTraces)
                        Job.SetProperty(FairbrieftProperties.TraceFilename, $"{Manager.TracesFullPath}{Thread.CurrentThread.ManagedThreadId}");

                    if (!String.IsNullOrWhiteSpace(Manager.Settings.ProxyHost))
                    {
                        QuickLogger.LogInfo(String.Format("SendSettings using proxy ({0}) {1}@{2}:{3}",
                            Manager.Settings.ProxyProtocol,
                            Manager.Settings.ProxyUserName?.Length > 3 ? Manager.Settings.ProxyUserName.Substring(0, 3) + "***" : Manager.Settings.ProxyUserName,
                            Manager.Settings.ProxyHost,
                            Manager.Settings.ProxyPort
                        ));
                        Job.SetProperty(FairbrieftProperties.ProxyType, Manager.Settings.ProxyProtocol.ToString());
                        Job.SetProperty(FairbrieftProperties.ProxyHost, Manager.Settings.ProxyHost);
                        if (Manager.Settings.ProxyPort > 0)
                            Job.SetProperty(FairbrieftProperties.ProxyPort, Manager.Settings.ProxyPort.ToString());
                        if (!String.IsNullOrWhiteSpace(Manager.Settings.ProxyUserName) && !String.IsNullOrWhiteSpace(Manager.Settings.ProxyPassword))
                        {
                            Job.SetProperty(FairbrieftProperties.ProxyUserName, Manager.Settings.ProxyUserName);
                            Job.SetProperty(FairbrieftProperties.ProxyPassword, Manager.Settings.ProxyPassword);
                        }
                    }
                    uint ret = Job.ExecuteNoThrow();
                    switch (ret)
                    {
                        case (uint)ErrorCode.OK:
                            {
                                if (Manager.Bearer != Job.GetProperty(FairbrieftProperties.Authorization))
                                {
                                    QuickLogger.LogInfo("Token updated");
                                    Manager.Bearer = Job.GetProperty(FairbrieftProperties.Authorization);
                                }
                                // SettingsSent also stops RemoveUnsentJob from deleting the job on
                                // the server later.
                                Price = 0.5;
                                State = JobState.SettingsSent;
                                QuickLogger.LogInfo($"File successfully sent ({ID}): {Path}");
                                if (Manager.Settings.BackupEnabled)
                                {
                                    DoBackup();
                                }
                            }
                            return;
                        // Unlike the upload path, the reply is only logged, not parsed, and code 3
                        // goes to default without any retry.
                        case (uint)ErrorCode.Server:
                            String LastServerReply = Job.GetProperty(FairbrieftProperties.LastServerReply);
                            String ErrorMessage = Job.GetProperty(FairbrieftProperties.ErrorMessage);
                            QuickLogger.LogError($"Execute returned {ret} ({ErrorMessage}) for job: {this}");
                            if (!String.IsNullOrWhiteSpace(LastServerReply))
                            {
                                QuickLogger.LogError($">> ErrorCode.Server: {LastServerReply}");
                            }

                            if (Attempt < MaxAttempts)
                            {
                                Random Rnd = new Random();
                                Thread.Sleep(1000 + Rnd.Next(0, 1000));
                                QuickLogger.LogInfo($"Attempting retry {Attempt + 1}/{MaxAttempts}...");
                                ALVAVEXSendSettings(Attempt + 1);
                                return;
                            }
                            // Leaving the switch after the last retry leads to CannotSendSettings
                            // below.
                            break;
                        default:
                            String InnerErrorMessage = Job.GetProperty(FairbrieftProperties.ErrorMessage);
                            QuickLogger.LogError($"Execute returned {ret} ({InnerErrorMessage}) for job: {this}");
                            break;
                    }
                }
            }
            catch (Exception Ex)
            {
                QuickLogger.LogError($"Catched exception: {Ex}");
            }

            // Reached after a failed retry chain, an unknown code or an exception. Only the
            // success, None-envelope and retry paths return earlier.
            State = JobState.CannotSendSettings;
            QuickLogger.LogError($"Cannot send settings for job: {this}");
        }

        /// <summary>
        /// Writes the exact upload to letter.pdf in the temp folder: the buffer when one was built,
        /// otherwise a copy of InternalPath.
        /// </summary>
        private void PrepareBackup(byte[] Memory)
        {
            BackupPath = System.IO.Path.Combine(FileUtils.GetFairbrieftTempFolder(), "letter.pdf");
            if (Memory == null)
            {
                File.Copy(InternalPath, BackupPath);
            }
            else
            {
                File.WriteAllBytes(BackupPath, Memory);
            }
            QuickLogger.LogInfo($"Temporal backup file stored at \"{BackupPath}\"");
        }

        /// <summary>
        /// Saves the sent letter into the configured backup folder, or onto the desktop when that
        /// folder does not exist. The file name joins today's local date and the server ID, such as
        /// yyyyMMdd_ID.pdf.
        /// </summary>
        private void DoBackup()
        {
            string EffectivePath = Manager.Settings.BackupPath;
            if (!Directory.Exists(EffectivePath))
            {
                EffectivePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            string UpdateBackupPath = System.IO.Path.Combine(EffectivePath, $"{DateTime.Now.ToString("yyyyMMdd")}_{ID}.pdf");
            // A null BackupPath means backup was off at upload time, so the letter is rebuilt the
            // same way the upload built it.
            if (String.IsNullOrWhiteSpace(BackupPath))
            {
                QuickLogger.LogInfo("Backup was enabled after uploading, file must be reconstructed");
                byte[] Memory = GenerateInMemoryIfNeeded();
                if (Memory == null)
                {
                    File.Copy(this.InternalPath, UpdateBackupPath);
                }
                else
                {
                    File.WriteAllBytes(UpdateBackupPath, Memory);
                }
            }
            else
            {
                // The temp backup is moved, not copied, so the temp folder does not keep it.
                File.Move(BackupPath, UpdateBackupPath);
            }
            QuickLogger.LogInfo($"Backup file stored at \"{UpdateBackupPath}\"");
        }
        #endregion

        #region ClassOverrides
        /// <summary>
        /// Used in most log lines of this class, so a log entry shows the ID, the displayed path
        /// and the state in one place.
        /// </summary>
        public override string ToString()
        {
            return $"({ID}) \"{Path}\" [{State}]";
        }

        /// <summary>
        /// Jobs are equal when their displayed Path matches, even if their processed InternalPath
        /// copies differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is JobData Other &&
                   Path == Other.Path;
        }

        /// <summary>
        /// The hash depends only on Path, matching Equals. Path is unchanged by conversion and
        /// relocation, so the hash stays stable while the job sits in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return 467214278 + EqualityComparer<string>.Default.GetHashCode(Path);
        }
        #endregion
    }
}
