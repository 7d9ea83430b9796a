using System;

namespace com.evritra.writeanywhere.Settings.Enumerations
{
    /// <summary>
    /// Where a setting is kept. A read looks through the stores a location names in the order
    /// Volatile, User, LocalMachine, IniFile and takes the first value found (where none is found, the
    /// start value in StartValues.ini); a write goes to each.
    /// </summary>
    [Flags]
    public enum SettingsLocation
    {
        /// <summary>The manager's memory: gone when the program ends.</summary>
        Volatile = 1,
        /// <summary>The registry of the current user: HKEY_CURRENT_USER\Software\Evritra\WRITEit.</summary>
        User = 2,
        /// <summary>The registry of the machine, for all users: HKEY_LOCAL_MACHINE\Software\Evritra\WRITEit.</summary>
        LocalMachine = 4,
        /// <summary>WRITEit.ini in the user's local application data folder (Evritra\WRITEit).</summary>
        IniFile = 8,

        CurrentUser = User,
        UserSet = User,
        Roaming = User,
        FeatureSet = User,
        HKEY_LOCAL = LocalMachine,
        System = LocalMachine,
        Common = LocalMachine,
        Global = LocalMachine,
        HardwareIndependent = LocalMachine,
        Registry = User | LocalMachine,
        Processable = Volatile | User | LocalMachine | IniFile,
        All = Volatile | User | LocalMachine | IniFile
    }
}
