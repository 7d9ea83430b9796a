/*
 * Runs CreateEventSource.exe under mono with its event log kept as folders in a fresh temporary
 * folder. It then checks the exit code, the printed line, and which log and source folders exist
 * afterwards.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace WRITEit.Tests
{
    public class CreateEventSourceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder. Every Run
        /// within one test shares that folder, which is why a second create in the same test sees
        /// the first.
        /// </summary>
        private readonly string _logs = MonoProcess.NewFolder();

        /// <summary>
        /// Setting MONO_EVENTLOG_TYPE to "local:" plus a folder makes mono store each log as a
        /// folder with a subfolder per source. The tests inspect those folders.
        /// </summary>
        private int Run(out string output, params string[] args)
        {
            return MonoProcess.Run("CreateEventSource.exe",
                new Dictionary<string, string> { { "MONO_EVENTLOG_TYPE", "local:" + _logs } }, out output, args);
        }

        [Fact]
        public void CreatesThenDeletesTheDefaultSource()
        {
            Assert.Equal(0, Run(out string output));
            Assert.Equal("CreateEventSource WRITEit, Evritra-OSK_Management", output);
            Assert.True(Directory.Exists(Path.Combine(_logs, "Evritra-OSK_Management", "WRITEit")));

            Assert.Equal(0, Run(out output, "/DELETE"));
            Assert.Equal("DeleteEventSource WRITEit", output);
            Assert.False(Directory.Exists(Path.Combine(_logs, "Evritra-OSK_Management", "WRITEit")));
        }

        [Fact]
        public void BlankArgumentsKeepTheDefaultsAndOthersNameSourceAndLog()
        {
            // The first argument is only looked at for /DELETE. The whitespace second argument
            // keeps the default source WRITEit, and the third names the log.
            Assert.Equal(0, Run(out string output, "/anything", " ", "OtherLog"));
            Assert.Equal("CreateEventSource WRITEit, OtherLog", output);
            Assert.True(Directory.Exists(Path.Combine(_logs, "OtherLog", "WRITEit")));

            // An empty first argument and a named second one create that source under the default
            // log.
            Assert.Equal(0, Run(out output, "", "OtherSource"));
            Assert.True(Directory.Exists(Path.Combine(_logs, "Evritra-OSK_Management", "OtherSource")));
        }

        [Fact]
        public void ASourceThatExistsAlreadyPrintsExceptionAndExitsOne()
        {
            Assert.Equal(0, Run(out string output));
            // Creating the same source again in the same folder prints Exception and exits with 1
            // instead of 0.
            Assert.Equal(1, Run(out output));
            Assert.Equal("Exception", output);
        }
    }
}
