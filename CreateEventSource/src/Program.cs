/*
 * Registers or removes a Windows event log source from the command line, then exits with code 0 on
 * success or 1 if anything throws. The first argument picks the action, and the second and third
 * override the built-in source and log names.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace CreateEventSource
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                // Any first argument other than /delete, compared case-insensitively, still
                // creates. Overriding a name therefore needs some first argument, e.g. "create
                // MySource MyLog".
                bool createSource = true;
                if((args.Length > 0) &&
                    !string.IsNullOrWhiteSpace(args[0]))
                {
                    if(string.Compare(args[0], @"/delete", true, CultureInfo.InvariantCulture) == 0)
                    {
                        createSource = false;
                    }
                }
                string sourceName = @"WRITEit";
                string logName = @"Evritra-OSK_Management";
                // Missing, blank or whitespace-only arguments keep the default names.
                if((args.Length > 1) &&
                    !string.IsNullOrWhiteSpace(args[1]))
                {
                    sourceName = args[1];
                }
                if((args.Length > 2) &&
                    !string.IsNullOrWhiteSpace(args[2]))
                {
                    logName = args[2];
                }
                if(createSource)
                {
                    EventLog.CreateEventSource(
                        new EventSourceCreationData(sourceName, logName));
                    Console.WriteLine(@"CreateEventSource " + sourceName + @", " + logName);
                }
                else
                {
                    EventLog.DeleteEventSource(sourceName);
                    Console.WriteLine(@"DeleteEventSource " + sourceName);
                }
                Environment.Exit(0);
                return 0;
            }
            catch(Exception)
            {
                // The inner catch swallows failures while printing or exiting, so the method still
                // returns 1.
                try
                {
                    Console.WriteLine(@"Exception");
                    Environment.Exit(1);
                }
                catch(Exception)
                {
                }
                return 1;
            }
        }
    }
}
