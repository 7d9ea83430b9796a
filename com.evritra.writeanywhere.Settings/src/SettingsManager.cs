using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// Reads and writes the settings of every part in the stores that SettingsLocation names. A
    /// value is kept as invariant-culture text under the key's name and read back as the type
    /// asked for. Nothing is cached: every read goes to the store, so a value set in one run (or by
    /// another program) is read in the next. Where no store holds a value, a read takes the value
    /// the program starts with, from StartValues.ini (embedded in this library).
    /// </summary>
    public class SettingsManager
    {
        private const string RegistryPath = @"Software\Evritra\WRITEit";

        private static readonly SettingsLocation[] Stores =
        {
            SettingsLocation.Volatile, SettingsLocation.User, SettingsLocation.LocalMachine, SettingsLocation.IniFile
        };

        private static readonly string[] StartValues = ReadStartValues();

        private readonly Dictionary<string, string> _volatile = new Dictionary<string, string>();
        private readonly object _lock = new object();
        private readonly string _iniFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra", "WRITEit", "WRITEit.ini");

        private static SettingsManager _instance = new SettingsManager();

        public static SettingsManager Instance
        {
            get { return _instance; }
        }

        /// <summary>Raised by Reload and ForceReload, so that readers take the stored values again.</summary>
        public event Action ReloadSettings;

        /// <summary>The value, or the type's default (null, 0, false) when none is stored or it does not convert.</summary>
        public T Get<T>(SettingsKey key, SettingsLocation location = SettingsLocation.All)
        {
            T value;
            TryGet(key, out value, location);
            return value;
        }

        /// <summary>
        /// False, with the type's default, when no store of the location holds the key or its value does not convert,
        /// and the key has no start value that converts; where it has one, that value stands in.
        /// </summary>
        public bool TryGet<T>(SettingsKey key, out T value, SettingsLocation location = SettingsLocation.All)
        {
            value = default(T);
            foreach (SettingsLocation store in Stores.Where(s => (location & s) != 0))
            {
                string text;
                try
                {
                    text = Read(store, key.ToString());
                }
                catch (Exception)
                {
                    continue; // a store that cannot be read holds nothing
                }
                if (text == null)
                {
                    continue;
                }
                try
                {
                    value = (T)ConvertText(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                    return true;
                }
                catch (Exception)
                {
                    break;
                }
            }
            try
            {
                string start = IniValue(StartValues, key.ToString());
                if (start != null)
                {
                    value = (T)ConvertText(start, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>Writes the value to every store of the location (null removes it); true when all took it.</summary>
        public bool Set<T>(SettingsKey key, T value, SettingsLocation location = SettingsLocation.User)
        {
            IFormattable formattable = value as IFormattable;
            string text = formattable != null
                ? formattable.ToString(value is double || value is float ? "R" : null, CultureInfo.InvariantCulture)
                : value == null ? null : value.ToString();
            bool written = true;
            foreach (SettingsLocation store in Stores.Where(s => (location & s) != 0))
            {
                try
                {
                    Write(store, key.ToString(), text);
                }
                catch (Exception)
                {
                    written = false;
                }
            }
            return written;
        }

        public void Reload()
        {
            Action reloadSettings = ReloadSettings;
            if (reloadSettings != null)
            {
                reloadSettings();
            }
        }

        /// <summary>The stores are read at every Get, so reloading a location only tells the readers.</summary>
        public void ForceReload(SettingsLocation location)
        {
            Reload();
        }

        private static object ConvertText(string text, Type type)
        {
            int number;
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(bool) && int.TryParse(text, out number))
            {
                return number != 0;
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private string Read(SettingsLocation store, string name)
        {
            string text = null;
            if (store == SettingsLocation.Volatile)
            {
                lock (_lock)
                {
                    _volatile.TryGetValue(name, out text);
                }
            }
            else if (store == SettingsLocation.IniFile)
            {
                if (File.Exists(_iniFile))
                {
                    text = IniValue(File.ReadAllLines(_iniFile), name);
                }
            }
            else
            {
                using (RegistryKey key = RegistryRoot(store).OpenSubKey(RegistryPath))
                {
                    object stored = key == null ? null : key.GetValue(name);
                    text = stored == null ? null : Convert.ToString(stored, CultureInfo.InvariantCulture);
                }
            }
            return text;
        }

        private void Write(SettingsLocation store, string name, string text)
        {
            if (store == SettingsLocation.Volatile)
            {
                lock (_lock)
                {
                    _volatile.Remove(name);
                    if (text != null)
                    {
                        _volatile[name] = text;
                    }
                }
            }
            else if (store == SettingsLocation.IniFile)
            {
                lock (_lock)
                {
                    List<string> lines = File.Exists(_iniFile) ? File.ReadAllLines(_iniFile).ToList() : new List<string> { "[WRITEit]" };
                    lines.RemoveAll(line => IniName(line) == name);
                    if (text != null)
                    {
                        lines.Add(name + "=" + text);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(_iniFile));
                    File.WriteAllLines(_iniFile, lines);
                }
            }
            else
            {
                using (RegistryKey key = RegistryRoot(store).CreateSubKey(RegistryPath))
                {
                    if (text == null)
                    {
                        key.DeleteValue(name, false);
                    }
                    else
                    {
                        key.SetValue(name, text);
                    }
                }
            }
        }

        private static string IniValue(IEnumerable<string> lines, string name)
        {
            return lines.Where(line => IniName(line) == name).Select(line => line.Substring(line.IndexOf('=') + 1).Trim()).LastOrDefault();
        }

        private static string[] ReadStartValues()
        {
            using (StreamReader reader = new StreamReader(typeof(SettingsManager).Assembly.GetManifestResourceStream("StartValues.ini")))
            {
                return reader.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private static string IniName(string line)
        {
            int equals = line.IndexOf('=');
            return equals > 0 ? line.Substring(0, equals).Trim() : null;
        }

        private static RegistryKey RegistryRoot(SettingsLocation store)
        {
            return store == SettingsLocation.User ? Registry.CurrentUser : Registry.LocalMachine;
        }
    }
}
