/*
 * Drives a paged news dialog in which CurrentPageIndex is the single entry point for navigation.
 * Its setter recomputes the slide direction, the arrow opacities, the next-button label and the
 * Seen flag, then raises a change notification for each. Seen turns true once the last page is
 * reached, and nothing here turns it back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Alvavex.UI.CommonStyle;

namespace FairbrieftClient.UI.News
{
    public class NewsModalViewModel : ViewModelBase
    {
        public NewsModalViewModel(System.Collections.ObjectModel.Collection<UserControl> Pages)
        {
            this.Pages = Pages;
        }

        public System.Collections.ObjectModel.Collection<UserControl> Pages { get; }
        /// <summary>
        /// Indexes Pages directly, so reading this throws when the collection is empty.
        /// </summary>
        public UserControl CurrentPage { get { return Pages[CurrentPageIndex]; } }

        static private readonly double OpacityEnabled = 1.0;
        static private readonly double OpacityDisabled = 0.25;

        private int InternalCurrentPageIndex;
        public int CurrentPageIndex
        {
            get
            {
                return InternalCurrentPageIndex;
            }
            set
            {
                // Values that are out of range or unchanged are ignored silently. Example with
                // four pages: setting 3 gives NextIndex 4, which equals Count, so Seen becomes
                // true, the button shows the NewsModalNextEnd text, the right arrow dims to 0.25
                // and the left arrow is 1.0.
                if(value != InternalCurrentPageIndex && value >= 0 && value < Pages.Count)
                {
                    int NextIndex = value + 1;

                    // Compares against the old index, so this must run before InternalCurrentPageIndex
                    // is overwritten.
                    AnimFrom = value > InternalCurrentPageIndex ? LTRFrom : RTLFrom;
                    if (NextIndex == Pages.Count)
                        Seen = true;
                    ButtonNextText = NextIndex == Pages.Count ? Localization.Manager.Instance.GetLocalizedString("NewsModalNextEnd") : Localization.Manager.Instance.GetLocalizedString("NewsModalNext");
                    LeftArrowOpacity = value == 0 ? OpacityDisabled : OpacityEnabled;
                    RightArrowOpacity = NextIndex == Pages.Count ? OpacityDisabled : OpacityEnabled;

                    InternalCurrentPageIndex = value;

                    OnPropertyChanged(nameof(AnimFrom));
                    OnPropertyChanged(nameof(LeftArrowOpacity));
                    OnPropertyChanged(nameof(RightArrowOpacity));
                    OnPropertyChanged(nameof(ButtonNextText));
                    // CurrentPage is raised last, after AnimFrom and the other bound values
                    // already hold the new state.
                    OnPropertyChanged(nameof(CurrentPageIndex));
                    OnPropertyChanged(nameof(CurrentPage));
                }                
            }
        }
		
		/// <summary>
		/// Starting margins for the page slide. Moving forward starts the page 30 units to the
		/// right, and moving back starts it 30 units to the left.
		/// </summary>
		private static readonly Thickness LTRFrom = new Thickness(30, 10, -30, 10);
		private static readonly Thickness RTLFrom = new Thickness(-30, 10, 30, 10);
        public Thickness AnimFrom { get; set; } = LTRFrom;

        public double RightArrowOpacity { get; private set; } = OpacityEnabled;
        /// <summary>
        /// The initial values match showing the first page: left arrow dimmed and right arrow
        /// enabled.
        /// </summary>
        public double LeftArrowOpacity { get; private set; } = OpacityDisabled;
        public string ButtonNextText { get; private set; } = Localization.Manager.Instance.GetLocalizedString("NewsModalNext");

        private bool InternalSeen;
        public bool Seen { get { return InternalSeen; } private set { if(value != InternalSeen) { InternalSeen = value; OnPropertyChanged(nameof(Seen)); } } }
    }
}
