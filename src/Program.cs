/*
 * Creates a shared data file with restricted access the first time it runs, then fills it with
 * settings read through reflection from a previously installed web-page component. Main seeds the
 * file only when it is missing and then calls LxiDataMigrate. That method finds the component's
 * assembly path in the registry, loads it, and wraps the objects it finds in reflected adapters
 * held in static fields. It then hands them in a fixed order to the Store methods, which write
 * into the LxiDataManager singleton. Every Store method that finds data appends a name to
 * informationSources, and Main reports that list to the event log.
 */
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.Lxi;
using Keysight.Ccl.Api.SystemManagement;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;

namespace LxiWebpageDataMigrationTool
{
    class Program
    {
        /// <summary>
        /// Assigned only in LxiDataMigrate, just before the Store calls; the Store methods use it
        /// without a null check, so they must not run before that assignment.
        /// </summary>
        private static LxiDataManager dataMgr = null;
        /// <summary>
        /// Each reflected wrapper stays null when its source is absent or its construction fails,
        /// and the matching Store method then does nothing.
        /// </summary>
        private static ReflectedWebPageInformation webpageInformation = null;
        private static ReflectedStaticIPSettings staticIpSettings = null;
        private static ReflectedLxiConfiguration lxiConfiguration = null;
        private static ReflectedMdnsMediator mdnsMediator = null;
        private static ReflectedNetworkConfiguration networkConf = null;
        /// <summary>
        /// Each Store method that found data appends a space-prefixed name, for example "
        /// IWebPageInformation MdnsMediator". It stays empty when nothing was migrated, and it is
        /// also put in the error message to show how far migration got before a failure.
        /// </summary>
        static string informationSources = string.Empty;

        static void Main(string[] args)
        {
            // This message is kept only when the data file already exists, which is the one path
            // that writes nothing.
            string eventMessage = "Lxi Data already in place: no initialization or migration performed.";
            try
            {
                // The last part of the string is the application base.
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string companyBase = @"Keysight\Application Services";
                string serviceFolder = Path.Combine(appData, companyBase);
                string serviceData = Path.Combine(serviceFolder, "LxiData.xml");
                // The file's existence is the only guard. The copy happens before migration, so if
                // migration throws, the copied file stays in place and later runs skip migration
                // entirely.
                if (!File.Exists(serviceData))
                {
                    // Create the folder if it does not exist; access control is only there on Windows.
                    bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                    // CreateDirectory returns the existing directory without error when it is
                    // already there.
                    DirectoryInfo serviceDirectory = Directory.CreateDirectory(serviceFolder);
                    if (isWindows)
                    {
                        serviceDirectory.GetAccessControl();
                    }

                    // Copy the file from this service deploy location.
                    File.Copy(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LxiData.xml"),
                        serviceData);
                    // The permissions below are applied only on Windows NT platforms, matching the
                    // check made above.
                    if (isWindows)
                    {
                        // The rules are built into a new FileSecurity rather than read from the
                        // copied file, so only these two allow rules are supplied to
                        // SetAccessControl.
                        FileSecurity fileSecurity = new FileSecurity();
                        fileSecurity.AddAccessRule(new FileSystemAccessRule("USERS", FileSystemRights.Read, AccessControlType.Allow));
                        // This right is required for the user secret to work.
                        fileSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.FullControl, AccessControlType.Allow));
                        File.SetAccessControl(serviceData, fileSecurity);
                    }

                    // Migrate the data.
                    LxiDataMigrate();
                    // The list is empty when no registry value was found or no wrapper could be
                    // built; both cases lead to the "no prior data" message.
                    if (string.IsNullOrEmpty(informationSources))
                    {
                        eventMessage = "LXI Data initialized, no prior data migrated.";
                    }
                    else
                    {
                        eventMessage = string.Format("LXI Data initialized and prior data migrated.\r\nData sources:{0}", informationSources);
                    }
                }

                // Success and failure both log with event id 4 and differ only in entry type.
                EventLogHelper.WriteEntry(eventMessage, EventLogEntryType.Information, 4);
            }
            catch (Exception e)
            {
                // e.ToString() includes the exception type and stack trace, and informationSources
                // shows which Store steps had finished before the exception.
                eventMessage = string.Format("Error migrating LXI data.\r\nData sources:{0}\r\n{1}", informationSources, e.ToString());
                EventLogHelper.WriteEntry(eventMessage, EventLogEntryType.Warning, 4);
            }

            // The same message is echoed to the console whatever the outcome.
            Console.WriteLine(eventMessage);
        }

        /// <summary>
        /// See if the io 2.0 library is installed and if it is
        /// inspect it for T&M application-related LXI registration information.
        /// </summary>
        private static void LxiDataMigrate()
        {
            // The same value name is looked up under every key probed below, and the first
            // non-empty value wins.
            string key = "WebPageInformation";
            string iWebpageInfoAssembly = string.Empty;

            using (RegistryKey acclWebKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Agilent\\ACCL\\LXI Web"))
            using (RegistryKey agilentKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Agilent"))
            {
                if (acclWebKey != null)
                {
                    iWebpageInfoAssembly = (string)acclWebKey.GetValue(key);
                }

                // The parent key is consulted only when the more specific key is missing or gave
                // no value.
                if (string.IsNullOrEmpty(iWebpageInfoAssembly) && agilentKey != null)
                {
                    iWebpageInfoAssembly = (string)agilentKey.GetValue(key);
                }
            }

            if (string.IsNullOrEmpty(iWebpageInfoAssembly))
            {
                // Registry.LocalMachine uses the process's own registry view; this last attempt
                // opens the 64-bit view explicitly, so a 32-bit process can still find a value
                // written there.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey acclWebKey = baseKey.OpenSubKey("SOFTWARE\\Agilent\\ACCL\\LXI Web"))
                {
                    if (acclWebKey != null)
                    {
                        iWebpageInfoAssembly = (string)acclWebKey.GetValue(key);
                    }
                }
            }

            // With no assembly path there is nothing to migrate; every wrapper stays null and Main
            // reports that no prior data was migrated.
            if (string.IsNullOrEmpty(iWebpageInfoAssembly))
            {
                return;
            }

            // Step 1: Get the app path for the IWebpageInformation implementation assembly.
            string materialPath = Path.GetDirectoryName(iWebpageInfoAssembly);

            // Step 2: Load the assembly with reflection for the IWebpageInformation interface object construction.
            Assembly iWebpageInfoAssem = Assembly.LoadFrom(iWebpageInfoAssembly);
            // Failures in Assembly.LoadFrom are raised as exceptions rather than caught here, so
            // they reach Main's catch and are logged as a warning.
            if (iWebpageInfoAssem != null)
            {
                object iWebpageInfoObj = null;
                // Step 2.1: Get the type that implements the interface.
                Type iWebpageInfoType = iWebpageInfoAssem.GetTypes().First(t => t.IsClass && t.GetInterfaces().Where(i =>
                    i.Name == "IWebpageInformation").Any());
                // The type search above sits outside this try, and the interface is matched by
                // simple name only. If no class matches, First throws InvalidOperationException,
                // which also ends up in Main's catch.
                try
                {
                    // Step 2.2: Construct the instance of the IWebpageInformation implementing object and use to construct the
                    // adapter wrappers.
                    iWebpageInfoObj = Activator.CreateInstance(iWebpageInfoType);
                    // The wrappers are built in order, so a cast failure keeps the ones already
                    // assigned. For example, if ReflectedLxiConfiguration throws,
                    // webpageInformation is set while lxiConfiguration and staticIpSettings stay
                    // null.
                    webpageInformation = new ReflectedWebPageInformation(iWebpageInfoObj);
                    lxiConfiguration = new ReflectedLxiConfiguration(iWebpageInfoObj);
                    staticIpSettings = new ReflectedStaticIPSettings(iWebpageInfoObj);
                }
                catch (InvalidCastException)
                {
                    // Could be a second service using the same webpage instance.
                    // Try again for LXI specifics.
                    try
                    {
                        // The retry runs only when the failure happened at or before the
                        // LxiConfiguration wrapper. A second cast failure is swallowed and leaves
                        // staticIpSettings null.
                        if (lxiConfiguration == null)
                        {
                            staticIpSettings = new ReflectedStaticIPSettings(iWebpageInfoObj);
                        }
                    }
                    catch (InvalidCastException)
                    {
                    }
                }

                // Step 2.3: Check to see if there is a reference to Agilent.Cdf.Api.Lxi. If so, get the MdnsMediator.
                if (iWebpageInfoAssem.GetReferencedAssemblies().Any(r => r.Name == "Agilent.Cdf.Api.Lxi"))
                {
                    // Construct the ReflectedMdnsMediator if the same Lxi library was referenced by the instrument app.
                    Type mdnsMediatorType = Assembly.LoadFrom(materialPath + @"\Agilent.Cdf.Api.Lxi.dll").GetTypes().First(t => t.Name == "MdnsMediator");
                    // The first non-public instance constructor is invoked with no arguments, so
                    // the target type must expose a parameterless one in that position.
                    object mmObj = mdnsMediatorType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0].Invoke(new object[0]);
                    if (mmObj != null)
                    {
                        mdnsMediator = new ReflectedMdnsMediator(mmObj);
                    }

                    // The network configuration is looked for only when the library loaded above
                    // itself references the SystemManagement assembly.
                    if (Assembly.LoadFrom(materialPath + @"\Agilent.Cdf.Api.Lxi.dll").GetReferencedAssemblies().Any(r => r.Name == "Agilent.Cdf.Api.SystemManagement"))
                    {
                        // Construct the ReflectedNetworkConfiguration if SystemManagement assembly present.
                        Type networkConfType = Assembly.LoadFrom(materialPath + @"\Agilent.Cdf.Api.SystemManagement.dll").GetTypes().First(t => t.Name == "NetworkConfiguration");
                        // The first constructor found of any visibility is invoked with no
                        // arguments, and Retrieve is then called on the new object. Its result is
                        // cast to bool, and the wrapper is kept only when that result is true.
                        object ncObj = networkConfType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)[0].Invoke(new object[0]);
                        object getSuccess = networkConfType.GetMethod("Retrieve").Invoke(ncObj, new object[0]);
                        if (ncObj != null && (bool)getSuccess)
                        {
                            networkConf = new ReflectedNetworkConfiguration(ncObj);
                        }
                    }
                }

                // The order of the Store calls matters because later ones overwrite earlier
                // values. A non-empty LMN replaces the ModelName set from the web-page
                // information, and the mediator's telnet port replaces the ScpiTelnetPort set
                // there.
                dataMgr = LxiDataManager.Instance;
                // Step 3: Store objects as necessary.
                StoreWebpageInformation(webpageInformation, lxiConfiguration);
                StoreLxiConfiguration(lxiConfiguration);
                StoreStaticIPSettings(staticIpSettings);
                StoreMdnsMediator(mdnsMediator);
                StoreNetworkConfiguration(networkConf);
            }
        }

        /// <summary>
        /// Only the host name is migrated from the network configuration, and only when it is
        /// non-empty.
        /// </summary>
        private static void StoreNetworkConfiguration(ReflectedNetworkConfiguration networkConf)
        {
            if (networkConf != null)
            {
                informationSources += " NetworkConfig";
                // Migrate host name.
                if (!string.IsNullOrEmpty(networkConf.HostName))
                {
                    dataMgr.HostName = networkConf.HostName;
                }
            }
        }

        /// <summary>
        /// Whenever this source is present, the flag to keep static IP values is turned on and all
        /// five values are copied as they are, including empty ones.
        /// </summary>
        private static void StoreStaticIPSettings(ReflectedStaticIPSettings staticIpSettings)
        {
            if (staticIpSettings != null)
            {
                informationSources += " IStaticIPSettings";
                dataMgr.SaveStaticIpProperties = true;
                dataMgr.LanConfigIpAddress = staticIpSettings.IPAddress;
                dataMgr.LanConfigSubnetMask = staticIpSettings.SubnetMask;
                dataMgr.LanConfigGateway = staticIpSettings.Gateway;
                dataMgr.LanConfigDnsServer1 = staticIpSettings.DnsServer1;
                dataMgr.LanConfigDnsServer2 = staticIpSettings.DnsServer2;
            }
        }

        /// <summary>
        /// Each of the three identity values is copied only when non-empty, so an empty one leaves
        /// the value already in dataMgr unchanged.
        /// </summary>
        private static void StoreLxiConfiguration(ReflectedLxiConfiguration lxiConfiguration)
        {
            if (lxiConfiguration != null)
            {
                informationSources += " ILxiConfiguration";
                // Store what we can in the new LxiData.
                // Some more set after this read (like LAN Config override).
                if (!string.IsNullOrEmpty(lxiConfiguration.LMN))
                {
                    // This overwrites the ModelName that StoreWebpageInformation set earlier.
                    dataMgr.ModelName = lxiConfiguration.LMN;
                }

                if (!string.IsNullOrEmpty(lxiConfiguration.LSN))
                {
                    dataMgr.SerialNumber = lxiConfiguration.LSN;
                }

                if (!string.IsNullOrEmpty(lxiConfiguration.LxiManufacturerName))
                {
                    dataMgr.Manufacturer = lxiConfiguration.LxiManufacturerName;
                }
            }
        }

        /// <summary>
        /// lxiConfiguration is passed in only so the Custom password case can read its default
        /// password and manufacturer name.
        /// </summary>
        private static void StoreWebpageInformation(ReflectedWebPageInformation webpageInformation, ReflectedLxiConfiguration lxiConfiguration)
        {
            if (webpageInformation != null)
            {
                informationSources += " IWebPageInformation";
                // Store what we can in the new LxiData.
                dataMgr.IsInstrument = webpageInformation.IsInstrument;
                dataMgr.SupportsAutoMdix = webpageInformation.SupportsAutoMdix;
                dataMgr.FirmwareRevision = webpageInformation.FirmwareRevision;
                dataMgr.IsLxiCompliant = webpageInformation.IsLxiCompliant;
                dataMgr.LxiClass = webpageInformation.LxiClass;
                dataMgr.SupportsScpi = webpageInformation.SupportsScpi;
                // The port, GPIB and USB values are read only when SCPI is supported. Otherwise
                // dataMgr keeps the values it already had, such as those from the copied template
                // file.
                if (dataMgr.SupportsScpi)
                {
                    dataMgr.ScpiTelnetPort = webpageInformation.ScpiTelnetPort;
                    dataMgr.ScpiSocketPort = webpageInformation.ScpiTcpipSocketPort;
                    dataMgr.SupportsGpib = webpageInformation.SupportsGpib;
                    // The GPIB address is copied only when GPIB support is reported; the USB model
                    // code below follows the same pattern.
                    if (dataMgr.SupportsGpib)
                    {
                        dataMgr.GpibAddress = webpageInformation.GpibAddress;
                    }

                    dataMgr.SupportsUsb = webpageInformation.SupportsUsb;
                    if (dataMgr.SupportsUsb)
                    {
                        dataMgr.UsbModelCode = webpageInformation.UsbConnectStringModelCode;
                    }
                }

                // These fields are copied unconditionally, even when empty, and ModelName may
                // still be replaced by StoreLxiConfiguration.
                dataMgr.ModelName = webpageInformation.ModelName;
                dataMgr.DriverUrl = webpageInformation.DriverUrl;
                dataMgr.Extension = webpageInformation.Extension;
                dataMgr.LxiExtensions = webpageInformation.LxiExtensions;
                dataMgr.InstrumentType = webpageInformation.InstrumentType;

                // Initialize dataMgr.admin with what was specified.
                switch (webpageInformation.DefaultWebpagePassword)
                {
                    // Each case that sets a password then copies the resulting hash and salt into
                    // the default fields, recording that password as the one to return to.
                    case DefaultWebpagePassword.Agilent:
                        dataMgr.SetPassword("agilent");
                        dataMgr.PasswordHashDefault = dataMgr.PasswordHash;
                        dataMgr.PasswordSaltDefault = dataMgr.PasswordSalt;
                        break;

                    case DefaultWebpagePassword.Keysight:
                        dataMgr.SetPassword("keysight");
                        dataMgr.PasswordHashDefault = dataMgr.PasswordHash;
                        dataMgr.PasswordSaltDefault = dataMgr.PasswordSalt;
                        break;

                    // Password checking is turned off, and a password is still set so a known
                    // value exists if checking is turned back on. The default hash and salt are
                    // not copied in this case.
                    case DefaultWebpagePassword.None:
                        // Keep this next line in case we find an instrument app that sets
                        // Agilent and the DefaultWebpagePassword to none so we have a known password
                        // that can be set if user changes the requirePassword flag.
                        dataMgr.PasswordCheckingEnabled = false;
                        dataMgr.SetPassword("keysight");
                        break;

                    // A non-empty LxiDefaultPassword is used as given. Otherwise the fixed string
                    // is chosen by manufacturer name, compared without regard to case.
                    case DefaultWebpagePassword.Custom:
                        if (lxiConfiguration != null)
                        {
                            if (string.IsNullOrEmpty(lxiConfiguration.LxiDefaultPassword))
                            {
                                if (lxiConfiguration.LxiManufacturerName.Equals("keysight", StringComparison.OrdinalIgnoreCase))
                                {
                                    dataMgr.SetPassword("keysight");
                                    dataMgr.PasswordHashDefault = dataMgr.PasswordHash;
                                    dataMgr.PasswordSaltDefault = dataMgr.PasswordSalt;
                                }
                                else
                                {
                                    dataMgr.SetPassword("agilent");
                                    dataMgr.PasswordHashDefault = dataMgr.PasswordHash;
                                    dataMgr.PasswordSaltDefault = dataMgr.PasswordSalt;
                                }
                            }
                            else
                            {
                                dataMgr.SetPassword(lxiConfiguration.LxiDefaultPassword);
                                dataMgr.PasswordHashDefault = dataMgr.PasswordHash;
                                dataMgr.PasswordSaltDefault = dataMgr.PasswordSalt;
                            }
                        }
                        else
                        {
                            // Without an LxiConfiguration source, this falls back to the same
                            // fixed string as the first case.
                            dataMgr.SetPassword("agilent");
                            dataMgr.PasswordHashDefault = dataMgr.PasswordHash;
                            dataMgr.PasswordSaltDefault = dataMgr.PasswordSalt;
                        }

                        break;

                    // Belt and suspenders.
                    default:
                        // Any enum value not handled above gets the same password as the first
                        // case.
                        dataMgr.SetPassword("agilent");
                        dataMgr.PasswordHashDefault = dataMgr.PasswordHash;
                        dataMgr.PasswordSaltDefault = dataMgr.PasswordSalt;
                        break;
                }
            }
        }

        /// <summary>
        /// This runs after StoreWebpageInformation, so the mediator's telnet port replaces the one
        /// copied from the web-page information.
        /// </summary>
        private static void StoreMdnsMediator(ReflectedMdnsMediator mdnsMediator)
        {
            if (mdnsMediator != null)
            {
                informationSources += " MdnsMediator";
                dataMgr.ScpiTelnetPort = mdnsMediator.ScpiTelnetPortNumber;
                dataMgr.HislipPort = mdnsMediator.HISlipPortNumber;
                dataMgr.MdnsEnabled = mdnsMediator.MdnsEnabled;
                // The service name and the two resolved names are copied only when non-empty, so
                // blank values do not clear what dataMgr already holds.
                if (!string.IsNullOrEmpty(mdnsMediator.DesiredServiceName))
                {
                    dataMgr.Description = mdnsMediator.DesiredServiceName;
                }

                // This one might be blank if lui restarted
                if (!string.IsNullOrEmpty(mdnsMediator.ResolvedHostName))
                {
                    dataMgr.HostNameMdnsResolved = mdnsMediator.ResolvedHostName;
                }

                // This one might be blank if lui restarted
                if (!string.IsNullOrEmpty(mdnsMediator.ResolvedServiceName))
                {
                    dataMgr.ServiceNameMdnsResolved = mdnsMediator.ResolvedServiceName;
                }
            }
        }
    }
}
