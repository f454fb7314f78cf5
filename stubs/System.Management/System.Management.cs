/*
 * Stand-in for WMI (System.Management) where there is none, such as Mono on Linux. It holds only
 * the members that ActivationReq and Smart2 call. A query's instances are those of the class named
 * after FROM, read from the file CLASS.mof in the folder that the environment variable WMI_DATA
 * names, written in the instance syntax of MOF text ("instance of CLASS { Name = value; ... };").
 * A quoted value is a string, a list in braces such as {10, 0, 1} is a byte array, and anything
 * else stays text. With no such file, a query has no instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex instancePattern = new Regex(@"instance\s+of\s+(\w+)\s*\{((?:[^{}]|\{[^{}]*\})*)\}\s*;");
        private static readonly Regex propertyPattern = new Regex(@"(\w+)\s*=\s*(""(?:[^""\\]|\\.)*""|\{[^{}]*\}|[^;]*?)\s*;");
        private readonly string className;

        public ManagementObjectSearcher(string query)
        {
            className = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectSearcher(string scope, string query) : this(query)
        {
        }

        public IEnumerable<ManagementObject> Get()
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("WMI_DATA") ?? "", className + ".mof");
            var result = new List<ManagementObject>();
            if (!File.Exists(file))
            {
                return result;
            }
            foreach (Match instance in instancePattern.Matches(File.ReadAllText(file)))
            {
                if (instance.Groups[1].Value != className)
                {
                    continue;
                }
                var properties = new PropertyDataCollection();
                foreach (Match property in propertyPattern.Matches(instance.Groups[2].Value))
                {
                    properties.Add(new PropertyData(property.Groups[1].Value, ParseValue(property.Groups[2].Value)));
                }
                result.Add(new ManagementObject(properties));
            }
            return result;
        }

        private static object ParseValue(string text)
        {
            if (text.StartsWith("\""))
            {
                return Regex.Unescape(text.Substring(1, text.Length - 2));
            }
            if (text.StartsWith("{"))
            {
                return text.Trim('{', '}').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(b => Convert.ToByte(b.Trim())).ToArray();
            }
            return text;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        public ManagementObject(PropertyDataCollection properties)
        {
            Properties = properties;
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => Properties[propertyName].Value;
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> items = new List<PropertyData>();

        public PropertyData this[string propertyName] => items.First(p => p.Name == propertyName);

        internal void Add(PropertyData property)
        {
            items.Add(property);
        }

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PropertyData
    {
        public PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
