/*
 * Backs a ship-date tile whose calendar refuses past days and whose Date either follows the picker
 * or is reset to now by the ASAP choice. IsAsap is a plain property that the two handlers keep in
 * step, raising PropertyChanged for it by hand after each change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FairbrieftClient.Utils;

namespace FairbrieftClient.UI.GridSettings
{
	/// <summary>
	/// Interaction logic for ShipDateSettingsTile.xaml
	/// </summary>
	public partial class ShipDateSettingsTile : INotifyPropertyChanged
	{
		public ShipDateSettingsTile()
		{
			this.InitializeComponent();

            // initialize date tip empty so it is reserving space in grid
            // even when date is not ASAP
            DateTip = "";

            // Blacks out every day from the day after DateTime.MinValue through yesterday, so only
            // today onward can be picked. For example, if today is the 10th, the blocked range
            // ends on the 9th.
            TheDatePicker.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue.AddDays(1.0), DateTime.Today.AddDays(-1.0)));

            // Stops calendar navigation before January 1 of the current year.
            TheDatePicker.DisplayDateStart = new DateTime(DateTime.Today.Year, 1, 1);
		}

        #region Captured properties

        /// <summary>
        /// The DateTime.Now default is read once, when the static field is initialised. Every
        /// instance therefore shares that moment as its default, not its own creation time.
        /// </summary>
        [Bindable(true)]
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date",
                            typeof(DateTime),
                            typeof(ShipDateSettingsTile),
                            new PropertyMetadata(DateTime.Now));

        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        public static readonly DependencyProperty DateTipProperty =
            DependencyProperty.Register("DateTip",
                            typeof(string),
                            typeof(ShipDateSettingsTile));

        public string DateTip
        {
            get { return (string)GetValue(DateTipProperty); }
            set { SetValue(DateTipProperty, value); }
        }

        public bool IsAsap { get; set; } = true;

        #endregion

        private void AsapMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsAsap = true;
            Date = DateTime.Now;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAsap"));
        }

        /// <summary>
        /// Decides IsAsap from the Date property rather than from the event arguments. It sets
        /// IsAsap before raising PropertyChanged so that listeners read the new value.
        /// </summary>
        private void SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            IsAsap = DateUtils.IsDayClose(Date);
            DateTip = IsAsap ? Localization.Manager.Instance.GetLocalizedString("SendDateCloseDates") : null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAsap"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
	}
}
