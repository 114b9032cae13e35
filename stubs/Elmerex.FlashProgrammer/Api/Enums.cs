// Stand-in for the maker's library (not in the repository): the flags and codes of the API.
using System;
using System.ComponentModel;

namespace Elmerex.FlashProgrammer.Api
{
    /// <summary>
    /// Error codes carried by RfpException; ResultCodes names them.
    /// </summary>
    public enum ApiErrorCode
    {
    }

    [Flags]
    public enum OpenFlags
    {
        DontCare = 0,
        DtrReset = 1 << 0,
        DtrResetInvert = 1 << 1,
        RtsReset = 1 << 2,
        RtsResetInvert = 1 << 3,
    }

    public enum CloseType
    {
        DontCare = 0,
        Reset = 1,
    }

    [Flags]
    public enum ConnectFlags
    {
        DontCare = 0,
        RL78MC34348 = 1 << 0,
        BigEndian = 1 << 1,
        LittleEndian = 1 << 2,
    }

    [Flags]
    public enum FlashFlags
    {
        None = 0,
        FillCodeFlash = 1 << 0,
        FillDataFlash = 1 << 1,
        SkipErase = 1 << 2,
        VerifyAfterWrite = 1 << 3,
        VerifyByTransfer = 1 << 4,
        SkipVerifyID = 1 << 5,
    }

    [Flags]
    public enum ReadFlags
    {
        None = 0,
        SkipBlankRead = 1 << 0,
    }

    [Flags]
    public enum WriteDeviceOptionFlags
    {
        None = 0,
        Precondition = 1 << 0,
    }

    public enum ApiWarningCode
    {
        AuthenticationFailure = 0,
        AuthenticationFailureCode = 1,
        AuthenticationFailureData = 2,
        IDAuthenticationDisabled = 3,
    }

    /// <summary>
    /// What a begin event reports. 0 is no process, so a cleared last process never matches one.
    /// </summary>
    public enum EventProcessType
    {
        [Description("Connecting")]
        Connecting = 1,
        [Description("Disconnecting")]
        Disconnecting = 2,
        [Description("Blank check")]
        BlankCheck = 3,
        [Description("Erasing")]
        Erasing = 4,
        [Description("Programming")]
        Programming = 5,
        [Description("Verifying")]
        Verifying = 6,
        [Description("Reading")]
        Reading = 7,
        [Description("Calculating checksum")]
        Checksum = 8,
        [Description("Changing state")]
        StateTransition = 9,
    }
}
