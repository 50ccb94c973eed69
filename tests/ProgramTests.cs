/*
 * Runs the built migration tool end to end as a separate mono process. It works against the
 * machine-wide LxiData.xml under the common application data Keysight folder and the HKLM
 * SOFTWARE\Agilent registry tree, then checks the tool's console output, the data file and the
 * event log entry. Each test starts and ends with that folder and that registry tree deleted, and
 * the assembly attribute turns off parallel runs because every test shares this machine state. A
 * test registers the built InstrumentApp stub, copied into a fresh work folder with an
 * InstrumentApp.xml of chosen values, and then calls Run and reads back what was stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LxiWebpageDataMigrationTool.Tests
{
    /// <summary>
    /// Runs the built tool as the installer does, against the machine-wide service folder and registry,
    /// which each test starts without and leaves without.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Trimming the trailing separator makes Name and the Parent chain read the output folder's
        /// own path segments, which Root and Built depend on.
        /// </summary>
        private static readonly DirectoryInfo TestOutput = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        /// <summary>
        /// Four levels up from the output folder, for example from Root/tests/bin/Debug/net472 to
        /// Root.
        /// </summary>
        private static readonly string Root = TestOutput.Parent.Parent.Parent.Parent.FullName;
        /// <summary>
        /// Clean deletes this whole machine-wide folder, so anything else kept under it is lost
        /// when the tests run.
        /// </summary>
        private static readonly string KeysightFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Keysight");
        /// <summary>
        /// This is the same path the LxiDataManager stub loads and saves, so the tests read exactly
        /// what the tool wrote.
        /// </summary>
        private static readonly string ServiceData = Path.Combine(KeysightFolder, "Application Services", "LxiData.xml");
        /// <summary>
        /// A new GUID-named temp folder for each test instance holds the copied instrument
        /// application and the local event log.
        /// </summary>
        private readonly string workFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ProgramTests()
        {
            // Cleaning before the test as well keeps data or registrations left by an aborted run
            // from changing what the tool finds.
            this.Clean();
            Directory.CreateDirectory(this.workFolder);
        }

        public void Dispose()
        {
            this.Clean();
            Directory.Delete(this.workFolder, true);
        }

        [Fact]
        public void FirstRunInitializesAndLaterRunLeavesDataInPlace()
        {
            // On a clean machine with nothing registered, the first run creates LxiData.xml
            // without migrating anything.
            Assert.Equal("LXI Data initialized, no prior data migrated.", this.Run().Trim());
            string deployed = File.ReadAllText(ServiceData);
            string entry = this.EventEntry();
            Assert.Contains("InstanceID: 4", entry);
            // The entry type is matched by its numeric value, as the local log file holds it.
            Assert.Contains("EntryType: " + (int)EventLogEntryType.Information, entry);
            Assert.Contains("LXI Data initialized, no prior data migrated.", entry);

            // The second run must report the data as already present and leave the file unchanged,
            // compared against the text saved after the first run.
            Assert.Equal("Lxi Data already in place: no initialization or migration performed.", this.Run().Trim());
            Assert.Equal(deployed, File.ReadAllText(ServiceData));
        }

        [Fact]
        public void MissingRegisteredAssemblyIsReportedAsWarning()
        {
            // The registered assembly path does not exist, so the tool must print an error naming
            // it and log a Warning instead of the initialized message.
            Register(@"SOFTWARE\Agilent\ACCL\LXI Web", Path.Combine(this.workFolder, "Missing.dll"));

            string output = this.Run();
            Assert.StartsWith("Error migrating LXI data.", output);
            Assert.Contains("Missing.dll", output);
            string entry = this.EventEntry();
            Assert.Contains("EntryType: " + (int)EventLogEntryType.Warning, entry);
            Assert.Contains("Error migrating LXI data.", entry);
        }

        [Fact]
        public void MigrationStoresWhatTheInstrumentApplicationKnew()
        {
            // ModelName and LMN differ here, so the assertions below can show that the stored
            // ModelName is taken from LMN.
            this.RegisterInstrumentApp(
                @"SOFTWARE\Agilent\ACCL\LXI Web",
                new XElement("ModelName", "M1"),
                new XElement("LMN", "M1-LXI"),
                new XElement("LSN", "SN42"),
                new XElement("LxiManufacturerName", "Maker"),
                new XElement("DefaultWebpagePassword", "Agilent"),
                new XElement("SupportsScpi", true),
                new XElement("ScpiTcpipSocketPort", 5125),
                new XElement("SupportsGpib", true),
                new XElement("GpibAddress", 9),
                new XElement("IPAddress", "10.0.0.5"),
                new XElement("SubnetMask", "255.0.0.0"),
                new XElement("Gateway", "10.0.0.1"),
                new XElement("DnsServer1", "10.0.0.2"),
                new XElement("DnsServer2", "10.0.0.3"));
            // The MdnsMediator stub reads these values from this key, and because ResolvedHostName
            // is set, its host-name fallback is not used.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Agilent\ACCL\LXI Web"))
            {
                key.SetValue("ScpiTelnetPortNumber", 5124);
                key.SetValue("HISlipPortNumber", 4881);
                key.SetValue("MdnsEnabled", 1);
                key.SetValue("DesiredServiceName", "Bench one");
                key.SetValue("ResolvedServiceName", "Bench one (2)");
                key.SetValue("ResolvedHostName", "bench.local");
                key.Flush();
            }

            // The second line names each source the tool drew data from, in this order.
            Assert.Equal(
                "LXI Data initialized and prior data migrated.\r\nData sources: IWebPageInformation ILxiConfiguration IStaticIPSettings MdnsMediator NetworkConfig",
                this.Run().Trim());
            XElement data = XDocument.Load(ServiceData).Root;
            // The stored ModelName, SerialNumber and Manufacturer come from LMN, LSN and
            // LxiManufacturerName, and ScpiTcpipSocketPort becomes ScpiSocketPort.
            Assert.Equal("M1-LXI", (string)data.Element("ModelName"));
            Assert.Equal("SN42", (string)data.Element("SerialNumber"));
            Assert.Equal("Maker", (string)data.Element("Manufacturer"));
            Assert.Equal(5125, (int)data.Element("ScpiSocketPort"));
            Assert.Equal(9, (int)data.Element("GpibAddress"));
            Assert.Equal("10.0.0.5 255.0.0.0 10.0.0.1 10.0.0.2 10.0.0.3", string.Join(" ", (string)data.Element("LanConfigIpAddress"), (string)data.Element("LanConfigSubnetMask"), (string)data.Element("LanConfigGateway"), (string)data.Element("LanConfigDnsServer1"), (string)data.Element("LanConfigDnsServer2")));
            // The telnet and HiSLIP ports come from the registry values 5124 and 4881, because the
            // XML sets no ScpiTelnetPort.
            Assert.Equal(5124, (int)data.Element("ScpiTelnetPort"));
            Assert.Equal(4881, (int)data.Element("HislipPort"));
            Assert.True((bool)data.Element("MdnsEnabled"));
            // Description takes DesiredServiceName, while the resolved service and host names go
            // to their own elements unchanged.
            Assert.Equal("Bench one", (string)data.Element("Description"));
            Assert.Equal("Bench one (2)", (string)data.Element("ServiceNameMdnsResolved"));
            Assert.Equal("bench.local", (string)data.Element("HostNameMdnsResolved"));
            // HostName is this machine's name, which the NetworkConfiguration stub reads with
            // Dns.GetHostName.
            Assert.Equal(Dns.GetHostName(), (string)data.Element("HostName"));
            // The choice Agilent is stored as the salted hash of lowercase agilent in the Default
            // hash and salt pair.
            AssertPassword(data, "agilent", "PasswordHashDefault", "PasswordSaltDefault");
        }

        /// <summary>
        /// Each row gives the DefaultWebpagePassword choice, the LxiDefaultPassword text (null
        /// writes an empty element), the password whose hash must be stored, and whether checking
        /// stays on; Keysight and None both store keysight, and Custom stores its own text, or
        /// keysight when that element is empty.
        /// </summary>
        [Theory]
        [InlineData("Keysight", null, "keysight", true)]
        [InlineData("None", null, "keysight", false)]
        [InlineData("Custom", "s3cret", "s3cret", true)]
        [InlineData("Custom", null, "keysight", true)]
        public void DefaultPasswordAndInterfaceRules(string defaultPassword, string lxiDefaultPassword, string expectedPassword, bool checkingEnabled)
        {
            // Registered under SOFTWARE\Agilent alone, without SCPI.
            this.RegisterInstrumentApp(
                @"SOFTWARE\Agilent",
                new XElement("DefaultWebpagePassword", defaultPassword),
                new XElement("LxiDefaultPassword", lxiDefaultPassword),
                new XElement("LxiManufacturerName", "Keysight"),
                new XElement("SupportsScpi", false),
                new XElement("SupportsGpib", true),
                new XElement("SupportsUsb", true));

            Assert.StartsWith("LXI Data initialized and prior data migrated.", this.Run());
            XElement data = XDocument.Load(ServiceData).Root;
            AssertPassword(data, expectedPassword, "PasswordHash", "PasswordSalt");
            // When checking stays on, the element is not written and reads as null; for None it
            // holds the text false.
            Assert.Equal(checkingEnabled ? null : "false", (string)data.Element("PasswordCheckingEnabled"));
            Assert.Equal(checkingEnabled, data.Element("PasswordHashDefault") != null);
            // SupportsGpib and SupportsUsb are true in the XML, yet with SupportsScpi false no
            // GPIB or USB element is stored.
            Assert.Null(data.Element("SupportsGpib"));
            Assert.Null(data.Element("GpibAddress"));
            Assert.Null(data.Element("SupportsUsb"));
            Assert.Null(data.Element("UsbModelCode"));
        }

        /// <summary>
        /// The salt is random on each write, so the check recomputes the hash from the stored salt,
        /// using the same 10000 iterations and 32 bytes as LxiDataManager.SetPassword, and compares
        /// the Base64 text; a missing salt element makes FromBase64String throw, which fails the
        /// test.
        /// </summary>
        private static void AssertPassword(XElement data, string password, string hashName, string saltName)
        {
            using (Rfc2898DeriveBytes hash = new Rfc2898DeriveBytes(password, Convert.FromBase64String((string)data.Element(saltName)), 10000))
            {
                Assert.Equal(Convert.ToBase64String(hash.GetBytes(32)), (string)data.Element(hashName));
            }
        }

        /// <summary>
        /// Creates the HKLM key path as needed, and Flush writes the value out before the tool
        /// process is started.
        /// </summary>
        private static void Register(string keyName, string assemblyPath)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue("WebPageInformation", assemblyPath);
                key.Flush();
            }
        }

        /// <summary>
        /// Maps a project to the output folder of the same configuration and framework as the
        /// tests, for example Root/src/bin/Debug/net472.
        /// </summary>
        private static string Built(string project)
        {
            return Path.Combine(Root, project, "bin", TestOutput.Parent.Name, TestOutput.Name);
        }

        /// <summary>
        /// InstrumentWebpageInformation loads InstrumentApp.xml from beside its own assembly, so
        /// its DLLs are copied here together with the XML; File.Copy fails on an existing file, so
        /// this is called once per test.
        /// </summary>
        private void RegisterInstrumentApp(string keyName, params XElement[] values)
        {
            foreach (string file in Directory.GetFiles(Built(Path.Combine("stubs", "InstrumentApp")), "*.dll"))
            {
                File.Copy(file, Path.Combine(this.workFolder, Path.GetFileName(file)));
            }

            // Each element named after a property supplies that property's text, and an absent
            // element gives the property type's default.
            new XElement("InstrumentApp", values).Save(Path.Combine(this.workFolder, "InstrumentApp.xml"));
            Register(keyName, Path.Combine(this.workFolder, "InstrumentApp.dll"));
        }

        private string Run()
        {
            // Only standard output is redirected and returned, so anything the tool writes to
            // standard error is not seen.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Built("src"), "LxiWebpageDataMigrationTool.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // MONO_IOMAP=all lets Windows-style paths, such as the backslashed service data
            // folder, resolve under mono.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Event log writes go to a file store inside the work folder, which EventEntry reads
            // and Dispose deletes.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(this.workFolder, "events");
            using (Process process = Process.Start(start))
            {
                // Reading to the end before waiting keeps a full output pipe from blocking the
                // child while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string EventEntry()
        {
            // 1.log is the first entry in this test's Application log, so after two runs it still
            // holds the first run's entry.
            return File.ReadAllText(Path.Combine(this.workFolder, "events", "Application", "1.log"));
        }

        private void Clean()
        {
            if (Directory.Exists(KeysightFolder))
            {
                Directory.Delete(KeysightFolder, true);
            }

            // With false, DeleteSubKeyTree does not throw on a missing key, and deleting this tree
            // clears both registration keys the tests use.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Agilent", false);
        }
    }
}
