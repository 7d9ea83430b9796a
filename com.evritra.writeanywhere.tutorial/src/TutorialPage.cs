/*
 * Base page that holds links to the previous and next tutorial pages and navigates along them
 * through the hosting NavigationService.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace com.evritra.writeanywhere.tutorial
{
    public class TutorialPage : Page
    {
        TutorialPage mPreviousPage = null;
        public TutorialPage PreviousPage
        {
            get { return mPreviousPage; }
            set { mPreviousPage = value; }
        }
        TutorialPage mNextPage = null;
        public TutorialPage NextPage
        {
            get { return mNextPage; }
            set { mNextPage = value; }
        }

        /// <summary>
        /// While a link is null, the matching call does nothing, so a page whose link was never set
        /// stays where it is.
        /// </summary>
        public void GoBack()
        {
            if (mPreviousPage != null)
            {
                NavigationService.Navigate(mPreviousPage);
            }
        }

        public void GoForward()
        {
            if (mNextPage != null)
            {
                NavigationService.Navigate(mNextPage);
            }
        }
    }
}
