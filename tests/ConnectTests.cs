/*
 * Checks how the client connects: through the ini file that SampleDataTest writes, through a
 * config file's altabex section, and what happens when the config, the data file or the system ids
 * don't fit. Each test works on its own copy of the sample data, so deleting or overwriting
 * DataFile affects only that test. LogHook lets a test step into the middle of Connect by reacting
 * to a line the client writes to standard error.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using IXVANOR.Cam.DataService.ALTABEX.Configuration;
using IXVANOR.Cam.DataService.Contracts;
using Xunit;

namespace IXVANOR.Cam.DataService.ALTABEX.Tests
{
    public class ConnectTests : SampleDataTest
    {
        [Fact]
        public void ConnectWithIniFileGivesItsSystemData()
        {
            using var client = Connect();
            var systemInfo = client.GetSystemData();

            Assert.True(client.IsConnected);
            // The expected values are the ones written into the ini file under other key names:
            // DataLang=DE becomes DataLanguage and ConnectionString=cad becomes CadDestination.
            Assert.Equal(("TESTER", "EN", "DE", "cad", "provider", "localhost", "catalog"), (systemInfo.UserId, systemInfo.Language, systemInfo.DataLanguage, systemInfo.CadDestination, systemInfo.ProviderName, systemInfo.DataSource, systemInfo.InitialCatalog));
        }

        [Fact]
        public void GetMachinesGivesEachMachineWithItsGroup()
        {
            using var client = Connect();

            Assert.Equal(new[] { ("M-01", "DMU 50", "MG-MILL", "Milling centres"), ("M-02", "CTX 510", "MG-TURN", "Lathes") }, client.GetMachines().Select(m => (m.Id, m.Name, m.GroupId, m.GroupName)));
        }

        [Fact]
        public void ConnectWithConfigFileUsesItsAltabexSection()
        {
            // The section type is TDMv4Configuration, and the DataFile setting points at this
            // test's copy, so GetTool can find T-1001 in the sample data.
            var exePath = WriteConfig($"<configuration><configSections><section name=\"altabex\" type=\"{typeof(TDMv4Configuration).AssemblyQualifiedName}\" /></configSections>" +
                $"<altabex><masterSystem value=\"MLCAM\" /><targetSystem value=\"VERTEX\" /><settings><add key=\"DataFile\" value=\"{DataFile}\" /><add key=\"UserId\" value=\"CONFIG\" /></settings></altabex></configuration>");
            using var client = new CamDataServiceClient(exePath);
            client.Connect();

            Assert.Equal("CONFIG", client.GetSystemData().UserId);
            Assert.Equal("T-1001", client.GetTool("T-1001").Id);
        }

        [Fact]
        public void ConfigWithoutAltabexSectionFails()
        {
            var exePath = WriteConfig("<configuration />");

            // A config with no altabex section is expected to fail in the constructor, before
            // Connect is ever called.
            var exception = Assert.Throws<ConfigurationErrorsException>(() => new CamDataServiceClient(exePath));
            Assert.Contains("\"altabex\" section", exception.Message);
        }

        [Fact]
        public void UnreadableDataFileFailsConnect()
        {
            // The engine's Init can't deserialize this text. Connect is expected to report that as
            // InitializationException and leave the client unconnected.
            File.WriteAllText(DataFile, "{ not json");
            using var client = new CamDataServiceClient(IniFile, "MLCAM", "VERTEX");

            Assert.Throws<InitializationException>(client.Connect);
            Assert.False(client.IsConnected);
        }

        [Fact]
        public void ConnectAgainRetriesTheListEngineWhenOnlyItFailed()
        {
            // The file's text is kept so it can be written back after the failing connect.
            var data = File.ReadAllText(DataFile);
            var standardError = Console.Error;
            using var client = new CamDataServiceClient(IniFile, "MLCAM", "VERTEX");
            // The data file is gone from the moment the tool engine has connected, so the list
            // engine fails.
            Console.SetError(new LogHook("Mapping initialized", () => File.Delete(DataFile)));

            try
            {
                Assert.Throws<InitializationException>(client.Connect);
            }
            finally
            {
                // Standard error is restored in finally so that writes made after this test don't
                // go into the hook.
                Console.SetError(standardError);
            }

            // With the data back, a second Connect is expected to succeed and make the list
            // methods usable.
            File.WriteAllText(DataFile, data);
            client.Connect();

            Assert.Equal("L-100", client.GetMappedToolList("L-100").Id);
        }

        [Fact]
        public void SystemThatTheDataDoesNotListLeavesTheToolMethodsUninitialized()
        {
            // NOSYSTEM isn't in the data file's list of systems, so creating the mapping gives
            // false. The test expects Connect to succeed anyway while the tool methods throw.
            using var client = new CamDataServiceClient(IniFile, "MLCAM", "NOSYSTEM");
            client.Connect();

            Assert.True(client.IsConnected);
            Assert.Throws<InitializationException>(() => client.GetTool("T-1001"));
            Assert.Throws<InitializationException>(() => client.GetToolLists());
        }

        [Fact]
        public void CallsBeforeConnectFail()
        {
            using var client = new CamDataServiceClient(IniFile, "MLCAM", "VERTEX");

            Assert.Throws<InitializationException>(() => client.IsToolAvailable("T-1001"));
            Assert.Throws<InitializationException>(() => client.GetMappedToolList("L-100"));
        }

        /// <summary>
        /// Standard error that runs an action once, when this thread first logs a line holding the
        /// given text.
        /// </summary>
        private sealed class LogHook : StringWriter
        {
            /// <summary>
            /// Taken when the hook is constructed, on the test's thread, so lines logged by other
            /// threads can't trigger the action.
            /// </summary>
            private readonly int m_ThreadId = Environment.CurrentManagedThreadId;
            private readonly string m_Text;
            private Action m_Action;

            public LogHook(string text, Action action)
            {
                m_Text = text;
                m_Action = action;
            }

            public override void WriteLine(string value)
            {
                if (m_Action != null && Environment.CurrentManagedThreadId == m_ThreadId && value.Contains(m_Text))
                {
                    // m_Action is cleared before the call, so the action runs once even if it logs
                    // a matching line itself.
                    var action = m_Action;
                    m_Action = null;
                    action();
                }
            }
        }

        /// <summary>
        /// Writes an executable and its config file; the path of the executable is what the config
        /// constructor takes.
        /// </summary>
        private string WriteConfig(string configuration)
        {
            // The config file sits beside the executable under the executable's name plus
            // ".config", the name .NET looks for when it opens an executable's configuration.
            var exePath = Path.Combine(m_Folder, "cam.exe");
            File.WriteAllText(exePath, string.Empty);
            File.WriteAllText(exePath + ".config", configuration);
            return exePath;
        }
    }
}
