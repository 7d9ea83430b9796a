/*
 * Controls the on-screen touch keyboard and the Windows service named in
 * OnScreenKeyboardServiceName. One lazily created instance records the service state at
 * construction, so RevertOSKToInitialStatus can restore it later. The IfStopped and IfRunning
 * requests go through three DispatcherTimers: an 800 ms delay before enabling, an 800 ms debounce
 * after disabling, and a 50 ms poll that watches for the service to reach Start after a start
 * request. In these paths, start and stop requests are written to a custom event log as entries
 * with ids 1077 and 1072, not sent to the service directly. CallOskEXE separately launches
 * TabTip.exe when the slate-mode metric reads 0.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Threading;

using com.evritra.utilities;
using com.evritra.utilities.WindowsServiceManagement;
using Windows.Devices.Input;

namespace com.evritra.writeanywhere.Core
{
    public class OSKHandler
    {
        /// <summary>
        /// Log name and source for the EventLog opened in InitializeOSKEventLog; every start and
        /// stop entry below is written there.
        /// </summary>
        public const string OskEventLogName = "Evritra-OSK_Management";
        public const string ApplicationName = "WRITEit";

        private const string OnScreenKeyboardServiceName = "TabletInputService";

        /// <summary>
        /// Passed to GetSystemMetrics as SM_CONVERTIBLESLATEMODE; Win32 returns 0 for this metric
        /// while a convertible device is in slate mode.
        /// </summary>
        private const int SM_CONVERTIBLESLATEMODE = 0x2003;
        
        private static OSKHandler _OSKHandler;

        private EventLog _oskLog;
        /// <summary>
        /// Captured once in the constructor; RevertOSKToInitialStatus compares against it and acts
        /// only when it is Start or Stop.
        /// </summary>
        private ServiceState _initialStatus = ServiceState.Unknown;

        /// <summary>
        /// Polls the service after a start request; its Tag counts the polls that did not see Start
        /// and is reset to 0 whenever polling stops.
        /// </summary>
        private DispatcherTimer EnableOSKPendingTimer;
        private DispatcherTimer EnableOSKTimer;
        private DispatcherTimer DisableOSKTimer;
        
       
        
        public event EventHandler<EventArgs> OSKDisabled;




        #region Initialize OSKHandler Instance

        /// <summary>
        /// The first call builds the instance, which reads the service status and creates the
        /// timers; every later call returns that same object.
        /// </summary>
        public static OSKHandler getInstance()
        {
            if (_OSKHandler == null)
            {

                _OSKHandler = new OSKHandler();
            }
            return _OSKHandler;
        }

        /// <summary>
        /// DispatcherTimers bind to the dispatcher of the creating thread, so their ticks fire only
        /// if that thread runs a dispatcher loop; the first getInstance call decides which thread
        /// that is.
        /// </summary>
        private OSKHandler()
        {
            this.InitializeOSKEventLog();

            this._initialStatus = GetOSKServiceStatus();

            EnableOSKTimer = new DispatcherTimer();
            EnableOSKTimer.Tag = null;
            EnableOSKTimer.Tick += EnableOSKTimer_Tick;
            EnableOSKTimer.Interval = new TimeSpan(0, 0, 0, 0, 800);

            DisableOSKTimer = new DispatcherTimer();
            DisableOSKTimer.Tag = null;
            DisableOSKTimer.Tick += DisableOSKTimer_Tick;
            // Copies the 800 ms enable delay, so both delays change together.
            DisableOSKTimer.Interval = EnableOSKTimer.Interval;

            EnableOSKPendingTimer = new DispatcherTimer();
            // The counter starts at 0; the tick handler expects an int here and stops polling
            // otherwise.
            EnableOSKPendingTimer.Tag = 0;
            EnableOSKPendingTimer.Tick += EnableOSKPendingTimer_Tick;
            // Polls every 50 ms. With the limit of 12 in the tick handler, it gives up on the 14th
            // poll, about 700 ms in.
            EnableOSKPendingTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
        }

        private void InitializeOSKEventLog()
        {
            try
            {

                // Opens the named log on the local machine with ApplicationName as the source; if
                // this throws, _oskLog stays null, each later WriteEntry throws, and the callers'
                // catch blocks log that.
                this._oskLog = new EventLog(OskEventLogName, Environment.MachineName, ApplicationName);

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Cannot create EventLog source: ", ex);
            }
        }


        #endregion
        
        #region OSK Raise
        /// <summary>
        /// Returns the slate-mode metric, not a keyboard flag: CallOskEXE reads 0 as no keyboard.
        /// An exception also yields 0, which makes CallOskEXE raise the keyboard.
        /// </summary>
        public static int KeyboardIsPresent
        {
            get
            {
                int result = 0;
                try
                {
                    Windows.Devices.Input.KeyboardCapabilities kc = new KeyboardCapabilities();

                    DesktopLogger.WriteLine("CallOskEXE - keyboardCapabilities = " + (kc != null ? kc.KeyboardPresent.ToString() : "0, null"));
                    result = Native.GetSystemMetrics(SM_CONVERTIBLESLATEMODE);
                }
                catch (Exception e)
                {
                    DesktopLogger.WriteLine("CallOskEXE GetSystemMetrics Exception", e);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns true only when the file exists and RunProgramNoWindow reports 0; for example, a
        /// metric of 1 without force only logs and returns false.
        /// </summary>
        public static bool CallOskEXE(bool forceIfNoKeyboardPresent = false)
        {
            bool oskRaised = false;

            try
            {
                int keyboardIsPresent = KeyboardIsPresent;
                if (forceIfNoKeyboardPresent || keyboardIsPresent == 0)
                {
                    DesktopLogger.WriteLine("CallOskEXE - Raise OSK, Keyboard IS NOT present = " + (0 == keyboardIsPresent));

                    // On a 64-bit OS, CommonProgramW6432 gives the 64-bit Common Files folder even
                    // from a 32-bit process, where SpecialFolder.CommonProgramFiles would give the
                    // x86 folder.
                    string programFilesPath = Environment.Is64BitOperatingSystem ? Environment.GetEnvironmentVariable("CommonProgramW6432") : Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    // Falls back to the special folder when the variable is missing or blank.
                    programFilesPath = String.IsNullOrWhiteSpace(programFilesPath) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) : programFilesPath;
                    programFilesPath = Path.Combine(programFilesPath, @"Microsoft Shared\ink\TabTip.exe");

                    if (File.Exists(programFilesPath))
                    {
                        // The path is quoted inside the /C argument so the spaces in Program Files
                        // survive cmd.exe parsing.
                        oskRaised = 0 == Util.RunProgramNoWindow("cmd.exe", "/C \"" + programFilesPath + "\"", false);
                    }
                    else
                    {
                        DesktopLogger.WriteLine("OSK file does not exist: " + programFilesPath);
                    }
                }
                else
                {
                    DesktopLogger.WriteLine("CallOskEXE - Do NOT raise OSK, Keyboard IS present = " + (0 == keyboardIsPresent));
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Problem raising the OSK: ", ex);
            }

            return oskRaised;
        }

        #endregion

        
        /// <summary>
        /// The running DisableOSKTimer acts as a debounce, so repeated calls within 800 ms send
        /// only one stop request. A delayed enable that has not run yet is cancelled.
        /// </summary>
        public void DisableOSKIfRunning()
        {
            TimerManager.StopTimer(this.EnableOSKTimer);
            if (null != this.DisableOSKTimer && !this.DisableOSKTimer.IsEnabled)
            {
                this.DisableOSKNowIfRunning();
                TimerManager.StartTimerIfNotEnabled(this.DisableOSKTimer);
            }
        }

        /// <summary>
        /// Sends a stop request unless the service already reports Stop; any other state, including
        /// Unknown or a pending state, counts as running.
        /// </summary>
        private void DisableOSKNowIfRunning()
        {
            try
            {
                ServiceState osk = ServiceState.Unknown;
                if (this.EnableOSKPendingTimer.IsEnabled)
                {
                    // Stopping the poll first keeps it from waiting for a start that this stop
                    // undoes, and resets its counter.
                    EnableOSKPendingTimer_Stop();
                    // Pending start. Act as if it is already running.
                    osk = ServiceState.Start;
                }
                else
                {
                    osk = this.GetOSKServiceStatus();
                }
                
                if (osk != ServiceState.Stop)
                {
                    try
                    {
                        // Event id 1072 marks a stop request; the service itself is not touched
                        // here.
                        this._oskLog.WriteEntry("Stopping OSK via EventLog", EventLogEntryType.Information, 1072);
                    }
                    catch (Exception ex)
                    {
                        DesktopLogger.WriteLine("getting service status threw an exception: ", ex);
                    }
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("getting service status threw an exception: ", ex);
            }
        }
        
                
        /// <summary>
        /// Restores the state captured at construction. Nothing happens when the current state
        /// already matches or the initial state was neither Stop nor Start. Example: an initial
        /// Stop with a current Start calls DisableOSK, and if that throws, the 1072 stop entry is
        /// written instead.
        /// </summary>
        public void RevertOSKToInitialStatus()
        {
            try
            {

                ServiceState currentStatus = this.GetOSKServiceStatus();

                if (currentStatus != this._initialStatus)
                {
                    switch (this._initialStatus)
                    {
                        case ServiceState.Stop:
                            {
                                try
                                {
                                    OnScreenKeyboardManagement.DisableOSK();
                                }
                                catch (Exception)
                                {
                                    // If writing this entry fails too, the outer catch takes it
                                    // and it is only logged.
                                    this._oskLog.WriteEntry("Reverting OSK via EventLog to Stopped State", EventLogEntryType.Information, 1072);
                                }
                            }
                            break;
                        case ServiceState.Start:
                            {
                                
                                try
                                {
                                    OnScreenKeyboardManagement.EnableOSK();
                                }
                                catch
                                {
                                    this._oskLog.WriteEntry("Reverting OSK via EventLog to Started State", EventLogEntryType.Information, 1077);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Win32Exception w)
            {
                // GetBaseException gives the innermost exception, whose message is what gets
                // logged.
                Exception e = w.GetBaseException();
                DesktopLogger.WriteLine("e.Message " + e.Message);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Unhandled Exception in RevertOSK: ", ex);
            }
        }

        /// <summary>
        /// Requests a start without checking the current state: writes the 1077 entry, then starts
        /// polling for Start.
        /// </summary>
        public void EnableOSK()
        {
            try
            {
                this.GetOSKServiceStatus();
                this._oskLog.WriteEntry("Starting OSK via EventLog", EventLogEntryType.Information, 1077);
                // Start leaves Tag untouched, so on an already running poll the miss count carries
                // on rather than restarting.
                EnableOSKPendingTimer.Start();
            }
            catch (Win32Exception w)
            {
                DesktopLogger.WriteLine("w.Message: " + w.Message);
                DesktopLogger.WriteLine("w.ErrorCode " + w.ErrorCode.ToString());
                DesktopLogger.WriteLine("w.NativeErrorCode " + w.NativeErrorCode.ToString());
                DesktopLogger.WriteLine("w.StackTrace " + w.StackTrace);
                DesktopLogger.WriteLine("w.Source " + w.Source);
                Exception e = w.GetBaseException();
                DesktopLogger.WriteLine("e.Message " + e.Message);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Unhandled Exception in EnableOSK: ", ex);
            }
        }

        /// <summary>
        /// Cancels any disable debounce, so the next DisableOSKIfRunning acts at once, and defers
        /// the start check by 800 ms through EnableOSKTimer, whose tick calls
        /// EnableOSKNowIfStopped.
        /// </summary>
        public void EnableOSKIfStopped()
        {
            TimerManager.StopTimer(this.DisableOSKTimer);
            if (null != this.EnableOSKTimer)
            {
                this.EnableOSKTimer.Start();
            }
            else
            {
                this.EnableOSKNowIfStopped();
            }
        }

        public void EnableOSKNowIfStopped()
        {
            try
            {
                ServiceState osk = this.GetOSKServiceStatus();

                // Skips Start and StartPending, so a running or already starting service gets no
                // duplicate 1077 entry.
                if (osk != ServiceState.Start && osk != ServiceState.StartPending)
                {
                    
                    try
                    {
                        this._oskLog.WriteEntry("Starting OSK via EventLog", EventLogEntryType.Information, 1077);
                        EnableOSKPendingTimer.Start();
                    }
                    catch (Exception ex)
                    {
                        DesktopLogger.WriteLine("getting service status threw an exception: ", ex);
                    }
                }

               
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("getting service status threw an exception: ", ex);
            }
        }

        public ServiceState GetOSKServiceStatus()
        {
            ServiceState retval = default(ServiceState);

            if (string.IsNullOrWhiteSpace(OnScreenKeyboardServiceName) == false)
            {
                retval = CustomServiceControlManager.GetServiceStatus(OnScreenKeyboardServiceName);
            }

            return retval;
        }

        /// <summary>
        /// Same query without the singleton, so callers can read the state without creating the
        /// instance, which would capture the initial state and create the timers.
        /// </summary>
        public static ServiceState GetOSKServiceStatusStatic()
        {
            ServiceState retval = default(ServiceState);

            if (string.IsNullOrWhiteSpace(OnScreenKeyboardServiceName) == false)
            {
                retval = CustomServiceControlManager.GetServiceStatus(OnScreenKeyboardServiceName);
            }

            return retval;
        }
        

        /// <summary>
        /// This timer only marks the 800 ms debounce window; stopping it lets the next
        /// DisableOSKIfRunning act again.
        /// </summary>
        private void DisableOSKTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(this.DisableOSKTimer);
        }
        /// <summary>
        /// Stopped before the check, so each run of this timer leads to one start check.
        /// </summary>
        private void EnableOSKTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(this.EnableOSKTimer);
            this.EnableOSKNowIfStopped();
        }

        /// <summary>
        /// Polling ends once the service reports Start; otherwise the tick counts the miss until
        /// the counter passes 12.
        /// </summary>
        private void EnableOSKPendingTimer_Tick(object sender, EventArgs e)
        {
            if (ServiceState.Start == GetOSKServiceStatus())
            {
                this.EnableOSKPendingTimer_Stop();
            }
            else
            {
                if (null != this.EnableOSKPendingTimer
                    && this.EnableOSKPendingTimer.Tag is int)
                {
                    if (12 < (int)this.EnableOSKPendingTimer.Tag)
                    {
                        // Fail-safe. Stop trying after a timeout.
                        this.EnableOSKPendingTimer_Stop();
                    }
                    else
                    {
                        this.EnableOSKPendingTimer.Tag = (int)this.EnableOSKPendingTimer.Tag + 1;
                    }
                }
                else
                {
                    this.EnableOSKPendingTimer_Stop();
                }
            }
        }

        /// <summary>
        /// Resetting Tag to 0 gives the next start request the full polling budget.
        /// </summary>
        private void EnableOSKPendingTimer_Stop()
        {
            if (null != this.EnableOSKPendingTimer)
            {
                if (this.EnableOSKPendingTimer.IsEnabled)
                {
                    this.EnableOSKPendingTimer.Stop();
                }
                this.EnableOSKPendingTimer.Tag = 0;
            }
        }
        
    }
}
