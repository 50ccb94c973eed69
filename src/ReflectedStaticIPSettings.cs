using System;
using System.Reflection;

namespace LxiWebpageDataMigrationTool
{
    /// <summary>
    /// Reads static IP settings through an interface, matched by full name, on an object from an
    /// assembly loaded at run time.
    /// </summary>
    public class ReflectedStaticIPSettings
    {
        private object staticSettingsObj;
        private Type  staticSettingsType;

        public ReflectedStaticIPSettings(object webpageInfoStaticSettingsObj)
        {
            if (webpageInfoStaticSettingsObj == null)
            {
                throw new InvalidCastException("No object provided to read IStaticIPSettings content.");
            }

            this.staticSettingsObj = webpageInfoStaticSettingsObj;
            // The concrete type is replaced by the interface type once found, so property lookups
            // go through the interface.
            this.staticSettingsType = this.staticSettingsObj.GetType();
            Type[] interfaces = this.staticSettingsType.GetInterfaces();
            bool hasInterface = false;
            foreach (Type type in interfaces)
            {
                if (type.FullName == "Agilent.Cdf.Api.Lxi.IStaticIPSettings")
                {
                    hasInterface = true;
                    this.staticSettingsType = type;
                    break;
                }
            }

            // Throws InvalidCastException like the other wrappers, which is the type the caller
            // catches.
            if (!hasInterface)
            {
                throw new InvalidCastException("Object does not implement IStaticIPSettings.");
            }
        }

        /// <summary>
        /// Gets the IP address.
        /// </summary>
        /// <value>The IP address.</value>
        public string IPAddress
        {
            get
            {
                return this.GetStringProperty("IPAddress", string.Empty);
            }
        }

        /// <summary>
        /// Gets the subnet mask.
        /// </summary>
        /// <value>The subnet mask.</value>
        public string SubnetMask
        {
            get
            {
                return this.GetStringProperty("SubnetMask", string.Empty);
            }
        }

        /// <summary>
        /// Gets the gateway.
        /// </summary>
        /// <value>The gateway.</value>
        public string Gateway
        {
            get
            {
                return this.GetStringProperty("Gateway", string.Empty);
            }
        }

        /// <summary>
        /// Gets the DNS server 1.
        /// </summary>
        /// <value>The DNS server 1.</value>
        public string DnsServer1
        {
            get
            {
                return this.GetStringProperty("DnsServer1", string.Empty);
            }
        }

        /// <summary>
        /// Gets the DNS server 2.
        /// </summary>
        /// <value>The DNS server 2.</value>
        public string DnsServer2
        {
            get
            {
                return this.GetStringProperty("DnsServer2", string.Empty);
            }
        }

        /// <summary>
        /// Gets a property by its name and returns the value as a string.
        /// When not able to do so, the default  value is returned.
        /// </summary>
        /// <param name="name">Property name...</param>
        /// <param name="defaultValue">Result if no value...</param>
        /// <returns>The string value or the default value.</returns>
        private string GetStringProperty(string name, string defaultValue)
        {
            // Unlike Utility.GetStringProperty, this returns null rather than the default when the
            // property exists but holds null. A getter that throws propagates as
            // TargetInvocationException.
            string rslt = defaultValue;
            // A property the interface lacks keeps the default, which is an empty string for every
            // caller here.
            PropertyInfo p = this.staticSettingsType.GetProperty(name);
            if (p != null)
            {
                try
                {
                    rslt = (string)p.GetValue(this.staticSettingsObj, null);
                }
                catch (InvalidCastException)
                {
                }
            }

            return rslt;
        }
    }
}
