/*
 * Holds a language code, its display name and an installed flag, and raises PropertyChanged with
 * the property's name on every set, even when the value is unchanged.
 */
using System.ComponentModel;

namespace com.evritra.writeanywhere.app
{
    public class SupportedLanguage : INotifyPropertyChanged
    {
        /// <summary>
        /// Strings start empty rather than null, so a default-constructed instance reports empty
        /// text.
        /// </summary>
        private string _language = "";
        private string _displayName = "";
        private bool _isInstalled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsInstalled
        {
            get { return _isInstalled; }
            set { _isInstalled = value; OnPropertyChanged("IsInstalled"); }
        }

        public string Language
        {
            get { return _language; }
            set { _language = value; OnPropertyChanged("Language"); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; OnPropertyChanged("DisplayName"); }
        }

        public SupportedLanguage()
        { 
        }

        /// <summary>
        /// Assigns through the properties, so PropertyChanged is raised twice, but no handler can
        /// be subscribed yet.
        /// </summary>
        public SupportedLanguage(string language, string displayName)
        {
            this.Language = language;
            this.DisplayName = displayName;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
