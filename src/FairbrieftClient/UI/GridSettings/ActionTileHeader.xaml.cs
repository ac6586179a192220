/*
 * Header control that applies one edit to every job in the bound Jobs collection at once.
 * ExecuteChange runs a delegate over each JobData in parallel. The description button uses it to
 * copy the popup's text into all jobs, then closes the popup through CloseHeaderPopup.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.ComponentModel;
using Alvavex.Wrappers;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Logique d'interaction pour ActionTileHeader.xaml
    /// </summary>
    public partial class ActionTileHeader : UserControl, INotifyPropertyChanged
    {
        [Bindable(true)]
        public static readonly DependencyProperty JobsProperty = DependencyProperty.Register("Jobs", typeof(ObservableCollection<JobData>), typeof(ActionTileHeader));
        public ObservableCollection<JobData> Jobs
        {
            get { return (ObservableCollection<JobData>)GetValue(JobsProperty); }
            set { SetValue(JobsProperty, value); }
        }
        
        public ActionTileHeader()
        {
            InitializeComponent();
            // The close action is fixed here because the named elements only exist after
            // InitializeComponent; closing means unchecking PopupButton.
            CloseHeaderPopup = () =>
            {
                this.PopupButton.IsChecked = false;
            };
        }

        public void ExecuteChange(Action<JobData> ChangeFunc)
        {
            // Delegates run on pool threads in no set order, and the call returns once all of them
            // have finished. A null Jobs makes Parallel.ForEach throw ArgumentNullException.
            Parallel.ForEach(Jobs, (J) =>
            {
                ChangeFunc(J);
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyAllPropertiesHaveChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        private void Popup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the press as handled so it stops bubbling up to the elements above the popup.
            e.Handled = true;
        }

        /// <summary>
        /// Gives every letter the description typed in the popup, then closes the popup.
        /// </summary>
        private void ApplyDescriptionClick(object sender, RoutedEventArgs e)
        {
            // The text is read once on the UI thread, because the text box can't be touched from
            // the worker threads that run the delegate.
            string Description = DescriptionBox.Text;
            ExecuteChange(Job => { Job.Description = Description; });
            CloseHeaderPopup();
        }

        public Action CloseHeaderPopup
        {
            get;
        }
    }
}
