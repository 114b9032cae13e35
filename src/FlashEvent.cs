/*
 * Turns events raised by a Flash object into console output and user prompts for the command-line
 * tool. Setup subscribes every handler and clears the remembered process type, so it should run on
 * a Flash before an operation starts. Begin and end events start and stop the shared Terminal
 * progress bar, and progress events feed that bar and return 1 once it reports cancellation.
 * Driver traffic is hex-dumped only when tracing is on, and ID queries keep prompting until valid
 * input or an empty answer.
 */
using Elmerex.FlashProgrammer.Api;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.Common.CommandLine;
using Elmerex.FlashProgrammer.ComponentModel;
using System;
using System.Linq;
using System.Text;

namespace Elmerex.FlashProgrammer.RFP.CLI
{
    static class FlashEvent
    {
        /// <summary>
        /// Process type last announced by Flash_OnFlashBegin, so that repeated begin events of one
        /// process print their heading once.
        /// </summary>
        private static EventProcessType _lastEventProcessType;

        public static void Reset()
        {
            _lastEventProcessType = default(EventProcessType);
        }

        public static void Setup(Flash flash)
        {
            flash.OnFlashProgressChanged += Flash_OnFlashProgressChanged;
            flash.OnFlashAreaChanged += Flash_OnFlashAreaChanged;
            flash.OnFlashBegin += Flash_OnFlashBegin;
            flash.OnFlashEnd += Flash_OnFlashEnd;
            flash.OnFlashWarning += Flash_OnFlashWarning;
            flash.OnQueryID += Flash_OnQueryID;
            flash.OnDriverSendToDevice += Flash_OnDriverSendToDevice;
            flash.OnDriverRecvFromDevice += Flash_OnDriverRecvFromDevice;

            // Ensures the first begin event after setup always prints its heading.
            Reset();
        }

        public static void Flash_OnDriverRecvFromDevice(Flash sender, DriverSendRecvEventArgs e)
        {
            // Skips the hex formatting entirely when neither the trace log nor on-screen tracing
            // would use it.
            if (!Terminal.TraceLog.IsActive && !Terminal.ShowTraceLog)
            {
                return;
            }

            Terminal.CommunicationLogWrite(LoggerByteToString(e.Data));
        }

        public static void Flash_OnDriverSendToDevice(Flash sender, DriverSendRecvEventArgs e)
        {
            if (!Terminal.TraceLog.IsActive && !Terminal.ShowTraceLog)
            {
                return;
            }

            // Sent bytes get no indent while received bytes keep the default 32 spaces, so the two
            // directions appear in separate columns.
            Terminal.CommunicationLogWrite(LoggerByteToString(e.Data, 0));
        }

        private static string LoggerByteToString(byte[] data, int leftSpace = 32)
        {
            // Ceiling division: 20 bytes give (20 + 15) / 16 = 2 rows, 16 bytes give 1, and an
            // empty array gives no rows and an empty string.
            int nline = (data.Length + 16 - 1) / 16;
            var sb = new StringBuilder(8096);

            for (int i = 0; i < nline; i++)
            {
                // Only the first row can carry the timestamp; other rows get 15 spaces, the width
                // of "[HH:mm:ss.fff] ", so the hex columns stay aligned.
                if (i == 0 && Terminal.ShowTraceTime)
                    sb.Append($"[{DateTime.Now:HH:mm:ss.fff}] ");
                else
                    sb.Append("               ");
                sb.Append(' ', leftSpace);

                // Each row takes bytes i*16 to i*16+15 as two-digit uppercase hex with no
                // separators; for 20 bytes, row 1 holds the last four.
                var values = data
                    .Select(s => s.ToString("X2"))
                    .Skip(i * 0x10)
                    .Take(0x10);

                foreach (var s in values)
                    sb.Append(s);
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns 1 when the answer is empty or blank, and 0 once e.ID has been set to exactly
        /// e.IDSize bytes.
        /// </summary>
        public static int Flash_OnQueryID(Flash sender, QueryIDEventArgs e)
        {
            while(true)
            {
                var input = Terminal.Query($"{e.IDType.DisplayName()} ({e.IDSize} Bytes)");
                if (input.IsNullOrWhiteSpace())
                {
                    return 1;
                }

                byte[] data;

                try
                {
                    data = ParameterConverter.ToBytes(input).PadLeft(e.IDSize, 0xFF);
                }
                catch (Exception)
                {
                    // Input that fails conversion is asked for again instead of ending the query.
                    continue;
                }

                // A converted value whose length still differs from the expected size is rejected
                // and prompted again.
                if (data.Length != e.IDSize)
                {
                    continue;
                }

                e.ID = data;
                break;
            }

            return 0;
        }

        public static void Flash_OnFlashWarning(Flash sender, FlashWarningEventArgs e)
        {
            // Warning codes not listed here produce no output.
            switch (e.WarningCode)
            {
                case ApiWarningCode.AuthenticationFailure:
                    Terminal.WriteWarningMessage("Authentication failure");
                    break;
                case ApiWarningCode.AuthenticationFailureCode:
                    Terminal.WriteWarningMessage("Authentication failure (Code Flash Password)");
                    break;
                case ApiWarningCode.AuthenticationFailureData:
                    Terminal.WriteWarningMessage("Authentication failure (Data Flash Password)");
                    break;
                case ApiWarningCode.IDAuthenticationDisabled:
                    Terminal.WriteWarningMessage("ID Authentication is disabled");
                    break;
            }
        }

        public static void Flash_OnFlashBegin(Flash sender, FlashBeginEventArgs e)
        {
            // The heading prints only when the process type changes; Connecting adds the tool type
            // and Disconnecting prints nothing. The progress bar restarts on every begin event
            // regardless.
            if (_lastEventProcessType != e.Process)
            {
                _lastEventProcessType = e.Process;

                if (e.Process == EventProcessType.Connecting)
                {
                    Terminal.WriteLine($"{e.Process.DisplayName()} ({sender.Tool.Type.DisplayName()})");
                }
                else if (e.Process != EventProcessType.Disconnecting)
                {
                    Terminal.WriteLine($"{e.Process.DisplayName()}");
                }
            }
            Terminal.ProgressBar.Start(100);
        }

        static void Flash_OnFlashEnd(Flash sender, FlashEndEventArgs e)
        {
            Terminal.ProgressBar.Stop();
        }

        public static void Flash_OnFlashAreaChanged(Flash sender, FlashAreaChangedEventArgs e)
        {
            // Only the first field present is printed, checked in the order address, area, option
            // data, protect flag; with none present nothing is written.
            if (e.HasAddress)
            {
                Terminal.WriteLine(Messages.RangeLogMessage(sender, e.Area, e.Address));
            }
            else if (e.HasArea)
            {
                Terminal.WriteLine(Messages.RangeLogMessage(sender, e.Area));
            }
            else if (e.HasOptionData)
            {
                Terminal.WriteLine(Messages.RangeLogMessage(sender, e.OptionData));
            }
            else if (e.HasProtectFlag)
            {
                Terminal.WriteLine(Messages.RangeLogMessage(sender, e.ProtectFlag));
            }
        }

        public static int Flash_OnFlashProgressChanged(Flash sender, FlashProgressChangedEventArgs e)
        {
            Terminal.ProgressBar.SetProgress(e.Progress);
            Terminal.ProgressBar.UpdateProgressBar();

            // Returns 1 when the progress bar reports cancellation and 0 otherwise.
            if (Terminal.ProgressBar.IsCanceled)
            {
                return 1;
            }

            return 0;
        }
    }
}
