// Stand-in for the maker's library (not in the repository): the enums of the type namespace,
// written from how the CLI uses them.
using System;
using System.ComponentModel;

namespace Elmerex.FlashProgrammer.Type
{
    /// <summary>
    /// One member per device in Devices.xml; 0 is left free, so a device that was never chosen is
    /// not taken for a real one.
    /// </summary>
    public enum DeviceType
    {
        [Description("RL78/G23")]
        RL78_G23 = 1,
        [Description("RX65x")]
        RX65x = 2,
        [Description("RH850/F1x")]
        RH850_F1x = 3,
        [Description("RH850/K2L(16bit)")]
        Rh850K2L_16 = 4,
        [Description("RA6M4")]
        RA6M4 = 5,
    }

    /// <summary>
    /// UART is the same tool as COM: the serial port.
    /// </summary>
    public enum CommType
    {
        [Description("Serial port")]
        COM = 0,
        UART = COM,
        [Description("E1 emulator")]
        E1 = 1,
        [Description("E20 emulator")]
        E20 = 2,
        [Description("E2 emulator")]
        E2 = 3,
        [Description("E2 emulator Lite")]
        E2Lite = 4,
        [Description("J-Link")]
        Jlink = 5,
        [Description("USB direct")]
        USB = 6,
    }

    public enum InterfaceType
    {
        [Description("FINE")]
        FINE = 0,
        Fine = FINE,
        [Description("1 wire UART")]
        Uart1 = 1,
        [Description("2 wire UART")]
        Uart2 = 2,
        [Description("Clock synchronous serial")]
        Csi = 3,
        [Description("USB")]
        Usb = 4,
    }

    public enum ModeEntryType
    {
        RunNormal = 0,
        Manual = 1,
        Pin = 2,
    }

    public enum PortLevel
    {
        H = 0,
        High = H,
        Low = 1,
        Hiz = 2,
    }

    public enum SecurityType
    {
        [Description("ID code")]
        Id = 0,
        [Description("Code flash password")]
        CfEx = 1,
        [Description("Data flash password")]
        DfEx = 2,
        [Description("OCD ID")]
        Oid = 3,
        [Description("Customer ID A")]
        CidA = 4,
        [Description("Customer ID B")]
        CidB = 5,
        [Description("Customer ID C")]
        CidC = 6,
        [Description("Customer test ID")]
        Ctid = 7,
        [Description("Serial programming ID")]
        SifDid = 8,
        [Description("Data flash ID")]
        DfDid = 9,
        [Description("Secure debug key")]
        SecurityKey = 10,
        [Description("Non-secure debug key")]
        NonSecurityKey = 11,
        [Description("RMA key")]
        RmaKey = 12,
        [Description("SVR data")]
        Z2_PCKEY = 13,
    }

    /// <summary>
    /// The -flashoption names and the names used when options are read back share their values:
    /// each pair holds the same data.
    /// </summary>
    public enum OptionDataType
    {
        [Description("Option bytes")]
        OpBtArea = 0,
        [Description("Extended option bytes")]
        OpBtExArea = 1,
        [Description("Access window")]
        AccessWindow = 2,
        [Description("Access window flags")]
        SecurityFlags = 3,
        [Description("Protect flags")]
        ProtectFlags = 4,
        [Description("ID code")]
        ID = 5,
        [Description("Code flash password")]
        OtpCfExAreaProtectCode = 6,
        [Description("Data flash password")]
        OtpDfExAreaProtectCode = 7,
        [Description("Lock bits")]
        ReadOnlyArea = 8,
        [Description("OTP areas")]
        OTPArea = 9,
        [Description("Lifecycle state")]
        ExFlashArea = 10,
        [Description("TrustZone boundary")]
        ExFlashBoundary = 11,
        [Description("Secure debug key")]
        SecurityKey = 12,
        [Description("Non-secure debug key")]
        NonSecurityKey = 13,
        [Description("RMA key")]
        RmaKey = 14,
        [Description("Read protection area")]
        ReadProtect = 15,
        [Description("Read protection flags")]
        ReadProtectFlags = 16,
        [Description("Extra option")]
        ExOption = 17,
        [Description("Extra option flags")]
        ExtraOptionFlags = 18,

        F1L1AddressOption = OpBtArea,
        F1L2AddressOption = OpBtExArea,
        F1L1ReprogrammingOption = AccessWindow,
        AccessWindowOption = SecurityFlags,
        ProtectOption = ProtectFlags,
        F1xAddressArrayOption = ID,
        BootClusterSelectOption = OtpCfExAreaProtectCode,
        BootProtectOption = OtpDfExAreaProtectCode,
        F1L2BootSwapOption = ReadOnlyArea,
        DriverDataSizeOption = OTPArea,
        SecurityPolicy = ExFlashArea,
        OtpOption = ExFlashBoundary,
        SecureDebugKeyOption = SecurityKey,
        NonSecureDebugKeyOption = NonSecurityKey,
        RmaKeyOption = RmaKey,
        ExceptionVectorSwitchingOption = ReadProtect,
        ReadProtectionOption = ReadProtectFlags,
        NonSecureF1x2AddressOption = ExOption,
        ExtraOption = ExtraOptionFlags,
    }

    /// <summary>
    /// Lifecycle states. Dlm is not a state of its own: it is the step that opens an SSD device
    /// for memory commands.
    /// </summary>
    public enum DlmStateType : uint
    {
        [Description("CM")]
        CM = 0,
        [Description("SSD")]
        Ssd = 1,
        [Description("NSECSD")]
        Nsecsd = 2,
        [Description("DPL")]
        Dpl = 3,
        [Description("LCK_DBG")]
        LckDbg = 4,
        [Description("LCK_BOOT")]
        LckBoot = 5,
        [Description("RMA_REQ")]
        RmaReq = 6,
        [Description("RMA_ACK")]
        RmaAck = 7,
        [Description("BLANK")]
        Blank = 8,
        [Description("DLM")]
        Dlm = 9,
    }

    public enum FileType
    {
        Srec = 0,
        Motorola = Srec,
        Hex = 1,
        ImageFile = 2,
    }

    public enum SumTypes
    {
        [Description("CRC-16/CCITT")]
        CRC16CCITT = 0,
        [Description("32-bit sum")]
        Sum32 = 1,
        [Description("CRC-32")]
        CRC32 = 2,
    }

    /// <summary>
    /// Selects what an operation covers; CodeFlash and DataFlash name the device's memory areas.
    /// </summary>
    public enum AreaType
    {
        All = 0,
        UserKey = 1,
        FlashOption = 2,
        Option = FlashOption,
        Full = 3,
        CodeFlash = 4,
        DataFlash = 5,
    }

    [Flags]
    public enum AccessWindowFlags : uint
    {
        Protect = 1 << 0,
        InsideMode = 1 << 1,
    }

    [Flags]
    public enum ProtectFlags : uint
    {
        [Description("ID check")]
        Id = 1 << 0,
        [Description("Erase protection")]
        Erase = 1 << 1,
        [Description("Program protection")]
        Program = 1 << 2,
        [Description("Read protection")]
        ReadScan = 1 << 3,
        [Description("Blank check protection")]
        BlankCheck = 1 << 4,
        [Description("Chip erase protection")]
        EraseChip = 1 << 5,
        [Description("Connection protection")]
        SideWrite = 1 << 6,
        [Description("Security cut")]
        SecureCut = 1 << 7,
    }

    [Flags]
    public enum ReadProtectionFlags : uint
    {
        Protect = 1 << 0,
    }

    [Flags]
    public enum ExtraOptionFlags : uint
    {
        SwapProtection = 1 << 0,
    }
}
