/*
 * Holds settings as a two-level map from class name to property name to value;
 * WriteSettingsCommand turns each class into one device command. AddPropertyInfo creates a class
 * on first use and overwrites a repeated property name. The two-argument AddClass replaces a
 * class's whole property map, while the one-argument form keeps an existing one. The indexers
 * never throw for unknown keys: a missing class gives an empty list and a missing property gives
 * null.
 */
using System;
using System.Collections.Generic;

namespace ZenreRia.PresentationLayer.Commands.WriteSettingsCommand
{
    public sealed class DeviceSettingsWrapper
    {
        private readonly Dictionary<string, Dictionary<string, string>> _data;

        public DeviceSettingsWrapper()
        {
            _data = new Dictionary<string, Dictionary<string, string>>();
        }

        public void AddClass(String className)
        {
            if (!_data.ContainsKey(className))
            {
                _data[className] = new Dictionary<string, string>();
            }
        }

        public void AddClass(string className, Dictionary<string, string> propertyDescription)
        {
            // Stores the caller's dictionary itself, so later changes to it show through. A null
            // map makes AddPropertyInfo and both indexers throw for that class.
            _data[className] = propertyDescription;
        }
        
        public void AddPropertyInfo(string className, string propertyName, string propertyValue)
        {
            if (!_data.ContainsKey(className))
            {
                AddClass(className);
            }

            _data[className][propertyName] = propertyValue;
        }


        public IEnumerable<string> Classes
        {
            get { return _data.Keys; }
        }

        public IEnumerable<string> this[string className]
        {
            get
            {
                return _data.ContainsKey(className) ? _data[className].Keys : new List<string>();
            }
        }

        public string this[string className, string propertyName]
        {
            get
            {
                return ((_data.ContainsKey(className)) && (_data[className].ContainsKey(propertyName))) ? _data[className][propertyName] : null;
            }
        }
    }
}
