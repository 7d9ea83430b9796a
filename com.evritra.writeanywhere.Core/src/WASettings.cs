using System.Collections.Generic;
using System.ComponentModel;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// The program's settings as properties, taken from the SettingsManager (its start value where none
    /// is stored). Whenever the manager reloads, they are read again, and PropertyChanged names the
    /// SettingsKey of each one that changed. It lives in Core, below the Core types some settings
    /// take (the settings library is below Core). A setter stores its value for the user.
    /// </summary>
    public class WASettings : INotifyPropertyChanged
    {
        private static WASettings s_instance;

        private StrokeRenderingMethod m_strokeRenderingMethodPen;
        private StrokeRenderingMethod m_strokeRenderingMethodFinger;
        private bool m_enableWriteIt;
        private TouchMode m_touchMode;
        private CommandGestureDisambiguationMode m_commandGestureDisambiguationMode;
        private WriteableIndicatorCondition m_writeableIndicatorCondition;
        private int m_timeDelayHideIndicatorsAfterTapToShow;
        private double m_strokeHoldDistanceSquaredThreshold, m_strokeHoldStrokeLengthSquaredMinimum, m_multiTapMovementThreshold;
        private double m_strokeHoldTimerInterval, m_holdTimerInterval, m_tapTimerInterval, m_multiTapTimerInterval;
        private bool m_backspaceGestureEnabled;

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

        /// <summary>Whether WRITEit takes ink over the text fields (the tray's Enabled item): on unless set.</summary>
        public bool EnableWriteIt
        {
            get { return m_enableWriteIt; }
            set { Write(SettingsKey.EnableWriteIt, ref m_enableWriteIt, value); }
        }

        public TouchMode TouchMode
        {
            get { return m_touchMode; }
            set { Write(SettingsKey.TouchMode, ref m_touchMode, value); }
        }

        public CommandGestureDisambiguationMode CommandGestureDisambiguationMode
        {
            get { return m_commandGestureDisambiguationMode; }
        }

        public WriteableIndicatorCondition WriteableIndicatorCondition
        {
            get { return m_writeableIndicatorCondition; }
        }

        /// <summary>How long (ms) the indicators stay after a tap showed them (IndicatorFingerLifeDelay).</summary>
        public int TimeDelayHideIndicatorsAfterTapToShow
        {
            get { return m_timeDelayHideIndicatorsAfterTapToShow; }
        }

        // The gesture detector's thresholds (pixels squared, pixels, milliseconds), the ink model's defaults unless set.
        public double StrokeHoldDistanceSquaredThreshold { get { return m_strokeHoldDistanceSquaredThreshold; } }
        public double StrokeHoldStrokeLengthSquaredMinimum { get { return m_strokeHoldStrokeLengthSquaredMinimum; } }
        public double StrokeHoldTimerInterval { get { return m_strokeHoldTimerInterval; } }
        public double HoldTimerInterval { get { return m_holdTimerInterval; } }
        public double TapTimerInterval { get { return m_tapTimerInterval; } }
        public double MultiTapMovementThreshold { get { return m_multiTapMovementThreshold; } }
        public double MultiTapTimerInterval { get { return m_multiTapTimerInterval; } }
        public bool BackspaceGestureEnabled { get { return m_backspaceGestureEnabled; } }

        private void Load()
        {
            Read(SettingsKey.PEN_RENDERING_CHOICE, ref m_strokeRenderingMethodPen);
            Read(SettingsKey.FINGER_RENDERING_CHOICE, ref m_strokeRenderingMethodFinger);
            Read(SettingsKey.EnableWriteIt, ref m_enableWriteIt);
            Read(SettingsKey.TouchMode, ref m_touchMode);
            Read(SettingsKey.CommandGestureDisambiguationMode, ref m_commandGestureDisambiguationMode);
            Read(SettingsKey.WriteableIndicatorCondition, ref m_writeableIndicatorCondition);
            Read(SettingsKey.IndicatorFingerLifeDelay, ref m_timeDelayHideIndicatorsAfterTapToShow);
            Read(SettingsKey.StrokeHoldDistanceSquaredThreshold, ref m_strokeHoldDistanceSquaredThreshold);
            Read(SettingsKey.StrokeHoldStrokeLengthSquaredMinimum, ref m_strokeHoldStrokeLengthSquaredMinimum);
            Read(SettingsKey.StrokeHoldTimerInterval, ref m_strokeHoldTimerInterval);
            Read(SettingsKey.HoldTimerInterval, ref m_holdTimerInterval);
            Read(SettingsKey.TapTimerInterval, ref m_tapTimerInterval);
            Read(SettingsKey.MultiTapMovementThreshold, ref m_multiTapMovementThreshold);
            Read(SettingsKey.MultiTapTimerInterval, ref m_multiTapTimerInterval);
            Read(SettingsKey.BackspaceGestureEnabled, ref m_backspaceGestureEnabled);
        }

        private void Write<T>(SettingsKey key, ref T field, T value)
        {
            SettingsManager.Instance.Set(key, value);
            Read(key, ref field, value);
        }

        private void Read<T>(SettingsKey key, ref T field, T defaultValue = default(T))
        {
            T value;
            if (!SettingsManager.Instance.TryGet(key, out value))
            {
                value = defaultValue;
            }
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChangedEventHandler propertyChanged = PropertyChanged;
                if (propertyChanged != null)
                {
                    propertyChanged(this, new PropertyChangedEventArgs(key.ToString()));
                }
            }
        }
    }
}
