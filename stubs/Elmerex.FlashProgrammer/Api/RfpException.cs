// Stand-in for the maker's library (not in the repository): its exception, error codes and
// global settings.
using System;

namespace Elmerex.FlashProgrammer.Api
{
    public class RfpException : Exception
    {
        public RfpException(ApiErrorCode errorCode, string message)
            : base(GlobalSettings.ApiErrorVerbose ? $"{message} (0x{(uint)errorCode:X8})" : message)
        {
            ErrorCode = errorCode;
        }

        public ApiErrorCode ErrorCode { get; }
    }

    public static class ResultCodes
    {
        public const ApiErrorCode CancelApi = unchecked((ApiErrorCode)0xE3000001);
        public const ApiErrorCode FileSizeOver = unchecked((ApiErrorCode)0xE3000002);
        public const ApiErrorCode ToolNotFound = unchecked((ApiErrorCode)0xE3000003);
        public const ApiErrorCode InvalidParameter = unchecked((ApiErrorCode)0xE3000004);
        public const ApiErrorCode FileError = unchecked((ApiErrorCode)0xE3000005);
        public const ApiErrorCode DeviceError = unchecked((ApiErrorCode)0xE3000006);
        public const ApiErrorCode VerifyError = unchecked((ApiErrorCode)0xE3000007);
        public const ApiErrorCode AuthenticationError = unchecked((ApiErrorCode)0xE3000008);
        public const ApiErrorCode NotSupported = unchecked((ApiErrorCode)0xE3000009);
    }

    public static class GlobalSettings
    {
        /// <summary>
        /// Adds the error code to the message of every RfpException.
        /// </summary>
        public static bool ApiErrorVerbose { get; set; }
    }

    public static class Feature
    {
        public static string GetVersion()
        {
            return typeof(Feature).Assembly.GetName().Version.ToString(3);
        }
    }

    public static class DeviceData
    {
        /// <summary>
        /// The SVR data that turns the SVR function off.
        /// </summary>
        public static byte[] SvrOffData => new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
    }
}
