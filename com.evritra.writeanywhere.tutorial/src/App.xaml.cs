/*
 * Starts the tutorial as a single instance guarded by a named mutex and sets the thread culture
 * from a /culture: argument. A later instance brings the running TutorialWindow to the front and
 * shuts down. The first instance opens TutorialWindow only when some argument names a culture that
 * CultureInfo accepts, and otherwise shuts down too. OnExit releases and closes the mutex that
 * OnStartup created.
 */
using System;
using System.Threading;
using System.Windows;
using com.evritra.writeanywhere.Core;
using System.Globalization;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Named mutexes are shared across processes, so every tutorial process that uses this name
        /// contends for the same mutex.
        /// </summary>
        const String MUTEX_NAME = "WRITEit_Tutorial_{C511225D-6069-4BC7-81B0-2A7B22EB27E9}";
        private Mutex mInstanceMutex = null;

        public App()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            bool exitWithoutWindow = true;
            Boolean aCreatedNew;
            // Asking for initial ownership lets the first process hold the mutex until OnExit.
            // aCreatedNew comes back false when the name already exists, and in that case
            // ownership is not granted.
            mInstanceMutex = new Mutex(true, MUTEX_NAME, out aCreatedNew);
            if (!aCreatedNew)
            {
                // A later instance brings the running tutorial forward and then falls through to
                // Shutdown, since exitWithoutWindow is still true.
                IntPtr hwndTutorial = Native.FindWindow(null, "TutorialWindow");
                if (hwndTutorial != IntPtr.Zero)
                {
                    Native.SetForegroundWindow(hwndTutorial);
                }
            }
            else
            {
                //Check culture.
                for (int i = 0; i < e.Args.Length; i++)
                {
                    string argv = e.Args[i].ToLower();
                    if (argv.StartsWith("/culture:"))
                    {
                        // Substring(9) skips the nine characters of the prefix in the original
                        // argument, so /CULTURE:fr-FR yields fr-FR with its case kept. If several
                        // such arguments appear, the last valid one wins.
                        string cultureName = e.Args[i].Substring(9).Trim();
                        if (!String.IsNullOrEmpty(cultureName))
                        {
                            // An unknown culture name throws here, leaving exitWithoutWindow true, so
                            // the app exits without a window.
                            try
                            {
                                CultureInfo ci = new CultureInfo(cultureName);

                                Thread.CurrentThread.CurrentUICulture = ci;
                                Thread.CurrentThread.CurrentCulture = ci;

                                exitWithoutWindow = false;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            if (exitWithoutWindow)
            {
                Shutdown();
                return;
            }
            TutorialWindow mainWindow = new TutorialWindow();
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                try
                {
                    if (mInstanceMutex != null)
                    {
                        // A later instance never owned the mutex, so ReleaseMutex throws there and
                        // the catch ignores it.
                        mInstanceMutex.ReleaseMutex();
                    }
                }
                catch
                {
                }
            }
            finally
            {
                // This runs even when releasing failed, so the handle is always closed and the
                // field cleared.
                try
                {
                    if (mInstanceMutex != null)
                    {
                        mInstanceMutex.Close();
                        mInstanceMutex = null;
                    }
                }
                catch
                {
                }
            }
            base.OnExit(e);
        }
    }
}
