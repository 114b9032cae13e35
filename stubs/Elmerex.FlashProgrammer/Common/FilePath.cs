// Stand-in for the maker's library (not in the repository): application and path helpers, and the
// device list file.
using System;
using System.Collections.Generic;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Common
{
    public static class Application
    {
        public static void SetDllFindPath(string subFolder) => throw new NotImplementedException();
    }

    public static class FilePath
    {
        public static string GetApplicationFilePath(string fileName) => throw new NotImplementedException();
        public static void CreateFileDirectory(string filePath) => throw new NotImplementedException();
    }

    public class DeviceListFile
    {
        public bool LoadFile(string filePath) => throw new NotImplementedException();
        public IEnumerable<(string, string NameInList)> GetDeviceList() => throw new NotImplementedException();
        public DeviceType GetDeviceType(string deviceKey) => throw new NotImplementedException();
        public IEnumerable<KeyValuePair<int, string>> GetToolList(string deviceKey) => throw new NotImplementedException();
        public IEnumerable<InterfaceType> GetInterfaceList(string deviceKey, CommType tool) => throw new NotImplementedException();
        public ModeEntryType GetEntryType(string deviceKey) => throw new NotImplementedException();
    }
}
