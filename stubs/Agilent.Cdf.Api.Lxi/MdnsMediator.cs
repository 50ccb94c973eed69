// Stand-in for the MdnsMediator of the older LXI web library, which can't be had here:
// it reads the mDNS settings that library kept under HKLM\SOFTWARE\Agilent\ACCL\LXI Web.
using System;
using Agilent.Cdf.Api.SystemManagement;
using Microsoft.Win32;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The mDNS settings of the instrument.
    /// </summary>
    public class MdnsMediator
    {
        internal MdnsMediator()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Agilent\\ACCL\\LXI Web"))
            {
                Func<string, object, object> value = (name, absent) => key == null ? absent : key.GetValue(name, absent);
                this.ScpiTelnetPortNumber = Convert.ToInt32(value("ScpiTelnetPortNumber", 5024));
                this.HISlipPortNumber = Convert.ToInt32(value("HISlipPortNumber", 4880));
                this.MdnsEnabled = Convert.ToInt32(value("MdnsEnabled", 0)) != 0;
                this.DesiredServiceName = (string)value("DesiredServiceName", null);
                this.ResolvedServiceName = (string)value("ResolvedServiceName", null);
                this.ResolvedHostName = (string)value("ResolvedHostName", null);
            }

            if (this.ResolvedHostName == null)
            {
                NetworkConfiguration networkConfiguration = new NetworkConfiguration();
                networkConfiguration.Retrieve();
                this.ResolvedHostName = networkConfiguration.HostName + ".local";
            }
        }

        public int ScpiTelnetPortNumber { get; private set; }

        public int HISlipPortNumber { get; private set; }

        public bool MdnsEnabled { get; private set; }

        public string DesiredServiceName { get; private set; }

        public string ResolvedServiceName { get; private set; }

        public string ResolvedHostName { get; private set; }
    }
}
