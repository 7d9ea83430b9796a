using System.Collections.Generic;
using System.ComponentModel;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// The program's settings as properties, taken from the SettingsManager (a default where none is
    /// stored). Whenever the manager reloads, they are read again, and PropertyChanged names the
    /// SettingsKey of each one that changed.
    /// </summary>
    public class WASettings : INotifyPropertyChanged
    {
        private static WASettings s_instance;

        private StrokeRenderingMethod m_strokeRenderingMethodPen;
        private StrokeRenderingMethod m_strokeRenderingMethodFinger;

        public event PropertyChangedEventHandler PropertyChanged;

        private WASettings()
        {
            Load();
            SettingsManager.Instance.ReloadSettings += Load;
        }

        public static WASettings getInstance()
        {
            if (s_instance == null)
            {
                s_instance = new WASettings();
            }
            return s_instance;
        }

        /// <summary>
        /// How finished pen strokes are drawn (PEN_RENDERING_CHOICE): by pressure unless set.
        /// </summary>
        public StrokeRenderingMethod StrokeRenderingMethodPen
        {
            get { return m_strokeRenderingMethodPen; }
        }

        /// <summary>
        /// How finished finger, mouse and highlighter strokes are drawn (FINGER_RENDERING_CHOICE): as
        /// one Bezier curve unless set, so a translucent stroke is not darkened where segments overlap.
        /// </summary>
        public StrokeRenderingMethod StrokeRenderingMethodFinger
        {
            get { return m_strokeRenderingMethodFinger; }
        }

        private void Load()
        {
            Read(SettingsKey.PEN_RENDERING_CHOICE, ref m_strokeRenderingMethodPen, StrokeRenderingMethod.EVRITRA_PRESSURE);
            Read(SettingsKey.FINGER_RENDERING_CHOICE, ref m_strokeRenderingMethodFinger, StrokeRenderingMethod.PLATFORM_WINDOWS_BEZIER);
        }

        private void Read<T>(SettingsKey key, ref T field, T defaultValue)
        {
            T value;
            if (!SettingsManager.Instance.TryGet(key, out value))
            {
                value = defaultValue;
            }
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key.ToString()));
            }
        }
    }
}
