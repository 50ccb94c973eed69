using System;

namespace LxiWebpageDataMigrationTool
{
    /// <summary>
    /// Reads the mediator's properties by name on its concrete type. There is no interface check,
    /// so only public properties are found, and a missing one yields its default.
    /// </summary>
    public class ReflectedMdnsMediator
    {
        private object mdnsMediatorObj;
        private Type mdnsMediatorType;

        public ReflectedMdnsMediator(object mdnsMediatorObject)
        {
            // A null argument throws NullReferenceException here; the caller passes only a
            // constructed object.
            this.mdnsMediatorType = mdnsMediatorObject.GetType();
            this.mdnsMediatorObj = mdnsMediatorObject;
        }

        /// <summary>
        /// Gets the SCPI Telnet port number.
        /// </summary>
        /// <value>The SCPI Telnet port number.</value>
        public int ScpiTelnetPortNumber
        {
            get
            {
                // These defaults apply whenever the property is missing, unreadable or not an int.
                return Utility.GetIntProperty(this.mdnsMediatorObj, this.mdnsMediatorType, "ScpiTelnetPortNumber", 5024);
            }
        }

        /// <summary>
        /// Gets the HISlip port number.
        /// </summary>
        /// <value>The HISlip port number.</value>
        public int HISlipPortNumber
        {
            get
            {
                return Utility.GetIntProperty(this.mdnsMediatorObj, this.mdnsMediatorType, "HISlipPortNumber", 4880);
            }
        }

        /// <summary>
        /// Gets a value indicating whether MDNS services are enabled.
        /// </summary>
        /// <value><c>true</c> if MDNS enabled; otherwise, <c>false</c>.</value>
        public bool MdnsEnabled
        {
            get
            {
                return Utility.GetBoolProperty(this.mdnsMediatorObj, this.mdnsMediatorType, "MdnsEnabled", false);
            }
        }

        /// <summary>
        /// Gets the desired MDNS service name.
        /// </summary>
        /// <value>The desired service name.</value>
        public string DesiredServiceName
        {
            get
            {
                return Utility.GetStringProperty(this.mdnsMediatorObj, this.mdnsMediatorType, "DesiredServiceName", null);
            }
        }

        /// <summary>
        /// Gets the resolved MDNS service name.
        /// </summary>
        /// <value>The resolved service name.</value>
        public string ResolvedServiceName
        {
            get
            {
                // This fallback is non-empty, so the caller's empty check does not filter it out.
                return Utility.GetStringProperty(this.mdnsMediatorObj, this.mdnsMediatorType, "ResolvedServiceName", "Agilent?");
            }
        }

        /// <summary>
        /// Gets the resloved MDNS host name.
        /// </summary>
        /// <value>The resolved host name.</value>
        public string ResolvedHostName
        {
            get
            {
                return Utility.GetStringProperty(this.mdnsMediatorObj, this.mdnsMediatorType, "ResolvedHostName", null);
            }
        }
    }
}
