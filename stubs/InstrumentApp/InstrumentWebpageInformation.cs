// Stand-in for an instrument application whose web pages the older LXI web library served:
// it tells them what InstrumentApp.xml beside its DLL holds, one element a property.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Agilent.Cdf.Api.Lxi;

namespace InstrumentApp
{
    /// <summary>
    /// The instrument's web page information, LXI identity and static IP settings.
    /// </summary>
    public class InstrumentWebpageInformation : IWebpageInformation, ILxiConfiguration, IStaticIPSettings
    {
        private readonly XElement values = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(InstrumentWebpageInformation).Assembly.Location), "InstrumentApp.xml")).Root;

        public string ModelName
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public int ScpiTcpipSocketPort
        {
            get
            {
                return this.Get(int.Parse);
            }
        }

        public int ScpiTelnetPort
        {
            get
            {
                return this.Get(int.Parse);
            }
        }

        public int GpibAddress
        {
            get
            {
                return this.Get(int.Parse);
            }
        }

        public bool IsLxiCompliant
        {
            get
            {
                return this.Get(bool.Parse);
            }
        }

        public string LxiClass
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public bool IsInstrument
        {
            get
            {
                return this.Get(bool.Parse);
            }
        }

        public string InstrumentType
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public DefaultWebpagePassword DefaultWebpagePassword
        {
            get
            {
                return this.Get(s => (DefaultWebpagePassword)Enum.Parse(typeof(DefaultWebpagePassword), s));
            }
        }

        public string FirmwareRevision
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public bool SupportsAutoMdix
        {
            get
            {
                return this.Get(bool.Parse);
            }
        }

        public bool SupportsScpi
        {
            get
            {
                return this.Get(bool.Parse);
            }
        }

        public bool SupportsGpib
        {
            get
            {
                return this.Get(bool.Parse);
            }
        }

        public bool SupportsUsb
        {
            get
            {
                return this.Get(bool.Parse);
            }
        }

        public int UsbConnectStringModelCode
        {
            get
            {
                return this.Get(int.Parse);
            }
        }

        public string LxiExtensions
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public Uri DriverUrl
        {
            get
            {
                return this.Get(s => new Uri(s));
            }
        }

        public string Extension
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string LSN
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string LMN
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string LxiManufacturerName
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string LxiDefaultPassword
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string IPAddress
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string SubnetMask
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string Gateway
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string DnsServer1
        {
            get
            {
                return this.Get(s => s);
            }
        }

        public string DnsServer2
        {
            get
            {
                return this.Get(s => s);
            }
        }

        private T Get<T>(Func<string, T> parse, [CallerMemberName] string name = null)
        {
            XElement element = this.values.Element(name);
            return element == null ? default(T) : parse(element.Value);
        }
    }
}
