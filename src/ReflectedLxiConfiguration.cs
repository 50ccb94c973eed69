using System;

namespace LxiWebpageDataMigrationTool
{
    /// <summary>
    /// Reads the LXI configuration interface of an object from an assembly loaded at run time,
    /// without a compile-time reference to it.
    /// </summary>
    public class ReflectedLxiConfiguration
    {
        private object lxiConfigurationObj;
        private Type lxiConfigurationType;

        public ReflectedLxiConfiguration(object lxiConfObject)
        {
            if (lxiConfObject == null)
            {
                throw new InvalidCastException("Object to cast to ILxiConfiguration cannot be null");
            }

            // The interface is matched by full name rather than by type, since the loaded type is
            // not one this tool references.
            Type[] interfaces = lxiConfObject.GetType().GetInterfaces();
            bool interfacePresent = false;
            foreach (Type iface in interfaces)
            {
                if (iface.FullName == "Agilent.Cdf.Api.Lxi.ILxiConfiguration")
                {
                    interfacePresent = true;
                    // Reading properties through the interface type also reaches explicitly
                    // implemented members.
                    lxiConfigurationType = iface;
                    break;
                }
            }

            // InvalidCastException is the failure the caller catches to skip this source.
            if (!interfacePresent)
            {
                throw new InvalidCastException("Object does not implement ILxiConfiguration");
            }

            this.lxiConfigurationObj = lxiConfObject;
        }

        // LSN - used in automated LXI testing
        // Never NULL after LUI initializes.
        public string LSN
        {
            get
            {
                return Utility.GetStringProperty(this.lxiConfigurationObj, this.lxiConfigurationType, "LSN", null);
            }
        }

        // LMN - used in automated LXI testing
        // Never NULL after LUI initializes.
        public string LMN
        {
            get
            {
                return Utility.GetStringProperty(this.lxiConfigurationObj, this.lxiConfigurationType, "LMN", null);
            }
        }

        // LxiManufacturerName - used in automated LXI testing
        // Never NULL after LUI initializes.
        public string LxiManufacturerName
        {
            get
            {
                // The fallback is non-empty, so a missing property is still stored as the
                // manufacturer name.
                return Utility.GetStringProperty(this.lxiConfigurationObj, this.lxiConfigurationType, "LxiManufacturerName", "Agilent?");
            }
        }

        // LxiDefaultPassword - used in automated LXI testing
        // Never NULL after LUI initializes - it's computed when an instrument app is loaded in IIS.
        public string LxiDefaultPassword
        {
            get
            {
                return Utility.GetStringProperty(this.lxiConfigurationObj, this.lxiConfigurationType, "LxiDefaultPassword", null);
            }
        }
    }
}
