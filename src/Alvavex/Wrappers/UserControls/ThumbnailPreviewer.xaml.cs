/*
 * Renders one page of a letter at a time from a PDF rebuilt whenever any of its four inputs
 * changes. Changes only request a build. Requests are queued at background priority and merged, so
 * a burst of property or attachment changes produces one BuildPreview. BuildPreview merges the
 * files, draws the shapes into a temp PDF and counts its pages. ShowPage clamps the current page,
 * renders it at the control's size and enables the navigation buttons, and the page buttons move
 * CurrentPage and render again.
 */
using FairbrieftClient.UI;
using FairbrieftClient.Utils;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Alvavex.Wrappers.UserControls
{
    /// <summary>
    /// Shows a letter page by page as it is sent: the file at Path merged with AppendPages, blank
    /// pages inserted by PartialDocumentAlignment, and the DrawShapes mask violations drawn on it.
    /// </summary>
    public partial class ThumbnailPreviewer : UserControl
    {
        /// <summary>
        /// Fixed path in the temp folder, overwritten by every build and read back by every render.
        /// </summary>
        private readonly string PreviewFile = System.IO.Path.Combine(FileUtils.GetFairbrieftTempFolder(), "preview.pdf");
        /// <summary>
        /// One-based; ShowPage keeps it between 1 and PageCount.
        /// </summary>
        private int CurrentPage = 1;
        private int PageCount = 0;
        /// <summary>
        /// True while a build is queued but has not yet run; further requests are dropped
        /// meanwhile.
        /// </summary>
        private bool BuildPending = false;

        public ThumbnailPreviewer()
        {
            InitializeComponent();
            // With PageCount still 0, this only clears the image, hides the page label and
            // disables both buttons.
            ShowPage();
        }

        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(ThumbnailPreviewer),
            new PropertyMetadata(null, InputChanged));
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public static readonly DependencyProperty AppendPagesProperty = DependencyProperty.Register("AppendPages", typeof(ObservableCollection<AttachmentDocument>), typeof(ThumbnailPreviewer),
            new PropertyMetadata(null, InputChanged));
        public ObservableCollection<AttachmentDocument> AppendPages
        {
            get { return (ObservableCollection<AttachmentDocument>)GetValue(AppendPagesProperty); }
            set { SetValue(AppendPagesProperty, value); }
        }

        public static readonly DependencyProperty PartialDocumentAlignmentProperty = DependencyProperty.Register("PartialDocumentAlignment", typeof(bool), typeof(ThumbnailPreviewer),
            new PropertyMetadata(false, InputChanged));
        public bool PartialDocumentAlignment
        {
            get { return (bool)GetValue(PartialDocumentAlignmentProperty); }
            set { SetValue(PartialDocumentAlignmentProperty, value); }
        }

        public static readonly DependencyProperty DrawShapesProperty = DependencyProperty.Register("DrawShapes", typeof(string), typeof(ThumbnailPreviewer),
            new PropertyMetadata(null, InputChanged));
        public string DrawShapes
        {
            get { return (string)GetValue(DrawShapesProperty); }
            set { SetValue(DrawShapesProperty, value); }
        }

        /// <summary>
        /// Another letter starts at its first page. Attachments added to or removed from the shown
        /// letter rebuild the preview too. The values of a new selection arrive one by one, so the
        /// preview is built once after all of them.
        /// </summary>
        private static void InputChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs Args)
        {
            ThumbnailPreviewer Previewer = (ThumbnailPreviewer)Sender;
            // All four properties share this handler. Only AppendPages can hold a collection,
            // since string and bool values never match these type tests.
            if (Args.OldValue is INotifyCollectionChanged OldPages)
            {
                OldPages.CollectionChanged -= Previewer.AppendPagesChanged;
            }
            if (Args.NewValue is INotifyCollectionChanged NewPages)
            {
                NewPages.CollectionChanged += Previewer.AppendPagesChanged;
            }
            // Only a new Path goes back to page 1; attachment, alignment or shape changes keep the
            // current page, which ShowPage clamps later.
            if (Args.Property == PathProperty)
            {
                Previewer.CurrentPage = 1;
            }
            Previewer.RequestPreview();
        }

        private void AppendPagesChanged(object Sender, NotifyCollectionChangedEventArgs Args)
        {
            RequestPreview();
        }

        private void RequestPreview()
        {
            if (!BuildPending)
            {
                BuildPending = true;
                // Background priority runs after the dispatcher's pending higher-priority work. If
                // a selection sets Path, AppendPages and DrawShapes in a row, three requests lead
                // to one build.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Cleared before building, so a change made during or after the build queues a
                    // new one.
                    BuildPending = false;
                    BuildPreview();
                }));
            }
        }

        /// <summary>
        /// Writes the merged letter with its shapes to PreviewFile, the same way the full view
        /// opened by a click on the preview is made, and counts its pages.
        /// </summary>
        private void BuildPreview()
        {
            // Reset first, so an empty Path or any failure below leaves zero pages and ShowPage
            // shows nothing.
            PageCount = 0;
            try
            {
                if (!String.IsNullOrEmpty(Path))
                {
                    // Inputs are joined with ';', each escaped on its own: the letter first, then
                    // the attachments in collection order.
                    string InputFiles = PdfModule.EscapeInputFilename(Path);
                    if (AppendPages != null)
                    {
                        foreach (AttachmentDocument Page in AppendPages)
                        {
                            InputFiles += ";" + PdfModule.EscapeInputFilename(Page.Document);
                        }
                    }

                    using (PdfModule Pdf = new PdfModule(InputFiles, SettingsManager.LicenseCompany, SettingsManager.LicenseKey, null, false))
                    {
                        Pdf.SetProperty(AlvavexProperty.MergePdfAConform, "1");
                        if (PartialDocumentAlignment)
                        {
                            Pdf.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                            Pdf.SetProperty(AlvavexProperty.InsertEmptyPageOmitLast, "1");
                            Pdf.SetProperty(AlvavexProperty.JoinHistory, "1");
                        }
                        // An empty or blank DrawShapes is sent as "[]", an empty JSON array.
                        Pdf.PlotShapesToFile(String.IsNullOrWhiteSpace(DrawShapes) ? "[]" : DrawShapes, PreviewFile);
                    }

                    // The written file is opened again only to count its pages; PageCount is set
                    // last, so a failure in either step leaves it at 0.
                    using (PdfModule Pdf = new PdfModule(PdfModule.EscapeInputFilename(PreviewFile), SettingsManager.LicenseCompany, SettingsManager.LicenseKey))
                    {
                        PageCount = Pdf.GetPageCount();
                    }
                }
            }
            catch (Exception e)
            {
                // After logging, control falls through to ShowPage, which shows the empty state.
                QuickLogger.LogError($"Cannot build preview of \"{Path}\": {e}");
            }
            ShowPage();
        }

        private void ShowPage()
        {
            // With PageCount 0, Min gives 0 and Max lifts it to 1. With CurrentPage 7 and
            // PageCount 4 the result is 4.
            CurrentPage = Math.Max(1, Math.Min(CurrentPage, PageCount));
            PreviewImage.Source = null;
            PageLabel.Visibility = Visibility.Hidden;
            if (PageCount > 0)
            {
                try
                {
                    using (PdfModule Pdf = new PdfModule(PdfModule.EscapeInputFilename(PreviewFile), SettingsManager.LicenseCompany, SettingsManager.LicenseKey, "", false))
                    {
                        // Renders at the control's current size in pixels; the casts truncate
                        // fractional sizes.
                        PreviewImage.Source = Pdf.RenderAsBitmapImage(CurrentPage, (uint)ActualWidth, (uint)ActualHeight);
                    }
                    PageNumber.Text = CurrentPage.ToString();
                    PageTotal.Text = PageCount.ToString();
                    PageLabel.Visibility = Visibility.Visible;
                }
                catch (Exception e)
                {
                    QuickLogger.LogError($"Cannot render preview page {CurrentPage}: {e}");
                }
            }
            // With one page or none, both buttons end up disabled, since CurrentPage is 1 and not
            // below PageCount.
            PreviewPreviousPage.IsEnabled = CurrentPage > 1;
            PreviewNextPage.IsEnabled = CurrentPage < PageCount;
        }

        /// <summary>
        /// The bounds are checked here as well, because the window raises Click on the buttons
        /// for the arrow keys even while they are disabled.
        /// </summary>
        private void PreviousPageClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                ShowPage();
            }
        }

        private void NextPageClick(object sender, RoutedEventArgs e)
        {
            if (CurrentPage < PageCount)
            {
                CurrentPage++;
                ShowPage();
            }
        }
    }
}
