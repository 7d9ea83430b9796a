using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// The settings window. It raises events for what the user does in it, and with a
    /// SettingsContainer as its DataContext it also calls the container's callbacks: the toggle,
    /// the setting checkboxes and the tour button report there.
    /// </summary>
    public partial class SettingsWindowMenu : Window
    {
        public event EventHandler PointerEnter;
        public event EventHandler PointerLeave;
        public event Action OnCloseButtonClick;
        public event Action OnSettingsDeactivated;
        public event Action TutorialLanuch;
        public event Action OnSettingsLostFocus;
        public event RoutedEventHandler SaveLocationClicked;
        public event RoutedEventHandler RestoredDefaultSettings;
        public event Action OnOptionCompleted;

        /// <summary>When the user last dismissed the window (see ShowSettings).</summary>
        private DateTime _dismissedAt;

        public SettingsWindowMenu()
        {
            InitializeComponent();
        }

        private SettingsContainer Container
        {
            get { return DataContext as SettingsContainer; }
        }

        public string CurrentSaveLocation
        {
            get { return SaveLocationText.Text; }
            set { SaveLocationText.Text = value; }
        }

        /// <summary>
        /// Shows the window with the stored settings; false when it stays hidden. The click that
        /// dismissed the window (it lost focus) also reaches the button that opens it: within half
        /// a second of that, the window stays closed unless forceOpen.
        /// </summary>
        public bool ShowSettings(bool forceOpen)
        {
            if (!forceOpen && DateTime.Now - _dismissedAt < TimeSpan.FromMilliseconds(500))
            {
                return false;
            }
            HandwritingToggle.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.EnableWriteIt);
            AttachToWordsCheck.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.AttachToWordsEnabled);
            InkingInPendingTextCheck.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.DisplayInkingInPendingText);
            Show();
            Activate();
            return IsVisible;
        }

        public void Show(bool forceOpen)
        {
            ShowSettings(forceOpen);
        }

        /// <summary>byUser: the user dismissed the window, so a reopening click right after is ignored.</summary>
        public void HideSettings(bool byUser)
        {
            if (byUser)
            {
                _dismissedAt = DateTime.Now;
            }
            Hide();
        }

        public void CloseSettingsWindow(RoutedEventArgs e)
        {
            HideSettings(false);
            Action onCloseButtonClick = OnCloseButtonClick;
            if (onCloseButtonClick != null)
            {
                onCloseButtonClick();
            }
        }

        /// <summary>Sets the toggle without reporting it: the caller has already switched WRITEit.</summary>
        public void SwitchHandwritingToggle(bool enabled)
        {
            HandwritingToggle.IsChecked = enabled;
        }

        public void EnableOnboardingButton()
        {
            OnboardingPanel.IsEnabled = true;
        }

        public void DisableOnboardingButton()
        {
            OnboardingPanel.IsEnabled = false;
        }

        /// <summary>Lists the handwriting languages, the one in the settings selected.</summary>
        public void InitSettingLanguages()
        {
            List<SupportedLanguage> languages = PageController.GetSupportedLanguages()
                .Select(c => new SupportedLanguage(c.Name.Replace('-', '_'), c.DisplayName)).ToList();
            LanguageList.ItemsSource = languages;
            LanguageList.SelectedItem = languages.FirstOrDefault(l => l.Language == ConfiguredLanguage);
        }

        public void ClearOcrLanguageAndRestart()
        {
            SetOcrLanguageAndRestart(null);
        }

        private static string ConfiguredLanguage
        {
            get { return SettingsManager.Instance.Get<string>(SettingsKey.SelectedUILanguage, SettingsLocation.Global); }
        }

        /// <summary>
        /// The language is read once, at start (LanguageManager), so a new one takes effect by a
        /// restart: on exit code 253 (App.EXITCODE_RESTART) App starts the program again.
        /// </summary>
        private static void SetOcrLanguageAndRestart(string language)
        {
            SettingsManager.Instance.Set(SettingsKey.SelectedUILanguage, language, SettingsLocation.Global);
            Application.Current.Shutdown(App.EXITCODE_RESTART);
        }

        private void LanguageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting the configured language, as InitSettingLanguages does, changes nothing.
            SupportedLanguage language = LanguageList.SelectedItem as SupportedLanguage;
            if (language != null && language.Language != ConfiguredLanguage)
            {
                SetOcrLanguageAndRestart(language.Language);
            }
        }

        private void HandwritingToggle_Click(object sender, RoutedEventArgs e)
        {
            bool enabled = HandwritingToggle.IsChecked == true;
            if (Container != null && Container.EnableWriteChanged != null)
            {
                Container.EnableWriteChanged(enabled);
            }
        }

        private void AttachToWordsCheck_Click(object sender, RoutedEventArgs e)
        {
            WriteSetting(SettingsKey.AttachToWordsEnabled, AttachToWordsCheck.IsChecked == true, Container == null ? null : Container.AttachToWordsEnabled);
            SettingsChanged();
        }

        private void InkingInPendingTextCheck_Click(object sender, RoutedEventArgs e)
        {
            WriteSetting(SettingsKey.DisplayInkingInPendingText, InkingInPendingTextCheck.IsChecked == true, Container == null ? null : Container.DisplayInkingInPendingText);
            SettingsChanged();
        }

        private static void WriteSetting(SettingsKey key, bool value, Action<bool> callback)
        {
            SettingsManager.Instance.Set(key, value);
            if (callback != null)
            {
                callback(value);
            }
        }

        private void SettingsChanged()
        {
            if (Container != null && Container.SettingsUpdated != null)
            {
                Container.SettingsUpdated();
            }
        }

        /// <summary>The settings this window sets go back to their defaults: off, and no chosen save location.</summary>
        private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            AttachToWordsCheck.IsChecked = InkingInPendingTextCheck.IsChecked = false;
            WriteSetting(SettingsKey.AttachToWordsEnabled, false, Container == null ? null : Container.AttachToWordsEnabled);
            WriteSetting(SettingsKey.DisplayInkingInPendingText, false, Container == null ? null : Container.DisplayInkingInPendingText);
            SettingsManager.Instance.Set<string>(SettingsKey.DefaultSaveLocation, null, SettingsLocation.All);
            SettingsChanged();
            RoutedEventHandler restoredDefaultSettings = RestoredDefaultSettings;
            if (restoredDefaultSettings != null)
            {
                restoredDefaultSettings(sender, e);
            }
        }

        private void SaveLocation_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventHandler saveLocationClicked = SaveLocationClicked;
            if (saveLocationClicked != null)
            {
                saveLocationClicked(sender, e);
            }
        }

        private void OnboardingButton_Click(object sender, RoutedEventArgs e)
        {
            if (Container != null && Container.OnboardingEngaged != null)
            {
                Container.OnboardingEngaged();
            }
        }

        /// <summary>The tips are shown over the owner, and the settings are done with.</summary>
        private void TipsButton_Click(object sender, RoutedEventArgs e)
        {
            if (Container != null && Container.LaunchOnboardingComm != null)
            {
                Container.LaunchOnboardingComm(Owner);
            }
            Action onOptionCompleted = OnOptionCompleted;
            if (onOptionCompleted != null)
            {
                onOptionCompleted();
            }
        }

        /// <summary>The scaling factor, in a window of its own over the settings.</summary>
        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            new AdvancedSettings() { Owner = this }.Show();
        }

        private void TutorialButton_Click(object sender, RoutedEventArgs e)
        {
            Action tutorialLanuch = TutorialLanuch;
            if (tutorialLanuch != null)
            {
                tutorialLanuch();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseSettingsWindow(e);
        }

        /// <summary>Closing from the title bar hides the window, like the close button, so that it can be shown again.</summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            CloseSettingsWindow(null);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            Action onSettingsDeactivated = OnSettingsDeactivated;
            if (onSettingsDeactivated != null)
            {
                onSettingsDeactivated();
            }
        }

        private void Window_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
            {
                Action onSettingsLostFocus = OnSettingsLostFocus;
                if (onSettingsLostFocus != null)
                {
                    onSettingsLostFocus();
                }
            }
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            EventHandler pointerEnter = PointerEnter;
            if (pointerEnter != null)
            {
                pointerEnter(sender, e);
            }
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            EventHandler pointerLeave = PointerLeave;
            if (pointerLeave != null)
            {
                pointerLeave(sender, e);
            }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SettingsContainer container = e.NewValue as SettingsContainer;
            if (container != null)
            {
                CurrentSaveLocation = container.BackupFolder;
            }
        }
    }
}
