/*
 * Code-behind for the job list. It turns dropped PDF files into jobs, deletes selected jobs after
 * a confirmation dialog, retries failed jobs and builds the end-attachment menu. Adding jobs goes
 * through one static semaphore, so only one file is checked and possibly decrypted at a time, even
 * though drops start on worker threads. An encrypted PDF triggers a password dialog loop and is
 * then decrypted into its own temporary folder, and the job keeps both paths. All handlers expect
 * DataContext to be a JobsWindowViewModel. Any change to its Jobs collection or to job attachments
 * is marshalled onto the UI thread through the dispatcher.
 */
using FairbrieftClient.UI.Localization;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace FairbrieftClient.UI
{
    /// <summary>
    /// Interaction logic for JobGrid.xaml
    /// </summary>
    public partial class JobGrid : UserControl
    {
        #region Private Data

        /// <summary>
        /// To not lead to crashes when deleting temporary directories during their use.
        /// </summary>
        private static SemaphoreSlim ProcessingSemaphore = new SemaphoreSlim(1, 1);

        #endregion Private Data

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public JobGrid()
        {
            InitializeComponent();
            // Any property change on the shared manager refreshes the grid's default collection
            // view, so sorting and row bindings are re-evaluated.
            Manager.Instance.PropertyChanged += new PropertyChangedEventHandler((Sender, Args) =>
            {
                // ItemsSource is null until the binding has applied. GetDefaultView is only asked
                // for a view once a source exists.
                if (JobDataGrid.ItemsSource != null)
                {
                    CollectionViewSource.GetDefaultView(JobDataGrid.ItemsSource).Refresh();
                }
            });
        }

        #endregion Constructor

        #region Private Functions

        /// <summary>
        /// Scroll to last job when a new one gets added
        /// </summary>
        private void AutoScroll()
        {
            // With an empty grid there is no last item, so nothing is scrolled.
            if (JobDataGrid.Items.Count > 0)
            {
                JobDataGrid.ScrollIntoView(JobDataGrid.Items.GetItemAt(JobDataGrid.Items.Count - 1));
            }
        }

        /// <summary>
        /// Add a file for processing
        /// </summary>
        /// <param name="FilePath">Path to file</param>
        /// <param name="DeleteAfterUsage">If file was temporary</param>
        public async void AddJob(string FilePath, bool DeleteAfterUsage, bool Duplex)
        {
            // The semaphore has a count of one and is held across every await, including the
            // password dialog. A second call waits until the first job is fully added or rejected.
            await ProcessingSemaphore.WaitAsync();
            try
            {
                QuickLogger.LogInfo($"Adding file (tmp={DeleteAfterUsage}): {FilePath}");
                // The extension is lowercased before the check, so "A.PDF" is accepted. Files with
                // any other extension are ignored, and the semaphore is still released in finally.
                string Extension = Path.GetExtension(FilePath).ToLower();
                if (Extension == ".pdf")
                {
                    // Allow only one job per file
                    JobsWindowViewModel ViewModel = null;
                    bool IsAlreadyPresent = false;
                    // AddJob is called from worker threads, so DataContext and the Jobs collection
                    // are read inside a synchronous dispatcher call.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ViewModel = (JobsWindowViewModel)DataContext;
                        // The duplicate test is an ordinal string comparison. "C:\a.pdf" and
                        // "c:\A.pdf" therefore count as different files.
                        IsAlreadyPresent = ViewModel.Jobs.Any(J => J.Path == FilePath);
                    });
                    if (IsAlreadyPresent)
                    {
                        return;
                    }

                    // For encrypted files
                    string LC = SettingsManager.LicenseCompany;
                    string LK = SettingsManager.LicenseKey;
                    string SourceFile = null;
                    string EscapedInput = Alvavex.Wrappers.PdfModule.EscapeInputFilename(FilePath);
                    // Only encrypted files go through the password prompt and decryption. For
                    // other files SourceFile stays null and the job uses the given path directly.
                    if (Alvavex.Wrappers.PdfModule.TestFileEncrypted(EscapedInput, LC, LK))
                    {
                        // The original path is kept as SourceFile, and FilePath is replaced by the
                        // decrypted temporary copy.
                        SourceFile = FilePath;
                        FilePath = await ProcessEncryptedFile(Path.GetFileName(FilePath), EscapedInput, LC, LK, Duplex);
                        // Null means the user cancelled the password dialog, so no job is added.
                        if (FilePath == null)
                        {
                            return;
                        }
                    }

                    // Finally add the job if we were not aborted
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The job receives a delegate rather than the current value, so it reads
                        // ValidLogin whenever it asks.
                        ViewModel.Jobs.Add(new JobData(FilePath, DeleteAfterUsage, Duplex, SourceFile, () => ViewModel.ValidLogin));
                        AutoScroll();
                    });
                }
            }
            finally
            {
                ProcessingSemaphore.Release();
            }
        }

        /// <summary>
        /// Prompt user for the correct password for encrypted PDF file.
        /// Duplicate files if requested.
        /// </summary>
        /// <param name="Name">Original filename</param>
        /// <param name="EscapedInput">Escaped filename</param>
        /// <param name="LC">Name of licensee</param>
        /// <param name="LK">License key</param>
        /// <param name="Duplex">If duplicate is requested</param>
        /// <returns>Source of duplicated file is requested and not canceled</returns>
        private async Task<string> ProcessEncryptedFile(string Name, string EscapedInput, string LC, string LK, bool Duplex)
        {
            // Determine password
            string FilePassword = null;
            bool Canceled = false;
            // Invoke with an async lambda returns the lambda's Task. Awaiting it waits until the
            // whole dialog loop has finished on the UI thread.
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                MetroWindow ParentWindow = Window.GetWindow(this) as MetroWindow;
                // After the first attempt the prompt changes from the "file encrypted" text to the
                // "wrong password" text.
                bool RepeatPassword = false;
                LoginDialogData Result = null;
                // The loop has no attempt limit. It ends only on a correct password or on cancel.
                while (true)
                {
                    Result = await DialogManager.ShowLoginAsync(ParentWindow,
                        RepeatPassword == false ?
                        @"""" + Name + @""" " + Manager.Instance.GetLocalizedString("JobGridFileEncrypted") :
                        Manager.Instance.GetLocalizedString("JobGridWrongPassword") + @" """ + Name + @"""",
                        Manager.Instance.GetLocalizedString("JobGridEnterPassword"),
                        new LoginDialogSettings
                        {
                            ShouldHideUsername = true,
                            AffirmativeButtonText = "OK",
                            EnablePasswordPreview = true,
                            PasswordWatermark = "",
                            NegativeButtonVisibility = Visibility.Visible,
                            NegativeButtonText = Manager.Instance.GetLocalizedString("GlobalCancel"),
                        });
                    // ShowLoginAsync yields null when the negative (cancel) button is used.
                    if (Result == null)
                    {
                        Canceled = true;
                        break;
                    }
                    else if (RepeatPassword == false)
                    {
                        RepeatPassword = true;
                    }
                    if (Alvavex.Wrappers.PdfModule.TestFilePassword(EscapedInput, Result.Password, LC, LK))
                    {
                        break;
                    }
                }
                // FilePassword is set only after a password has passed the test.
                if (Canceled == false)
                {
                    FilePassword = Result.Password;
                }
            });
            if (Canceled)
            {
                return null;
            }

            // Create file
            string TempDir = Path.Combine(Path.GetTempPath(), "ALVAVEX fairBrieft", Guid.NewGuid().ToString());
            Directory.CreateDirectory(TempDir);
            string DecryptedPath = Path.Combine(TempDir, Name);
            // The last argument is true only when the job is duplex and partial document alignment
            // is enabled in settings.
            Alvavex.Wrappers.PdfModule.DecryptToFile(EscapedInput, DecryptedPath, FilePassword,
                LC, LK, Duplex && SettingsManager.Instance.Settings.PartialDocumentAlignment);
            return DecryptedPath;
        }

        /// <summary>
        /// Prompt user to remove selected elements
        /// </summary>
        /// <returns>If removal was successfull</returns>
        private bool DeleteSelected()
        {
            // With nothing selected no dialog is shown, and the call counts as a success.
            if (JobDataGrid.SelectedItems.Count == 0)
            {
                return true;
            }
            JobsWindowViewModel ViewModel = (JobsWindowViewModel)DataContext;
            // The constructor flag is true when more than one row is selected.
            RemoveDialog Dlg = new RemoveDialog(JobDataGrid.SelectedItems.Count > 1)
            {
                Owner = Application.Current.MainWindow,
            };
            Dlg.ShowDialog();
            if (Dlg.RemoveSelected)
            {
                // Calculate which jobs are affected
                int Min = int.MaxValue;
                int Max = int.MinValue;
                List<JobData> RemoveUs = new List<JobData>();
                foreach (JobData j in JobDataGrid.SelectedItems)
                {
                    int JobIndex = ViewModel.Jobs.IndexOf(j);
                    if (JobIndex < Min)
                    {
                        Min = JobIndex;
                    }
                    if (JobIndex > Max)
                    {
                        Max = JobIndex;
                    }
                    RemoveUs.Add(j);
                }

                // Emulate WPF behaviour that when a user deletes a row the next row gets selected
                Min--;
                int NewCount = ViewModel.Jobs.Count - RemoveUs.Count;
                if (Min >= 0 && Min < NewCount)
                {
                    ViewModel.SelectedJob = ViewModel.Jobs[Min];
                }
                else if (Min < 0 && NewCount > 0)
                {
                    Max++;
                    if (Max >= 0 && Max < NewCount)
                    {
                        ViewModel.SelectedJob = ViewModel.Jobs[Max];
                    }
                    else
                    {
                        // NewCount is above zero here, so at least one job is outside the
                        // selection.
                        ViewModel.SelectedJob = (from J in ViewModel.Jobs
                                                 where !JobDataGrid.SelectedItems.Contains(J)
                                                 select J).First();
                    }
                }

                // Removal runs on a worker task. Each job's stop is started, the job is removed
                // from Jobs on the UI thread, and the task then waits for all stops.
                // DeleteSelected returns true before this finishes.
                Task.Run(() =>
                {
                    List<Task> StopProcessing = new List<Task>();
                    foreach (JobData Job in RemoveUs)
                    {
                        QuickLogger.LogInfo($"Remove job: {Job.Path}");
                        StopProcessing.Add(Job.StopProcessing());
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ViewModel.Jobs.Remove(Job);
                        });
                    }
                    Task.WaitAll(StopProcessing.ToArray());
                });
                GC.Collect();
                return true;
            }
            // The user declined, so the jobs and the selection are left unchanged.
            return false;
        }

        /// <summary>
        /// Process dropping of files into the joblist
        /// </summary>
        private void JobGridDrop(object sender, DragEventArgs e)
        {
            // Drops that carry no file list are ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // The drag data is read here, on the UI thread, while the drop is handled. The loop
                // runs on a worker thread. Each AddJob then queues on ProcessingSemaphore, so files
                // are added one after another.
                var Files = (string[])e.Data.GetData(DataFormats.FileDrop);
                Task.Run(() =>
                {
                    foreach (string FilePath in Files)
                    {
                        // AddJob is async void, so this loop does not wait for it. The Duplex
                        // setting is read once for each file when its call is made.
                        AddJob(FilePath, false, SettingsManager.Instance.Settings.Duplex);
                    }
                });
            }
        }

        /// <summary>
        /// Rightclick -> Delete
        /// </summary>
        private void DeleteJobClick(object sender, RoutedEventArgs e)
        {
            DeleteSelected();
        }

        private void JobContextMenuUnload(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rightclick -> Retry
        /// </summary>
        private void RetryClick(object sender, RoutedEventArgs e)
        {
            // Only jobs in CannotUpload or CannotSendSettings are retried. Their state is reset
            // before the background task starts, and jobs in any other state are skipped.
            foreach (JobData Job in JobDataGrid.SelectedItems)
            {
                if (Job.State == JobState.CannotUpload)
                {
                    Job.State = JobState.AwaitingUpload;
                    Task.Run(() =>
                    {
                        // The foreach variable is fresh on each iteration, so each task works on
                        // its own job.
                        Job.Upload();
                    });
                }
                else if (Job.State == JobState.CannotSendSettings)
                {
                    Job.State = JobState.AwaitingSettingsSend;
                    Task.Run(() =>
                    {
                        Job.SendSettings();
                    });
                }
            }
        }

        /// <summary>
        /// Display the number of selected jobs in the grids wiew model at the bottom status bar.
        /// </summary>
        private void JobDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((JobsWindowViewModel)(sender as DataGrid).DataContext).SelectedCount = (sender as DataGrid).SelectedItems.Count;
        }

        /// <summary>
        /// Job grid key handler
        /// </summary>
        private void JobDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is DataGrid Grid)
            {
                try
                {
                    // Emulate default behavior but with prompt
                    if (e.Key == Key.Delete && Grid.SelectedIndex != -1 && (Grid.ItemContainerGenerator.ContainerFromIndex(Grid.SelectedIndex) as DataGridRow)?.IsEditing != true)
                    {
                        // Marking the key handled keeps the DataGrid's own delete from removing
                        // rows without the prompt.
                        e.Handled = true;
                        DeleteSelected();
                    }
                } catch
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Job details pane is clicked into, sync selected item.
        /// </summary>
        private void DetailsMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && sender is FrameworkElement Element)
            {
                JobsWindowViewModel ViewModel = (JobsWindowViewModel)DataContext;
                JobData NewJob = Element.DataContext as JobData;
                // The selection is only assigned when the clicked job is not already selected.
                if (NewJob != null && NewJob != ViewModel.SelectedJob)
                {
                    ViewModel.SelectedJob = NewJob;
                }
            }
        }

        /// <summary>
        /// Attachment pane: Add button is clicked
        /// </summary>
        private void AddEndAttachmentClick(object sender, RoutedEventArgs e)
        {
            // The context menu is rebuilt on every click from the current settings, so its earlier
            // items are cleared first.
            if (sender != null && sender is Button Element && Element.DataContext is JobData TheContext)
            {
                // Add dropdown menu under button
                int i = 0;
                Element.ContextMenu.IsEnabled = true;
                Element.ContextMenu.PlacementTarget = Element;
                Element.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                Element.ContextMenu.Items.Clear();
                // Paths that no longer exist are skipped without counting toward
                // MaxEndAttachments. With a maximum of 3 and the list [missing, b, c, d, e], the
                // menu shows b, c and d.
                foreach (string EndAttachment in SettingsManager.Instance.Settings.EndAttachments)
                {
                    if (File.Exists(EndAttachment))
                    {
                        MenuItem Item = new MenuItem
                        {
                            Header = Path.GetFileName(EndAttachment),
                            ToolTip = EndAttachment
                        };
                        // The handler captures this iteration's path and the clicked job.
                        Item.Click += new RoutedEventHandler((a, b) =>
                        {
                            AddEndAttachment(TheContext, EndAttachment);
                        });
                        Element.ContextMenu.Items.Add(Item);
                        if (++i >= SettingsManager.Instance.Settings.MaxEndAttachments)
                        {
                            break;
                        }
                    }
                }
                // The separator depends on the stored list, not on the files shown, so it appears
                // even when none of the stored files exist.
                if (SettingsManager.Instance.Settings.EndAttachments.Count > 0)
                {
                    Element.ContextMenu.Items.Add(new Separator());
                }

                MenuItem AddItem = new MenuItem
                {
                    Header = Manager.Instance.GetLocalizedString("JobGridAddAttachment")
                };
                AddItem.Click += new RoutedEventHandler((a, b) =>
                {
                    // Only PDF files that exist can be picked.
                    OpenFileDialog OpenDlg = new OpenFileDialog
                    {
                        CheckFileExists = true,
                        Filter = "PDF (*.pdf)|*.pdf",
                    };
                    if (OpenDlg.ShowDialog() == true)
                    {
                        AddEndAttachment(TheContext, OpenDlg.FileName);
                    }
                });
                Element.ContextMenu.Items.Add(AddItem);
                Element.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Attachment pane: Attachment is chosen, process PDF file (asynchronously)
        /// </summary>
        private void AddEndAttachment(JobData Job, string Attachment)
        {
            // The processing flag is set before the worker starts and is cleared in finally, also
            // after the error path.
            Job.ProcessingAttachment = true;
            // Removing then inserting at the front keeps the list in most-recently-used order
            // without duplicates. Choosing c from [a, b, c] gives [c, a, b], and a new path is
            // simply placed first.
            SettingsManager.Instance.Settings.EndAttachments.Remove(Attachment);
            SettingsManager.Instance.Settings.EndAttachments.Insert(0, Attachment);
            Task.Run(() =>
            {
                try
                {
                    // Building the AttachmentDocument runs on the worker thread. A failure is
                    // reported through Error rather than thrown.
                    AttachmentDocument Document = new AttachmentDocument(Attachment, Job.Duplex);
                    if (Document.Error)
                    {
                        MetroWindow ParentWindow = null;
                        // The async lambda's Task is not awaited, so the worker returns without
                        // waiting for the error dialog to close.
                        Application.Current.Dispatcher.Invoke(async () =>
                        {
                            ParentWindow = Window.GetWindow(this) as MetroWindow;
                            await DialogManager.ShowMessageAsync(ParentWindow, Manager.Instance.GetLocalizedString("GlobalError"), Manager.Instance.GetLocalizedString("JobGridAttachmentError"));
                        });
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(() => {
                        // The document is added through the dispatcher, so the attachment
                        // collection is only changed on the UI thread.
                        Job.EndAttachments.Add(Document);
                    });
                }
                finally
                {
                    Job.ProcessingAttachment = false;
                }
            });
        }

        /// <summary>
        /// Attachment pane: Deletiion of attachment is requested
        /// </summary>
        private void DeleteAttachment(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is FrameworkElement Element)
            {
                // Retrieve attachment
                if (Element.DataContext is AttachmentDocument Document)
                {
                    // Retrieve job
                    if (Element.Tag is JobData Job)
                    {
                        Job.EndAttachments.Remove(Document);
                    }
                }
            }
        }

        /// <summary>
        /// Attachment pane: Open document
        /// </summary>
        private void AttachmentMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && sender is FrameworkElement Element && Element.DataContext is AttachmentDocument Document)
            {
                // When fonts were replaced, the processed Document path is opened. Otherwise the
                // Original file is opened. Either way the file opens in the system's associated
                // application.
                if (Document.FontsReplaced)
                {
                    System.Diagnostics.Process.Start(Document.Document);
                }
                else
                {
                    System.Diagnostics.Process.Start(Document.Original);
                }

            }
        }

        #endregion Private Functions

        #region Not Quite Private Functions

        /// <summary>
        /// Preview trash can delete button is clicked
        /// </summary>
        private void DeletePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the mouse event handled stops it from routing further after the delete
            // prompt.
            e.Handled = true; // See DeleteClick
            DeleteSelected();
        }

        /// <summary>
        /// List delete button is clicked
        /// </summary>
        private void DeleteClick(object sender, MouseButtonEventArgs e)
        {
            DeleteSelected();
        }

        #endregion Not Quite Private Functions
    }
}
