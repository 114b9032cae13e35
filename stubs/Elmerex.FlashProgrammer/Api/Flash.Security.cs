// Stand-in for the maker's library (not in the repository): the security side of the simulated
// device: flash options, user keys, ID authentication, the TrustZone lifecycle and swas-recover.
using System;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Api
{
    public partial class Flash
    {
        public DlmStateType ReadState() => throw new NotImplementedException();
        public void WriteState(DlmStateType state, bool useUniqueId = false) => throw new NotImplementedException();
        public void WriteDeviceOption(HexBuffer data, OptionDataType type, WriteDeviceOptionFlags flags) => throw new NotImplementedException();
        public bool HasStateKeyInDevice(OptionDataType keyType) => throw new NotImplementedException();
        public void SwasRecover() => throw new NotImplementedException();
        public void Write(HexBuffer data, AreaType area, FlashFlags flags) => throw new NotImplementedException();
        public void Verify(HexBuffer data, AreaType area, FlashFlags flags = FlashFlags.None) => throw new NotImplementedException();
        public void Read(HexBuffer data, AreaType area) => throw new NotImplementedException();

        /// <summary>
        /// Called by Connect once the state is loaded: the ID guard and the password checks.
        /// </summary>
        internal void AuthenticateOnConnect() => throw new NotImplementedException();

        /// <summary>
        /// Called by erase, write, verify and read of memory: a TrustZone device in SSD takes them
        /// only after WriteState(Dlm) in the same connection.
        /// </summary>
        internal void CheckMemoryAccess() => throw new NotImplementedException();
    }
}
