using System.Windows;
using com.evritra.utilities.Resources.Strings;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// One step of the feature tour: a tip window owned by the program's window. OK closes it and
    /// shows the next step's window (the button reads Next while one follows); the close button
    /// ends the tour there.
    /// </summary>
    public class OnBoardingWindow : Window
    {
        private readonly Window _nextStepWindow;

        public OnBoardingWindow(Window owner, Window nextStepWindow)
        {
            Owner = owner;
            _nextStepWindow = nextStepWindow;
        }

        public string OKButtonContent
        {
            get { return _nextStepWindow != null ? Resource.OnBoarding_Next : Resource.OnBoarding_OK; }
        }

        protected void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if (_nextStepWindow != null)
            {
                _nextStepWindow.Show();
            }
        }

        protected void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
