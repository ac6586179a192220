/*
 * Backs a modal that pages through the news for the current version. Its view model is built from
 * those pages and set as the data context before the markup loads, so bindings find it at once.
 * Closing clears IsOpen and can record that this version's news was seen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;
using static FairbrieftClient.UI.SettingsManager;

namespace FairbrieftClient.UI.News
{
    public partial class NewsModal : UserControl
    {
        private NewsModalViewModel VM;

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(NewsModal));
        public bool IsOpen
        {
            get
            {
                return (bool)GetValue(IsOpenProperty);
            }
            set
            {
                SetValue(IsOpenProperty, value);
            }
        }

        public NewsModal()
        {
            VM = new NewsModalViewModel(Version.GetCurrentVersionPages());
            DataContext = VM;
            InitializeComponent();
        }

        private void CrossMouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close()
        {
            // Only a checked box records the current version; an unchecked or indeterminate box
            // does not. The version is recorded only when the stored setting is neither the ALWAYS
            // nor the NEVER marker, and those two are left untouched.
            if (StopNews.IsChecked == true && Instance.Settings.Version != NewsVersions.ALWAYS && Instance.Settings.Version != NewsVersions.NEVER)
            {
                SettingsManager.Instance.Settings.Version = Version.Current;
            }
            IsOpen = false;
        }

        private void MoreInfoClick(object sender, RoutedEventArgs e)
        {
            // A page that implements IMoreInfoLink supplies its own address to Process.Start. Any
            // other page opens a fixed vendor page instead.
            if (VM.CurrentPage is IMoreInfoLink)
            {
                Process.Start(((IMoreInfoLink)VM.CurrentPage).GetLink());
            }
            else
            {
                Process.Start("https://www.printvendor.example/");
            }
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            // On the last page Next closes the modal. For example, with three pages, index 2
            // equals 3 - 1, so the modal closes.
            if (VM.CurrentPageIndex == VM.Pages.Count - 1)
            {
                Close();
            }
            else
            {
                VM.CurrentPageIndex++;
            }
        }

        private void NextMouseUp(object sender, MouseButtonEventArgs e)
        {
            VM.CurrentPageIndex++;
        }

        private void BackMouseUp(object sender, MouseButtonEventArgs e)
        {
            VM.CurrentPageIndex--;
        }
    }
}
