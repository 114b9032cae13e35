// Stand-in for the maker's library (not in the repository): the mode pin settings of a tool.
namespace Elmerex.FlashProgrammer.Type
{
    /// <summary>
    /// One mode pin level.
    /// </summary>
    public class Port
    {
        public Port(PortLevel level)
        {
            Level = level;
        }

        public PortLevel Level { get; }
    }

    /// <summary>
    /// The six mode pins io0..io5 of a tool.
    /// </summary>
    public class UserPort
    {
        public UserPort(PortLevel io0, PortLevel io1, PortLevel io2, PortLevel io3, PortLevel io4, PortLevel io5)
        {
            IO0 = new Port(io0);
            IO1 = new Port(io1);
            IO2 = new Port(io2);
            IO3 = new Port(io3);
            IO4 = new Port(io4);
            IO5 = new Port(io5);
        }

        public Port IO0 { get; set; }
        public Port IO1 { get; set; }
        public Port IO2 { get; set; }
        public Port IO3 { get; set; }
        public Port IO4 { get; set; }
        public Port IO5 { get; set; }
    }
}
