using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using com.evritra.writeanywhere.Core;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>
    /// OSKHandler asks for the keyboard service to start or stop by writing entries to its event log,
    /// kept here in a folder. Mono has no service manager, so the service's state reads as Unknown.
    /// The handler lives on a thread of its own whose dispatcher runs, as on WRITEit's UI thread.
    /// </summary>
    public class OSKHandlerTests
    {
        static readonly Dispatcher UiThread;
        static readonly OSKHandler Handler;

        static OSKHandlerTests()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + MonoProcess.NewFolder());
            ManualResetEvent ready = new ManualResetEvent(false);
            Dispatcher uiThread = null;
            OSKHandler handler = null;
            new Thread(() =>
            {
                handler = OSKHandler.getInstance();
                uiThread = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            }) { IsBackground = true }.Start();
            ready.WaitOne();
            UiThread = uiThread;
            Handler = handler;
        }

        // Mono's Dispatcher.Invoke from another thread does not return, so wait for the call's end here.
        static void OnUiThread(Action call)
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                UiThread.BeginInvoke(DispatcherPriority.Normal, new Action(() => { call(); done.Set(); }));
                Assert.True(done.WaitOne(5000));
            }
        }

        static int Entries(long eventId)
        {
            using (EventLog log = new EventLog(OSKHandler.OskEventLogName))
            {
                return log.Entries.Cast<EventLogEntry>().Count(entry => entry.InstanceId == eventId);
            }
        }

        // After a start request the handler polls until the service reports the start.
        static bool StartIsPending()
        {
            bool pending = false;
            DispatcherTimer poll = (DispatcherTimer)typeof(OSKHandler).GetField("EnableOSKPendingTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Handler);
            OnUiThread(() => pending = poll.IsEnabled);
            return pending;
        }

        [Fact]
        public void AStartIsRequestedAndAStopWhileItIsPendingEndsItAtMostOnceIn800Milliseconds()
        {
            OnUiThread(Handler.EnableOSKNowIfStopped);
            Assert.Equal(1, Entries(1077));
            Assert.True(StartIsPending());

            OnUiThread(Handler.DisableOSKIfRunning);
            Assert.False(StartIsPending());
            OnUiThread(Handler.DisableOSKIfRunning);
            Assert.Equal(1, Entries(1072));

            // Once the 800 ms have passed (the timer's tick may come late on a busy machine), the next call writes again.
            for (int tries = 0; tries < 50 && Entries(1072) < 2; tries++)
            {
                Thread.Sleep(100);
                OnUiThread(Handler.DisableOSKIfRunning);
            }
            Assert.Equal(2, Entries(1072));

            // A stop within the 800 ms of a delayed start cancels that start.
            OnUiThread(Handler.EnableOSKIfStopped);
            OnUiThread(Handler.DisableOSKIfRunning);
            Thread.Sleep(2000);
            Assert.Equal(1, Entries(1077));
        }
    }
}
