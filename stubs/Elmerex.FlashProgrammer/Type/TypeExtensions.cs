// Stand-in for the maker's library (not in the repository): rules that belong to device and
// checksum types.
namespace Elmerex.FlashProgrammer.Type
{
    public static class DeviceTypeExtensions
    {
        /// <summary>
        /// RL78 devices connect at an initial baud rate before the speed is set.
        /// </summary>
        public static bool IsRL78Family(this DeviceType deviceType)
        {
            return deviceType == DeviceType.RL78_G23;
        }
    }

    public static class SumTypesExtensions
    {
        /// <summary>
        /// The 32-bit sum works on whole areas only; the CRCs work on any range.
        /// </summary>
        public static bool SupportsRangeCheckSum(this SumTypes sumType)
        {
            return sumType != SumTypes.Sum32;
        }

        /// <summary>
        /// Width of the sum in bytes.
        /// </summary>
        public static int CheckSumSize(this SumTypes sumType)
        {
            return sumType == SumTypes.CRC16CCITT ? 2 : 4;
        }
    }
}
