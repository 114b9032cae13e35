/*
 * Enumerations for the values that command-line options set. FillTypes is a flags set where All
 * equals Code | Data (3), and ViewSizeType members carry the values 1, 2 and 4.
 */
namespace Elmerex.FlashProgrammer.RFP.CLI
{
    public enum IOModeType
    {
        Auto,
        Manual,
    }

    [System.Flags]
    public enum FillTypes
    {
        None = 0,
        Code = 1,
        Data = 2,
        All  = Code | Data
    }

    public enum ComPortReset
    {
        None,
        Reset,
        ResetInvert,
    }

    public enum BlankCheckModeType
    {
        None,
        StopWhenBlank,
        StopWhenNotBlank,
    }

    public enum EndiannessType
    {
        Little,
        Big,
    }

    public enum ViewSizeType
    {
        Size1 = 1,
        Size2 = 2,
        Size4 = 4,
    }
}
