// Stand-in for the LxiDataManager of the Keysight.Ccl.Api library, which can't be had here:
// it keeps the values the tool sets in the service's LxiData.xml, saving the file at each set.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Keysight.Ccl.Api.Lxi
{
    /// <summary>
    /// Reads and writes the LXI data kept in the service's LxiData.xml.
    /// </summary>
    public class LxiDataManager
    {
        private static LxiDataManager instance;
        private readonly string dataPath;
        private readonly XDocument data;

        private LxiDataManager()
        {
            this.dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Keysight\Application Services", "LxiData.xml");
            this.data = XDocument.Load(this.dataPath);
        }

        /// <summary>
        /// Gets the manager of the service's LxiData.xml, loading the file on first use.
        /// </summary>
        public static LxiDataManager Instance
        {
            get
            {
                return instance ?? (instance = new LxiDataManager());
            }
        }

        public string HostName
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool SaveStaticIpProperties
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public string LanConfigIpAddress
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string LanConfigSubnetMask
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string LanConfigGateway
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string LanConfigDnsServer1
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string LanConfigDnsServer2
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string ModelName
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string Manufacturer
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool IsInstrument
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool SupportsAutoMdix
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public string FirmwareRevision
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool IsLxiCompliant
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public string LxiClass
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool SupportsScpi
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public int ScpiTelnetPort
        {
            get
            {
                return this.Get(int.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public int ScpiSocketPort
        {
            get
            {
                return this.Get(int.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool SupportsGpib
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public int GpibAddress
        {
            get
            {
                return this.Get(int.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool SupportsUsb
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public int UsbModelCode
        {
            get
            {
                return this.Get(int.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public Uri DriverUrl
        {
            get
            {
                return this.Get(s => new Uri(s));
            }

            set
            {
                this.Set(value);
            }
        }

        public string Extension
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string LxiExtensions
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string InstrumentType
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public int HislipPort
        {
            get
            {
                return this.Get(int.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool MdnsEnabled
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public string Description
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string HostNameMdnsResolved
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string ServiceNameMdnsResolved
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public bool PasswordCheckingEnabled
        {
            get
            {
                return this.Get(bool.Parse);
            }

            set
            {
                this.Set(value);
            }
        }

        public string PasswordHash
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string PasswordSalt
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string PasswordHashDefault
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        public string PasswordSaltDefault
        {
            get
            {
                return this.Get(s => s);
            }

            set
            {
                this.Set(value);
            }
        }

        /// <summary>
        /// Stores a new random salt and the salted hash of the password; the password itself is not kept.
        /// </summary>
        /// <param name="password">The web page password.</param>
        public void SetPassword(string password)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            using (Rfc2898DeriveBytes hash = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                this.PasswordSalt = Convert.ToBase64String(salt);
                this.PasswordHash = Convert.ToBase64String(hash.GetBytes(32));
            }
        }

        private T Get<T>(Func<string, T> parse, [CallerMemberName] string name = null)
        {
            XElement element = this.data.Root.Element(name);
            return element == null ? default(T) : parse(element.Value);
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            this.data.Root.SetElementValue(name, value);
            this.data.Save(this.dataPath);
        }
    }
}
