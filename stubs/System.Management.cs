// Stand-in for Windows Management Instrumentation (System.Management), which Mono leaves
// unimplemented. Win32_NetworkAdapter and Win32_NetworkAdapterConfiguration are answered from this
// machine's adapters; EnableStatic only keeps the new address on the configuration object and
// never changes this machine's network settings.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    /// <summary>
    /// Real WMI properties that are not defined in these stubs are not emulated, so only the keys
    /// set below exist on each object.
    /// </summary>
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                if (!values.TryGetValue(propertyName, out object value))
                {
                    throw new ManagementException("Not found: " + propertyName);
                }
                return value;
            }
            set { values[propertyName] = value; }
        }

        public PropertyDataCollection Properties => new PropertyDataCollection(this);
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                // Like WMI, throws ManagementException for a property the object lacks.
                _ = owner[propertyName];
                // Returns an empty PropertyData with no name or value; in System.Management the
                // PropertyData carries the property's Name and Value.
                return new PropertyData();
            }
        }
    }

    public class PropertyData
    {
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            if (methodName != "EnableStatic")
            {
                throw new ManagementException("Method not found: " + methodName);
            }
            ManagementBaseObject parameters = new ManagementBaseObject();
            parameters["IPAddress"] = null;
            parameters["SubnetMask"] = null;
            return parameters;
        }

        /// <summary>
        /// The options argument is ignored, and ReturnValue is always 0, where WMI reports the
        /// adapter's own result code for EnableStatic.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            GetMethodParameters(methodName);
            this["IPAddress"] = inParameters["IPAddress"];
            this["SubnetMask"] = inParameters["SubnetMask"];
            ManagementBaseObject outParameters = new ManagementBaseObject();
            outParameters["ReturnValue"] = 0u;
            return outParameters;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                ManagementObject instance = new ManagementObject();
                byte[] mac = networkInterface.GetPhysicalAddress().GetAddressBytes();
                instance["MACAddress"] = mac.Length == 0 ? null : string.Join(":", mac.Select(b => b.ToString("X2")));
                instance["Description"] = networkInterface.Description;
                if (path == "Win32_NetworkAdapter")
                {
                    // Counts only Ethernet-type interfaces as physical, whereas WMI also marks
                    // other hardware adapters, such as wireless ones, as physical.
                    instance["PhysicalAdapter"] = networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet;
                }
                else if (path == "Win32_NetworkAdapterConfiguration")
                {
                    instance["IPEnabled"] = networkInterface.OperationalStatus == OperationalStatus.Up
                        && networkInterface.Supports(NetworkInterfaceComponent.IPv4);
                }
                else
                {
                    throw new ManagementException("Invalid class: " + path);
                }
                instances.Add(instance);
            }
            return new ManagementObjectCollection(instances);
        }
    }
}
