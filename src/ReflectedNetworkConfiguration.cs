/*
 * Reads the HostName property of any given object by reflection, returning null when that property
 * is missing, unreadable or not a string.
 */
using System;

namespace LxiWebpageDataMigrationTool
{
    class ReflectedNetworkConfiguration
    {
        private object networkConfObj;
        private Type networkConfType;

        public ReflectedNetworkConfiguration(object networkConfObject)
        {
            // The lookup uses the object's own runtime type, unlike the sibling wrappers that look
            // for a named interface.
            this.networkConfType = networkConfObject.GetType();
            this.networkConfObj = networkConfObject;
        }

        public string HostName
        {
            get
            {
                return Utility.GetStringProperty(this.networkConfObj, this.networkConfType, "HostName", null);
            }
        }
    }
}
