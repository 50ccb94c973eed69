using System;

namespace LxiWebpageDataMigrationTool
{
    /// <summary>
    /// Reads the webpage information interface, matched by full name, on an object from an assembly
    /// loaded at run time. Each property falls back to a fixed default when the source lacks it,
    /// cannot read it, or returns the wrong type.
    /// </summary>
    public class ReflectedWebPageInformation
    {
        private object webPageInfoObj;
        private Type webPageInfoType;

        public ReflectedWebPageInformation(object webPageInfoObj)
        {
            if (webPageInfoObj == null)
            {
                throw new InvalidCastException("Object to cast to IWebpageInformation cannot be null");
            }

            Type[] interfaces = webPageInfoObj.GetType().GetInterfaces();
            bool interfacePresent = false;
            foreach (Type iface in interfaces)
            {
                if (iface.FullName == "Agilent.Cdf.Api.Lxi.IWebpageInformation")
                {
                    interfacePresent = true;
                    // Lookups go through this interface type, which also reaches explicitly
                    // implemented members.
                    this.webPageInfoType = iface;
                    break;
                }
            }

            // InvalidCastException is what the migration catches to skip this source.
            if (!interfacePresent)
            {
                throw new InvalidCastException("Object does not implement IWebPageInformation");
            }

            this.webPageInfoObj = webPageInfoObj;
        }

        /// <summary>
        /// Gets the model name.
        /// </summary>
        /// <value>The model name.</value>
        public string ModelName
        {
            get
            {
                return Utility.GetStringProperty(this.webPageInfoObj, this.webPageInfoType, "ModelName", "UnknownModel");
            }
        }

        /// <summary>
        /// Gets the SCPI TCPIP socket port number.
        /// </summary>
        /// <value>The SCPI TCPIP port number.</value>
        public int ScpiTcpipSocketPort
        {
            get
            {
                // Int properties need a boxed int. A source property typed, for example, as ushort
                // fails the cast and yields this default.
                return Utility.GetIntProperty(this.webPageInfoObj, this.webPageInfoType, "ScpiTcpipSocketPort", 5025);
            }
        }

        /// <summary>
        /// Gets the SCPI TCPIP Telnet port number.
        /// </summary>
        /// <value>The SCPI TCPIP port number.</value>
        public int ScpiTelnetPort
        {
            get
            {
                return Utility.GetIntProperty(this.webPageInfoObj, this.webPageInfoType, "ScpiTelnetPort", 5024);
            }
        }

        /// <summary>
        /// Gets the GPIB address.
        /// </summary>
        /// <value>The GPIB address.</value>
        public int GpibAddress
        {
            get
            {
                return Utility.GetIntProperty(this.webPageInfoObj, this.webPageInfoType, "GpibAddress", 19);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is LXI compliant.
        /// </summary>
        /// <value><c>true</c> if this instance is LXI compliant; otherwise, <c>false</c>.</value>
        public bool IsLxiCompliant
        {
            get
            {
                // Bool defaults are true, so a source lacking these flags is treated as an
                // LXI-compliant instrument supporting SCPI, GPIB, USB and Auto-MDIX.
                return Utility.GetBoolProperty(this.webPageInfoObj, this.webPageInfoType, "IsLxiCompliant", true);
            }
        }

        /// <summary>
        /// Gets the version of LXI this instrument complies with (for most instruments today this should be "1.4").
        /// </summary>
        /// <value>The LXI version.</value>
        public string LxiVersion
        {
            get
            {
                return Utility.GetStringProperty(this.webPageInfoObj, this.webPageInfoType, "LxiVersion", "1.3?");
            }
        }

        /// <summary>
        /// Gets the LXI class.
        /// </summary>
        /// <value>The LXI class.</value>
        public string LxiClass
        {
            get
            {
                return Utility.GetStringProperty(this.webPageInfoObj, this.webPageInfoType, "LxiClass", "C?");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is instrument.
        /// </summary>
        /// <value><c>true</c> if this instance is instrument; otherwise, <c>false</c>.</value>
        public bool IsInstrument
        {
            get
            {
                return Utility.GetBoolProperty(this.webPageInfoObj, this.webPageInfoType, "IsInstrument", true);
            }
        }

        /// <summary>
        /// Gets the type of the instrument.
        /// </summary>
        /// <value>The type of the instrument.</value>
        public string InstrumentType
        {
            get
            {
                return Utility.GetStringProperty(this.webPageInfoObj, this.webPageInfoType, "InstrumentType", "UnknownInstrumentType");
            }
        }

        /// <summary>
        /// Gets the default password for the webpage.
        /// </summary>
        /// <value>The default webpage password.</value>
        public DefaultWebpagePassword DefaultWebpagePassword
        {
            get
            {
                object val = Utility.GetProperty(this.webPageInfoObj, this.webPageInfoType, "DefaultWebpagePassword", DefaultWebpagePassword.Agilent);
                if (val == null)
                {
                    return DefaultWebpagePassword.Agilent;
                }

                try
                {
                    // A boxed enum unboxes by its underlying value. The source's own int-based
                    // enum therefore converts here, with members matched by number; any other type
                    // falls to the default.
                    return (DefaultWebpagePassword)val;
                }
                catch (InvalidCastException)
                {
                    return DefaultWebpagePassword.Agilent;
                }
            }
        }

        /// <summary>
        /// Gets the firmware revision (auto-populated by build process.).
        /// </summary>
        /// <value>The firmware revision.</value>
        public string FirmwareRevision
        {
            get
            {
                // An empty revision is stored as is.
                return Utility.GetStringProperty(this.webPageInfoObj, this.webPageInfoType, "FirmwareRevision", string.Empty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instrument's firmware supports AUTO-MDIX.
        /// True for all instruments with built-in LAN switch that use web application based LXI compliance classes.
        /// </summary>
        /// <value><c>true</c> if this instance's instrument's firmware supports Automatic MDIX; otherwise, <c>false</c>.</value>
        public bool SupportsAutoMdix
        {
            get
            {
                return Utility.GetBoolProperty(this.webPageInfoObj, this.webPageInfoType, "SupportsAutoMdix", true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether scpi is supported.
        /// </summary>
        /// <value><c>true</c> if supports scpi; otherwise, <c>false</c>.</value>
        public bool SupportsScpi
        {
            get
            {
                return Utility.GetBoolProperty(this.webPageInfoObj, this.webPageInfoType, "SupportsScpi", true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether supports gpib.
        /// </summary>
        /// <value><c>true</c> if supports gpib; otherwise, <c>false</c>.</value>
        public bool SupportsGpib
        {
            get
            {
                return Utility.GetBoolProperty(this.webPageInfoObj, this.webPageInfoType, "SupportsGpib", true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether supports USB.
        /// </summary>
        /// <value><c>true</c> if supports USB; otherwise, <c>false</c>.</value>
        public bool SupportsUsb
        {
            get
            {
                return Utility.GetBoolProperty(this.webPageInfoObj, this.webPageInfoType, "SupportsUsb", true);
            }
        }

        /// <summary>
        /// Gets the USB connect string model code.
        /// </summary>
        /// <value>The USB connect string model code.</value>
        public int UsbConnectStringModelCode
        {
            get
            {
                // Zero when missing, and read by the migration only when USB is supported.
                return Utility.GetIntProperty(this.webPageInfoObj, this.webPageInfoType, "UsbConnectStringModelCode", 0);
            }
        }

        /// <summary>
        /// Gets the LXI extensions.
        /// </summary>
        /// <value>The LXI extensions.</value>
        public string LxiExtensions
        {
            get
            {
                return Utility.GetStringProperty(this.webPageInfoObj, this.webPageInfoType, "LxiExtensions", string.Empty);
            }
        }

        /// <summary>
        /// Gets the driver URL.
        /// </summary>
        /// <value>The driver URL.</value>
        public Uri DriverUrl
        {
            get
            {
                // No default is passed, so a missing property and a null value both give null and
                // take the placeholder address.
                object val = Utility.GetProperty(this.webPageInfoObj, this.webPageInfoType, "DriverUrl");
                if (val == null)
                {
                    return new Uri("http://www.vendor.example");
                }

                try
                {
                    // Only a Uri instance is accepted; a URL held as a string takes the
                    // placeholder.
                    return (Uri)val;
                }
                catch (InvalidCastException)
                {
                    return new Uri("http://www.vendor.example");
                }
            }
        }

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <value>The extension.</value>
        public string Extension
        {
            get
            {
                return Utility.GetStringProperty(this.webPageInfoObj, this.webPageInfoType, "Extension", string.Empty);
            }
        }
    }
}
