using System;
using System.Windows;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// The settings window's view model (its DataContext): the folder notes are saved to and the
    /// callbacks the window calls when the user changes a setting or starts onboarding. Any
    /// callback may be null.
    /// </summary>
    public class SettingsContainer
    {
        public SettingsContainer(string backupFolder, Action settingsUpdated, Action<bool> enableWriteChanged,
            Action onboardingEngaged, Action<bool> attachToWordsEnabled, Action<bool> displayInkingInPendingText,
            Action<Window> launchOnboardingComm)
        {
            BackupFolder = backupFolder;
            SettingsUpdated = settingsUpdated;
            EnableWriteChanged = enableWriteChanged;
            OnboardingEngaged = onboardingEngaged;
            AttachToWordsEnabled = attachToWordsEnabled;
            DisplayInkingInPendingText = displayInkingInPendingText;
            LaunchOnboardingComm = launchOnboardingComm;
        }

        /// <summary>Shown as the save location when the container is set on the window.</summary>
        public string BackupFolder { get; private set; }

        /// <summary>Called after a setting was written.</summary>
        public Action SettingsUpdated { get; private set; }

        /// <summary>Called with the new state of the handwriting toggle.</summary>
        public Action<bool> EnableWriteChanged { get; private set; }

        /// <summary>Called by the onboarding (tour) button.</summary>
        public Action OnboardingEngaged { get; private set; }

        public Action<bool> AttachToWordsEnabled { get; private set; }

        public Action<bool> DisplayInkingInPendingText { get; private set; }

        /// <summary>Called by the tips button with the window that owns the settings window.</summary>
        public Action<Window> LaunchOnboardingComm { get; private set; }
    }
}
