/*
 * Runs DisableOSKCommand.exe under mono with the registry kept in a fresh folder. The program
 * exits with 1 and prints nothing, yet the test expects the Start value of the tablet input
 * service key to be stored as 4.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using Xunit;

namespace WRITEit.Tests
{
    public class DisableOSKCommandTests
    {
        [Fact]
        public void SetsTheKeyboardServiceStartTypeToDisabledAndFailsOnTheStopMonoCannotMake()
        {
            string registry = MonoProcess.NewFolder();
            int exitCode = MonoProcess.Run("DisableOSKCommand.exe",
                new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registry } }, out string output);

            Assert.Equal(1, exitCode);
            Assert.Equal("", output);
            // Mono stores a key as nested folders with lower-cased names and keeps the key's
            // values in values.xml. Only the first value element is checked.
            string values = Path.Combine(registry, "LocalMachine", "system", "currentcontrolset", "services", "tabletinputservice", "values.xml");
            XElement start = XDocument.Load(values).Root.Element("value");
            Assert.Equal("Start", (string)start.Attribute("name"));
            Assert.Equal("4", start.Value);
        }
    }
}
