// Stand-in for the maker's library (not in the repository): what the simulated device keeps
// between runs, saved as JSON.
using System.Collections.Generic;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Api
{
    internal class SimState
    {
        /// <summary>
        /// Flash options stored in the device. An option never written is absent.
        /// </summary>
        public Dictionary<OptionDataType, byte[]> Options { get; set; } = new Dictionary<OptionDataType, byte[]>();

        /// <summary>
        /// Lifecycle state of a TrustZone device.
        /// </summary>
        public DlmStateType Lifecycle { get; set; } = DlmStateType.Ssd;

        /// <summary>
        /// Keys injected into the device (seckey, nonseckey, rmakey).
        /// </summary>
        public Dictionary<OptionDataType, byte[]> InjectedKeys { get; set; } = new Dictionary<OptionDataType, byte[]>();
    }
}
