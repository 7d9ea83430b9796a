/*
 * Parses a comma-separated list of integer delays from user settings, choosing the left-hand or
 * right-hand setting by touch mode, and serves them by index. One lazily created shared instance
 * holds the list, so Refresh must run before GetValue or GetLevel return anything but empty-list
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Core;

namespace com.evritra.writeanywhere.app
{
    public class AutoConvertTimeDelayValues
    {
        private static AutoConvertTimeDelayValues _Instance;

        public static AutoConvertTimeDelayValues Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new AutoConvertTimeDelayValues();
                }
                return _Instance;
            }
        }
        public List<int> Values = new List<int>();
        private AutoConvertTimeDelayValues()
        {
        }

        public void Refresh(TouchMode mode)
        {
            // Cleared first so a repeated Refresh replaces the list instead of appending to it.
            Values.Clear();
            string delays = "";
            if (mode == TouchMode.LeftHand)
            {
                delays = SettingsManager.Instance.Get<string>(SettingsKey.AutoConvertTimeDelaySetting, SettingsLocation.User);
            }
            else
            {
                delays = SettingsManager.Instance.Get<string>(SettingsKey.AutoConvertTimeDelaySetting_RightHand, SettingsLocation.User);
            }
            string[] entries = delays.Split(new char[] { ',' });
            foreach (string entry in entries)
            {
                string trimmed = entry.Trim();
                // Blank pieces from doubled or trailing commas are skipped: "100, ,200," yields
                // [100, 200]; a non-numeric piece makes Convert.ToInt32 throw.
                if (!string.IsNullOrEmpty(trimmed))
                {
                    Values.Add(Convert.ToInt32(trimmed));
                }
            }
        }


        public int Count
        {
            get { return Values.Count; }
        }

        public int GetValue(int level)
        {
            // Too-high levels clamp to the last value: with [100, 200], level 5 returns 200. An
            // empty list drives level to -1, so 0 is returned.
            if (level >= Values.Count)
            {
                level = Values.Count - 1;
            }
            if (level < 0)
            {
                return 0;
            }
            return Values[level];
        }

        public int GetLevel(int times)
        {
            // Returns -1 when times is absent, and the first index when it occurs more than once.
            return this.Values.IndexOf(times);
        }
    }
}
