using System;
using System.Reflection;

namespace LxiWebpageDataMigrationTool
{
    /// <summary>
    /// A source's own enum is unboxed into this type by number, so these numeric values must stay
    /// as they are.
    /// </summary>
    public enum DefaultWebpagePassword
    { 
        /// <summary>
        /// Common option just uses agilent as its password.
        /// </summary>
        Agilent = 0, 
        
        Keysight = 1,
        Custom = 2,
        None = 3
    }

    /// <summary>
    /// Reflection helpers shared by the wrappers. Each read returns null or a caller default
    /// instead of throwing for the common reflection failures.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Gets a property by its name.
        /// Returns null if the property does not exist, is a method
        /// or no value can be returned.
        /// </summary>
        /// <param name="propOwner">Owner of the property</param>
        /// <param name="propOwnerType">The type that owns the property</param>
        /// <param name="name">Property name...</param>
        /// <returns>the property value or null.</returns>
        public static object GetProperty(object propOwner, Type propOwnerType, string name)
        {
            if (propOwner == null || string.IsNullOrEmpty(name) || propOwnerType == null)
            {
                return null;
            }

            try
            {
                // Lookup by name alone finds public instance or static properties. More than one
                // match throws AmbiguousMatchException, which is caught below.
                PropertyInfo p = propOwnerType.GetProperty(name);
                if (p == null)
                {
                    return null;
                }

                return p.GetValue(propOwner, null);
            }
            catch (TargetInvocationException)
            {
                // Raised when the getter itself throws; the inner exception is discarded.
                return null;
            }
            catch (ArgumentException)
            {
                // Raised when the property has no get accessor.
                return null;
            }
            catch (AmbiguousMatchException)
            {
                return null;
            }
            catch (MethodAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a property by its name.
        /// Returns specified default value if the property does not exist, is a method
        /// or no value can be returned.
        /// </summary>
        /// <param name="propOwner">Owner of the property</param>
        /// <param name="propOwnerType">The type that owns the property</param>
        /// <param name="name">Property name...</param>
        /// <param name="defaultValue">Default value...</param>
        /// <returns>the property value or null.</returns>
        public static object GetProperty(object propOwner, Type propOwnerType, string name, object defaultValue)
        {
            // A property that legitimately returns null cannot be told apart from a failed read,
            // and also gets the default.
            object val = GetProperty(propOwner, propOwnerType, name);
            if (val == null)
            {
                return defaultValue;
            }

            return val;
        }

        /// <summary>
        /// Gets a property by its name and returns the value as an int.
        /// When not able to do so, the default  value is returned.
        /// </summary>
        /// <param name="propOwner">Owner of the property</param>
        /// <param name="propOwnerType">The type that owns the property</param>
        /// <param name="name">Property name...</param>
        /// <param name="defaultValue">Result if no value...</param>
        /// <returns>the property value or null.</returns>
        public static int GetIntProperty(object propOwner, Type propOwnerType, string name, int defaultValue)
        {
            object val = GetProperty(propOwner, propOwnerType, name);
            if (val == null)
            {
                return defaultValue;
            }

            try
            {
                // Unboxing needs exactly an int or an int-based enum. A boxed long holding 5
                // throws, and the default is returned.
                return (int)val;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets a property by its name and returns the value as a bool.
        /// When not able to do so, the default  value is returned.
        /// </summary>
        /// <param name="propOwner">Owner of the property</param>
        /// <param name="propOwnerType">The type that owns the property</param>
        /// <param name="name">Property name...</param>
        /// <param name="defaultValue">Result if no value...</param>
        /// <returns>the property value or null.</returns>
        public static bool GetBoolProperty(object propOwner, Type propOwnerType, string name, bool defaultValue)
        {
            object val = GetProperty(propOwner, propOwnerType, name);
            if (val == null)
            {
                return defaultValue;
            }

            try
            {
                // Same rule: only a boxed bool converts.
                return (bool)val;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets a property by its name and returns the value as a string.
        /// When not able to do so, the default  value is returned.
        /// </summary>
        /// <param name="propOwner">Owner of the property</param>
        /// <param name="propOwnerType">The type that owns the property</param>
        /// <param name="name">Property name...</param>
        /// <param name="defaultValue">Result if no value...</param>
        /// <returns>The string value or the default value.</returns>
        public static string GetStringProperty(object propOwner, Type propOwnerType, string name, string defaultValue)
        {
            object val = GetProperty(propOwner, propOwnerType, name);
            if (val == null)
            {
                return defaultValue;
            }

            try
            {
                // A non-string value, such as a number, yields the default rather than its text.
                return (string)val;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }
    }
}
