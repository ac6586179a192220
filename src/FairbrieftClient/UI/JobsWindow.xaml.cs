/*
 * Runs the window where the user builds a list of PDF print jobs and sends them on. Jobs arrive
 * from the file dialog, from drag and drop, or from another process through WM_COPYDATA, and each
 * path hands its files to JobDataGrid.AddJob on a pool thread. Sending runs on its own thread. It
 * polls ViewModel.Jobs until every job leaves its waiting states, then sends the settings, reports
 * the outcome in dialogs and removes the jobs that were sent. All control updates go back through
 * the dispatcher. The window hook tracks move/size and close state and uses it to decide how
 * activation messages are handled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Alvavex.UI;
using Alvavex.Wrappers;
using Alvavex.Wrappers.UserControls;
using MahApps.Metro.Controls;
using FairbrieftClient.Utils;
using Application = System.Windows.Application;
using Message = System.Windows.Forms.Message;

namespace FairbrieftClient.UI
{
    public partial class JobsWindow : MetroWindow
    {
        /// <summary>
        /// Cast from the window's DataContext in the constructor. The button handlers and the
        /// sending thread both read and change its Jobs collection.
        /// </summary>
        private JobsWindowViewModel ViewModel;
        /// <summary>
        /// Stays null if the AccentColor resource is missing or is not a Color; the hover and
        /// drag-over handlers then set the border stroke to null.
        /// </summary>
        private SolidColorBrush AccentColorBrush;

        public JobsWindow()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so the named controls and resources are already
            // available when the view model is wired up.
            ViewModel = (JobsWindowViewModel)DataContext;
            // Lets the view model open the settings panel on its proxy page without holding a
            // reference to the window.
            ViewModel.GoToProxySettings = GoToProxySettings;
            // A remembered account is logged in at start, as if Login had been pressed.
            Settings Stored = SettingsManager.Instance.Settings;
            // The login task is discarded, so the constructor returns before the check finishes
            // and any result reaches the UI through the view model.
            if (Stored.Remember && !String.IsNullOrWhiteSpace(Stored.Username) && !String.IsNullOrWhiteSpace(Stored.Password))
                _ = ViewModel.CheckLogin();

            if (TryFindResource("AccentColor") is Color color) {
                AccentColorBrush = new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Set only by a close request that is not cancelled. WndProc reads it so that activation
        /// is not forced once the window is closing.
        /// </summary>
        public bool IsClosed { get; private set; } = false;

        /// <summary>
        /// True between WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE, as tracked in WndProc.
        /// </summary>
        public bool IsBeingMoveSized { get; private set; } = false;

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AddClick(object sender, RoutedEventArgs e)
        {
            AddNewElement();
        }

        private void GridDrop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // Jobs are added off the UI thread so that large drops do not freeze the window.
                // The drag data can be read only here, on the UI thread, while the drop is handled.
                var Files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                Task.Run(() =>
                {
                    foreach (var file in Files)
                    {
                        // Files dropped by the user are never deleted after use. Duplex is read
                        // from the current settings for each file as it is added.
                        JobDataGrid.AddJob(file, false, SettingsManager.Instance.Settings.Duplex);
                    }
                });
            }

            // Reset styling
            DragAndDropGrid.Background = System.Windows.Media.Brushes.Transparent;
            // This reset runs whether or not the drop carried files, so a drop of other data also
            // clears the highlight set in GridDragOver.
            DragAndDropBorder.Stroke = System.Windows.Media.Brushes.LightGray;
        }

        private void GridDragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // The same highlight is used on mouse enter. Only file drops light the target,
                // matching the FileDrop check in GridDrop.
                DragAndDropGrid.Background = new BrushConverter().ConvertFrom("#FCE8E8") as SolidColorBrush;
                DragAndDropBorder.Stroke = AccentColorBrush;
            }
        }

        private void GridDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            // Reset styling
            DragAndDropGrid.Background = System.Windows.Media.Brushes.Transparent;
            DragAndDropBorder.Stroke = System.Windows.Media.Brushes.LightGray;
        }

        /// <summary>
        /// Opens the button's context menu on a left click instead of the usual right click, placed
        /// below the button and aligned to its right edge.
        /// </summary>
        private void DropDownMenuClick(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Button).ContextMenu.IsEnabled = true;

            (sender as System.Windows.Controls.Button).ContextMenu.PlacementTarget = (sender as System.Windows.Controls.Button);
            (sender as System.Windows.Controls.Button).ContextMenu.Placement = PlacementMode.Custom;
            (sender as System.Windows.Controls.Button).ContextMenu.CustomPopupPlacementCallback = (popupSize, targetSize, offset) =>
            {
                // The popup's right edge lines up with the button's right edge, shifted 8 to the
                // right and 8 below it. Example: with a 40-wide button and a 200-wide menu, x = 40
                // - 200 + 8 = -152, so the menu extends to the left.
                var point = new Point(targetSize.Width - popupSize.Width + 8, targetSize.Height + 8);
                var placement = new CustomPopupPlacement() { Point = point };

                return new CustomPopupPlacement[] { placement };
            };
            (sender as System.Windows.Controls.Button).ContextMenu.IsOpen = true;
        }

        private void LogoutClick(object sender, RoutedEventArgs e)
        {
            QuickLogger.LogInfo("User logged out");
            // The stored password is cleared and Remember is turned off, so the auto-login check
            // in the constructor no longer passes for these settings.
            ViewModel.ValidLogin = false;
            SettingsManager settings = SettingsManager.Instance;
            settings.Settings.Password = "";
            settings.Settings.Remember = false;
            // All properties are raised at once because ValidLogin and the settings values change
            // together and any of them may drive bindings.
            ViewModel.NotifyAllPropertiesHaveChanged();
        }

        private void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Left and Right page through the preview by raising Click on its buttons. Marking the
            // key handled stops other controls from also acting on it, while any other key passes
            // through untouched.
            switch (e.Key)
            {
                case System.Windows.Input.Key.Left:
                    JobDataPreview.PreviewPreviousPage.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    e.Handled = true;
                    break;

                case System.Windows.Input.Key.Right:
                    JobDataPreview.PreviewNextPage.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    e.Handled = true;
                    break;
            }
        }

        //##################################################################
        // Closing
        //##################################################################

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While the settings panel is open, a close request only hides the panel and cancels
            // the close; a second request then closes the window.
            if (SettingsPanel.Visibility == System.Windows.Visibility.Visible)
            {
                e.Cancel = true;
                SettingsPanel.Visibility = System.Windows.Visibility.Hidden;
                // Called when the panel is dismissed without the window closing.
                SettingsPanel.ResetLanguageIfNeeded();
            }
            else
            {
                // Recorded so that WndProc stops forcing activation during a move or resize of a
                // closing window.
                IsClosed = true;
            }
        }

        /// <summary>
        /// Blocks the calling thread until every job's StopProcessing task ends. The callback gets
        /// the job count first, so the caller can report it before waiting; with no jobs, neither
        /// the callback nor the wait runs.
        /// </summary>
        public void StopInFlightTasks(Action<int> CleanUpInfo)
        {
            if (ViewModel.Jobs.Count > 0)
            {
                CleanUpInfo(ViewModel.Jobs.Count);
                List<Task> tasks = new List<Task>();
                foreach (var job in ViewModel.Jobs)
                {
                    tasks.Add(job.StopProcessing());
                }

                // WaitAll rethrows as an AggregateException if any stop task faulted.
                Task.WaitAll(tasks.ToArray());
            }
        }

        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            GoToPrintSettings();
        }

        private void UserDataClick(object sender, RoutedEventArgs e)
        {
            // Each panel entry point selects its page, reloads the stored values and only then
            // shows the panel, so it never shows values left over from an earlier edit.
            SettingsPanel.SelectUserData();
            SettingsPanel.LoadFromSettings();
            SettingsPanel.Visibility = System.Windows.Visibility.Visible;
        }

        public void GoToProxySettings()
        {
            SettingsPanel.SelectProxy();
            SettingsPanel.LoadFromSettings();
            // Unlike the other entry points, this one also limits the panel to its proxy part.
            SettingsPanel.OnlyProxyEnabled();
            SettingsPanel.Visibility = System.Windows.Visibility.Visible;
        }

        public void GoToPrintSettings()
        {
            SettingsPanel.SelectPrinting();
            SettingsPanel.LoadFromSettings();
            SettingsPanel.Visibility = System.Windows.Visibility.Visible;
        }

        //##################################################################
        // Commit and Send
        //##################################################################

        private void CommitAndSend()
        {
            // CommitAndSend runs on its own thread, so every control access goes through
            // Dispatcher.Invoke. Invoke is synchronous, so any dialog shown this way holds this
            // thread until the user answers.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SendingDocumentsGrid.Visibility = System.Windows.Visibility.Visible;
                ProgressMask.ProgressBarValue = 0;
            });

            try
            {
                QuickLogger.LogInfo("Job review before sending settings to server");

                // GetJobsState holds a key for every JobState, so the indexing in the summary
                // below cannot miss a key.
                Dictionary<JobState, int> stateDictionary = GetJobsState(ViewModel.Jobs);

                QuickLogger.LogInfo("Summary of jobs before sending => " +
                                    $"AwaitingMaskCheck: {stateDictionary[JobState.AwaitingMaskCheck]}; " +
                                    $"AwaitingUpload: {stateDictionary[JobState.AwaitingUpload]}; " +
                                    $"CheckMaskSink: {stateDictionary[JobState.CheckMaskSink]}; " +
                                    $"CannotUpload: {stateDictionary[JobState.CannotUpload]}; "
                );

                // Addresses are reviewed only when automatic positioning is on. Relocated and
                // invalid jobs each raise their own dialog, and stopping returns early, which
                // still runs the finally block.
                if (SettingsManager.Instance.Settings.AutoPositionAddresses)
                {
                    int Warnings = 0;
                    int Relocated = 0;

                    foreach (var job in ViewModel.Jobs)
                    {
                        // None and Valid jobs count as neither relocated nor warnings.
                        if (job.AddressStatus != AddressStatus.None && job.AddressStatus != AddressStatus.Valid)
                        {
                            if (job.AddressStatus == AddressStatus.Relocated)
                            {
                                Relocated++;
                                continue;
                            }

                            Warnings++;
                        }
                    }

                    bool ShouldStop = false;

                    if (Relocated > 0)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // The resource key gets an "s" for more than one job, choosing between
                            // the singular and plural message.
                            CustomMessageBox Box = new CustomMessageBox(this, Localization.Manager.Instance.GetLocalizedString("GlobalApplicationName"), Localization.Manager.Instance.GetLocalizedString($"AddressStatusRelocatedJob{ (Relocated > 1 ? "s" : "") }"), AlvavexMessageBoxIcon.Warning, AlvavexMessageBoxButtons.TwoButtons);
                            Box.SetPositiveNegativeButtonFromResource("AddressStatusInvalidJobContinue", "AddressStatusInvalidJobStop");
                            Box.ShowDialog();

                            ShouldStop = !Box.PositiveButtonClicked;
                        });
                    }

                    if (Warnings > 0)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            CustomMessageBox Box = new CustomMessageBox(this, Localization.Manager.Instance.GetLocalizedString("GlobalApplicationName"), Localization.Manager.Instance.GetLocalizedString($"AddressStatusInvalidJob{ (Warnings > 1 ? "s" : "") }"), AlvavexMessageBoxIcon.Warning, AlvavexMessageBoxButtons.TwoButtons);
                            Box.SetPositiveNegativeButtonFromResource("AddressStatusInvalidJobContinue", "AddressStatusInvalidJobStop");
                            Box.ShowDialog();

                            ShouldStop = !Box.PositiveButtonClicked;
                        });
                    }

                    if (ShouldStop)
                    {
                        return;
                    }
                }

                // Progress runs in two halves: 0 to 50 while masks are checked and uploads finish,
                // 50 to 100 while settings are sent.
                int totalCount = ViewModel.Jobs.Count;

                //Wait until masks are checked so only valid jobs will be sent
                int awaitingElements;
                // Polls every 250 ms until no job is in AwaitingMaskCheck or AwaitingUpload. Other
                // code advances the jobs' states, so this loop only observes them.
                do
                {
                    awaitingElements = 0;
                    foreach (var job in ViewModel.Jobs)
                    {
                        var jobState = job.State;

                        if (jobState == JobState.AwaitingMaskCheck ||
                            jobState == JobState.AwaitingUpload)
                        {
                            awaitingElements++;
                        }
                    }

                    // Example: with 4 jobs and 2 still waiting, 100 * (4 - 2) / 8 = 25.
                    double Progress = (100.0 * (totalCount - awaitingElements)) / (totalCount * 2);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        return ProgressMask.ProgressBarValue = Progress;
                    });

                    Thread.Sleep(250);
                } while (awaitingElements > 0);

                var tasksList = new List<Task>();

                foreach (var job in ViewModel.Jobs)
                {
                    // SendSettings is started for every job, whatever its state. Each lambda
                    // captures its own loop variable, so every task gets a different job.
                    tasksList.Add(Task.Run(() => job.SendSettings()));
                }

                int AwaitingSend = totalCount;

                do
                {
                    AwaitingSend = 0;
                    foreach (var job in ViewModel.Jobs)
                    {
                        if (job.State == JobState.AwaitingSettingsSend)
                        {
                            AwaitingSend++;
                        }
                    }

                    // Example: with 4 jobs and 1 still in AwaitingSettingsSend, 100 * (4 + 4 - 1)
                    // / 8 = 87.5.
                    double Progress = (100.0 * (totalCount + totalCount - AwaitingSend)) / (totalCount * 2);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        return ProgressMask.ProgressBarValue = Progress;
                    });

                    Thread.Sleep(250);
                } while (AwaitingSend > 0);
                // Waits for the send tasks themselves, since a job may leave AwaitingSettingsSend
                // before its task has returned.
                Task.WaitAll(tasksList.ToArray());

                var finalStateDictionary = GetJobsState(ViewModel.Jobs);

                int SettingsSent = finalStateDictionary[JobState.SettingsSent];
                int CheckMaskSink = finalStateDictionary[JobState.CheckMaskSink];
                int EnvelopeSink = finalStateDictionary[JobState.EnvelopeSink];
                int MaxSizeSink = finalStateDictionary[JobState.MaxSizeSink];
                int CannotUpload = finalStateDictionary[JobState.CannotUpload];
                int CannotSendSettings = finalStateDictionary[JobState.CannotSendSettings];
                // Jobs still in any waiting state; this count is only logged.
                int AwaitingDocs = finalStateDictionary[JobState.AwaitingMaskCheck] + finalStateDictionary[JobState.AwaitingUpload] + finalStateDictionary[JobState.AwaitingSettingsSend];

                QuickLogger.LogInfo($"Summary of jobs after sending => " +
                                    $"SettingsSent: {SettingsSent}; " +
                                    $"CheckMaskSink: {CheckMaskSink}; " +
                                    $"EnvelopeSink: {EnvelopeSink}; " +
                                    $"MaxSizeSink: {MaxSizeSink}; " +
                                    $"CannotUpload: {CannotUpload}; " +
                                    $"CannotSendSettings: {CannotSendSettings}; " +
                                    $"AwaitingDocs: {AwaitingDocs}; "
                );

                // The failure count sums only the sink and cannot-upload or cannot-send states;
                // SettingsSent and the waiting states are left out.
                int failCount = CheckMaskSink + EnvelopeSink + MaxSizeSink + CannotUpload + CannotSendSettings;

                if (SettingsSent == 0)
                {
                    // Nothing was sent, so show an error matching the failure reason
                    string Message = "Error";

                    // A specific message is chosen when every counted failure has the same cause.
                    // Example: CheckMaskSink = 3 with the other causes at 0 gives failCount 3,
                    // which equals CheckMaskSink. A mix of causes falls through to the generic
                    // send message.
                    if (failCount == CheckMaskSink)
                    {
                        Message = Localization.Manager.Instance.GetLocalizedString("JobsWindowAllFailedCheckMask");
                    }
                    else if (failCount == EnvelopeSink)
                    {
                        Message = Localization.Manager.Instance.GetLocalizedString("JobsWindowAllFailedEnvelope");
                    }
                    else if (failCount == MaxSizeSink)
                    {
                        Message = Localization.Manager.Instance.GetLocalizedString("JobsWindowAllFailedMaxSize");
                    }
                    else if (failCount == CannotUpload)
                    {
                        Message = Localization.Manager.Instance.GetLocalizedString("JobsWindowAllFailedUpload");
                    }
                    else
                    {
                        Message = Localization.Manager.Instance.GetLocalizedString("JobsWindowAllFailedSend");
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        return new CustomMessageBox(this, Localization.Manager.Instance.GetLocalizedString("GlobalApplicationName"), Message, AlvavexMessageBoxIcon.Error, AlvavexMessageBoxButtons.OneButton).ShowDialog();
                    });

                    // No job was sent, so the success toast is skipped; the finally block still
                    // restores the window.
                    return;
                }

                // When some jobs failed but at least one was sent, the user is warned and the
                // method still goes on to the success toast.
                if (failCount > 0)
                {
                    // Have some failed with at least 1 sent, so warn the user but don't stop
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        return new CustomMessageBox(this, Localization.Manager.Instance.GetLocalizedString("GlobalApplicationName"), Localization.Manager.Instance.GetLocalizedString("JobsWindowIncompleteSend"), AlvavexMessageBoxIcon.Warning, AlvavexMessageBoxButtons.OneButton).ShowDialog();
                    });
                }
            }
            catch (Exception e)
            {
                // Any exception while reviewing or sending is logged, not rethrown, so the sending
                // thread ends normally.
                QuickLogger.LogError("Exception during CommitAndSend: " + e.ToString());
                // The finally block still runs, but the success toast below is skipped.
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns and the exception path. It
                // re-enables the window that CommitAndSendClick disabled and hides the progress
                // mask.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Sent jobs are gathered first and removed afterwards, because removing items
                    // from the collection while enumerating it would throw. Jobs in any other
                    // state stay in the list so the user can retry them.
                    List<JobData> successfulJobs = new List<JobData>();
                    foreach (var job in ViewModel.Jobs)
                    {
                        if (job.State == JobState.SettingsSent)
                        {
                            successfulJobs.Add(job);
                        }
                    }
                    foreach (var job in successfulJobs)
                    {
                        ViewModel.Jobs.Remove(job);
                    }

                    ApplicationGrid.IsEnabled = true;
                    ViewModel.ProcessingJobs = false;
                    ProgressMask.ProgressBarValue = 100;
                    SendingDocumentsGrid.Visibility = System.Windows.Visibility.Hidden;
                });
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Reached only when the try block completes without returning, so the full-success
                // and partial-success paths show the toast.
                Toasty.ShowToast(ToastType.Success, Localization.Manager.Instance.GetLocalizedString("JobsWindowUploadSent"), true);
            });

            QuickLogger.LogInfo("Settings sent successfully");
        }

        /// <summary>
        /// Counts jobs per state. Every JobState value is seeded with 0, so states with no jobs
        /// still appear with a zero count.
        /// </summary>
        private Dictionary<JobState, int> GetJobsState(Collection<JobData> Jobs)
        {
            var stateDictionary = new Dictionary<JobState, int>();
            foreach (var state in (JobState[])Enum.GetValues(typeof(JobState)))
            {
                stateDictionary.Add(state, 0);
            }

            foreach (JobData job in Jobs)
            {
                stateDictionary[job.State]++;
            }

            return stateDictionary;
        }

        private void CommitAndSendClick(object sender, RoutedEventArgs e)
        {
            // The window is locked and ProcessingJobs set before the worker starts; the finally
            // block in CommitAndSend is the only place shown here that undoes both.
            ApplicationGrid.IsEnabled = false;
            ViewModel.ProcessingJobs = true;

            // A new Thread is a foreground thread by default, so the process stays alive until
            // sending ends even if the window closes.
            Thread thread = new Thread(new ThreadStart(CommitAndSend));
            thread.Start();
        }

        private void DragAndDropGridMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AddNewElement();
        }

        private void AddNewElement()
        {
            OpenFileDialog Dialog = new OpenFileDialog();

            // Only .pdf files are offered, and several can be picked at once.
            Dialog.Filter = "PDF (*.pdf)|*.pdf";
            Dialog.Multiselect = true;

            if (Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // FileNames is read after the dialog has closed, and the jobs are added on a pool
                // thread, as with drops.
                Task.Run(() =>
                {
                    foreach (var file in Dialog.FileNames)
                    {
                        JobDataGrid.AddJob(file, false, SettingsManager.Instance.Settings.Duplex);
                    }
                });
            }
        }

        private void DragAndDropGridMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse hover gives the same highlight as a file drag, showing that the area can be
            // clicked to open the dialog.
            DragAndDropGrid.Background = new BrushConverter().ConvertFrom("#FCE8E8") as SolidColorBrush;
            DragAndDropBorder.Stroke = AccentColorBrush;
        }

        private void DragAndDropGridMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DragAndDropGrid.Background = System.Windows.Media.Brushes.Transparent;
            DragAndDropBorder.Stroke = System.Windows.Media.Brushes.LightGray;
        }

        private void JobDataPreview_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click on the preview image opens the preview; clicks elsewhere on the preview
            // control are ignored.
            if (e.OriginalSource is System.Windows.Controls.Image)
            {
                // A fresh GUID-named folder for each preview keeps earlier previews that may still
                // be open in a viewer from clashing with the new file.
                string path = Path.Combine(Path.GetTempPath(), "ALVAVEX fairBrieft", Guid.NewGuid().ToString());
                Directory.CreateDirectory(path);
                string tempFolderPath = path;
                path += "\\preview.pdf";

                // The main document and each appended page's document are escaped and joined with
                // ';' into the single input string PdfModule takes.
                string inputFiles = PdfModule.EscapeInputFilename(ViewModel.SelectedPath);
                foreach (var page in ViewModel.SelectedAppendPages)
                {
                    inputFiles += ";" + PdfModule.EscapeInputFilename(page.Document);
                }

                using (PdfModule pdf = new PdfModule(inputFiles, SettingsManager.LicenseCompany, SettingsManager.LicenseKey, null, false))
                {
                    pdf.SetProperty(AlvavexProperty.MergePdfAConform, "1");

                    // With partial document alignment on, the three join properties are set
                    // together for the merge.
                    if (ViewModel.SelectedPartialDocumentAlignment)
                    {
                        pdf.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                        pdf.SetProperty(AlvavexProperty.InsertEmptyPageOmitLast, "1");
                        pdf.SetProperty(AlvavexProperty.JoinHistory, "1");
                    }

                    // Without any shapes, an empty list "[]" is passed, so the merged file is
                    // still written.
                    pdf.PlotShapesToFile(String.IsNullOrWhiteSpace(ViewModel.SelectedDrawShapes) ? "[]" : ViewModel.SelectedDrawShapes, path);
                }

                if (File.Exists(path))
                {
                    // Process.Start on a file path opens it with the associated application. The
                    // folder is handed to FileUtils.DeleteFolderOnRestart instead of being deleted
                    // here, because the viewer may still hold the file open.
                    Process.Start(path);
                    FileUtils.DeleteFolderOnRestart(tempFolderPath);
                }
            }
        }

        //##################################################################
        // window management
        //##################################################################

        private void MainWindowSourceInitialized(object sender, System.EventArgs e)
        {
            // The HwndSource exists only once the source is initialized, so the hook is added here
            // rather than in the constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Starts unhandled, so WPF keeps processing every message this hook does not claim.
            handled = false;

            try
            {
                // The WinForms Message wrapper is used for its GetLParam marshaling of the
                // copy-data structure.
                Message msgObj = Message.Create(hwnd, msg, wParam, lParam);
                switch (msgObj.Msg)
                {
                    // WM_ENTERSIZEMOVE
                    case 0x0231:
                        IsBeingMoveSized = true;
                        break;

                    // WM_EXITSIZEMOVE
                    case 0x0232:
                        IsBeingMoveSized = false;
                        break;

                    // WM_ACTIVATE
                    case 0x0008:

                        // During a move or resize of a window that is still open, activation is
                        // forced and the message is claimed. Otherwise 1 is returned with handled
                        // still false, so WPF processing goes on as usual.
                        if (IsBeingMoveSized && !IsClosed)
                        {
                            Activate();
                            handled = true;
                        }
                        else
                        {
                            return new IntPtr(1);
                        }
                        break;

                    case AlvavexConstants.WM_COPYDATA:
                        QuickLogger.LogInfo("WM_COPYDATA received");
                        var copyData = (User32Utils.COPYDATASTRUCT)msgObj.GetLParam(typeof(User32Utils.COPYDATASTRUCT));
                        // We need to check the data type on COPYDATASTRUCT for identifying the received data. In this case I'm using an arbitrary number (3408460623650551)

                        if (copyData.dwData == new IntPtr(3408460623650551L))
                        {
                            // Then I'm getting the data and casting it in a string
                            string args = Marshal.PtrToStringUni(copyData.lpData);

                            // The received text is split on '|' and parsed. Plain arguments become
                            // file paths, switches set flags and named parameters fill values; the
                            // proxy parameters are accepted and ignored.
                            List<string> Files = new List<string>();
                            bool DeleteAfterUsage = false;
                            bool DontBringToFront = false;
                            bool UseDuplex = SettingsManager.Instance.Settings.Duplex;
                            string PrintType = "";

                            ParametersParser Parser = new ParametersParser((Arg) =>
                            {
                                Files.Add(Arg);
                            });

                            Parser.RegisterSwitch("DeleteAfterUsage", () =>
                            {
                                DeleteAfterUsage = true;
                            });

                            Parser.RegisterSwitch("DontBringToFront", () =>
                            {
                                DontBringToFront = true;
                            });

                            Parser.RegisterParameter("PrintType", (Arg) =>
                            {
                                // Lowercased, so the duplex comparison below ignores case.
                                PrintType = Arg.ToLower();
                            }, false);

                            // Proxy parameters are not needed here, just parse and discard them.
                            Parser.RegisterParameter("ProxyHost", (Sink) =>
                            {
                            }, false);

                            Parser.RegisterParameter("ProxyType", (Sink) =>
                            {
                            }, false);

                            Parser.RegisterParameter("ProxyPort", (Sink) =>
                            {
                            }, false);

                            Parser.RegisterParameter("ProxyUsername", (Sink) =>
                            {
                            }, true);

                            Parser.RegisterParameter("ProxyPassword", (Sink) =>
                            {
                            }, true);

                            Parser.RegisterParameter("ProxiedFiles", (Arg) =>
                            {
                                // The named file holds more paths separated by '|'. It is read and
                                // then deleted; a path that does not exist is skipped without any
                                // log entry.
                                if (File.Exists(Arg))
                                {
                                    Files.AddRange(File.ReadAllText(Arg).Split('|'));
                                    File.Delete(Arg);
                                }
                            }, false);

                            Parser.Parse(args.Split('|'));

                            QuickLogger.LogInfo(string.Format("{0} files found on WM_COPYDATA message, processing...", Files.Count));

                            if (SettingsManager.Instance.Settings.UseBrewerPrintSettings)
                            {
                                // When this setting is on, the sender's PrintType overrides the
                                // stored duplex setting. A missing PrintType leaves "" and means
                                // simplex.
                                UseDuplex = PrintType == "duplex";
                            }

                            // Jobs are added on a pool thread, so the hook returns without waiting
                            // for them. Files that no longer exist are skipped.
                            Task.Run(() =>
                            {
                                foreach (var file in Files)
                                {
                                    if (File.Exists(file))
                                    {
                                        JobDataGrid.AddJob(file, DeleteAfterUsage, UseDuplex);
                                    }
                                }
                            });

                            if (!DontBringToFront)
                            {
                                BringToFront();
                            }

                            handled = true;
                            // Claims the message and returns 1 to the sender. Only this branch
                            // returns 1 for WM_COPYDATA; every other path ends with zero.
                            return new IntPtr(1);
                        }
                        else
                        {
                            QuickLogger.LogWarning(string.Format("Invalid dwData {0}, message skipped", copyData.dwData));
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling a message is logged and swallowed, so it never leaves
                // the hook; zero is returned.
                QuickLogger.LogError(string.Format("WndProc error catched: {0}", ex));
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Acts only when the window is inactive. Topmost raises it above other windows, and
        /// StealFocus clears Topmost again on the next activation, so it does not stay on top.
        /// </summary>
        public void BringToFront()
        {
            if (this.IsActive == false)
            {
                this.Topmost = true;
                this.Activated += new EventHandler(StealFocus);
                this.Activate();
                User32Utils.ShowWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle, 9 /* SW_RESTORE */);
                User32Utils.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            }
        }

        void StealFocus(object sender, EventArgs e)
        {
            this.Topmost = false;
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler added in BringToFront and it runs only once.
            this.Activated -= new EventHandler(StealFocus);
        }

        private void WindowInitialized(object sender, EventArgs e)
        {
            // The window is topmost only until its content first renders, so it opens in front of
            // other windows.
            this.Topmost = true;
        }

        private void WindowContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        //##################################################################
        // utils
        //##################################################################
        private void PrivacyClick(object sender, RoutedEventArgs e)
        {
            LaunchWeb("privacy");
        }

        private void FAQClick(object sender, RoutedEventArgs e)
        {
            LaunchWeb("faq");
        }

        private void LegalClick(object sender, RoutedEventArgs e)
        {
            LaunchWeb("legal");
        }

        private void AboutClick(object sender, RoutedEventArgs e)
        {
            LaunchWeb("about");
        }

        private void LaunchWeb(string token)
        {
            // A blank token opens nothing. Otherwise the token and the current language setting
            // are added to the query string, and Process.Start opens the URL in the default
            // browser.
            if (!String.IsNullOrWhiteSpace(token))
            {
                Process.Start("https://update.alvavex.example/fairbrieft/redirect.php?page=" + token + "&lang=" + SettingsManager.Instance.Settings.Language);
            }
        }
    }
}
