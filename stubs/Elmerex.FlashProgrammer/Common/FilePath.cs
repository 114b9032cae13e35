// Stand-in for the maker's library (not in the repository): application and path helpers, and the
// device list file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Common
{
    public static class Application
    {
        /// <summary>
        /// The maker's library points the native-library search at the folder for the process
        /// bitness. The stand-in has no native libraries, so there is nothing to find and this
        /// does nothing.
        /// </summary>
        public static void SetDllFindPath(string subFolder)
        {
        }
    }

    public static class FilePath
    {
        /// <summary>
        /// Full path of a file that ships beside the program.
        /// </summary>
        public static string GetApplicationFilePath(string fileName)
        {
            return Path.Combine(AppContext.BaseDirectory, fileName);
        }

        /// <summary>
        /// Creates the folder an output file goes into, so saving does not fail for a new folder.
        /// </summary>
        public static void CreateFileDirectory(string filePath)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }

    /// <summary>
    /// The device list (Devices.xml): each Device element has Name (as typed and listed), Type
    /// (the DeviceType member, also the key of every lookup) and Entry (ModeEntryType), and one
    /// Tool element per tool with Type (CommType) and Interfaces (InterfaceType names separated by
    /// commas, the first being the default).
    /// </summary>
    public class DeviceListFile
    {
        private List<XElement> _devices = new List<XElement>();

        /// <summary>
        /// Reads the file; false when it is missing, unreadable or not XML.
        /// </summary>
        public bool LoadFile(string filePath)
        {
            try
            {
                var root = XDocument.Load(filePath).Root;
                _devices = root.Elements("Device").ToList();
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                return false;
            }
        }

        public IEnumerable<(string, string NameInList)> GetDeviceList()
        {
            return _devices.Select(d => ((string)d.Attribute("Type"), (string)d.Attribute("Name"))).ToList();
        }

        public DeviceType GetDeviceType(string deviceKey)
        {
            return Enum.Parse<DeviceType>((string)FindDevice(deviceKey).Attribute("Type"));
        }

        /// <summary>
        /// The device's tools: key = the CommType value, value = the name in the file.
        /// </summary>
        public IEnumerable<KeyValuePair<int, string>> GetToolList(string deviceKey)
        {
            return FindDevice(deviceKey).Elements("Tool")
                                        .Select(t => (string)t.Attribute("Type"))
                                        .Select(name => new KeyValuePair<int, string>((int)Enum.Parse<CommType>(name), name))
                                        .ToList();
        }

        /// <summary>
        /// The interfaces of one tool of the device, default first; none for a tool the device
        /// does not list.
        /// </summary>
        public IEnumerable<InterfaceType> GetInterfaceList(string deviceKey, CommType tool)
        {
            var toolElement = FindDevice(deviceKey).Elements("Tool")
                                                   .FirstOrDefault(t => Enum.Parse<CommType>((string)t.Attribute("Type")) == tool);
            if (toolElement == null)
            {
                return new List<InterfaceType>();
            }

            return ((string)toolElement.Attribute("Interfaces")).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                                                  .Select(Enum.Parse<InterfaceType>)
                                                                  .ToList();
        }

        public ModeEntryType GetEntryType(string deviceKey)
        {
            return Enum.Parse<ModeEntryType>((string)FindDevice(deviceKey).Attribute("Entry"));
        }

        /// <summary>
        /// The device whose Type is the key; keys come from GetDeviceList, so one always exists.
        /// </summary>
        private XElement FindDevice(string deviceKey)
        {
            return _devices.First(d => (string)d.Attribute("Type") == deviceKey);
        }
    }
}
