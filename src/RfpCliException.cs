/*
 * Exception for the command-line flow's own failures, such as a blank check mismatch; only the
 * message constructor is public.
 */
using System;

namespace Elmerex.FlashProgrammer.RFP.CLI
{
    public class RfpCliException : Exception
    {
        public RfpCliException(string message) : base(message)
        {
            // Do nothing
        }
        private RfpCliException()
        {
            // Do nothing
        }
        private RfpCliException(string message, Exception innerException) : base(message, innerException)
        {
            // Do nothing
        }
    }
}
