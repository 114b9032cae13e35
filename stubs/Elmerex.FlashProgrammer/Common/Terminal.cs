// Stand-in for the maker's library (not in the repository): console output, log files, prompts
// and the progress bar.
using System;
using System.Collections.Generic;

namespace Elmerex.FlashProgrammer.Common
{
    public static class Terminal
    {
        public static bool NoQuery { get; set; }
        public static bool NoProgressBar { get; set; }
        public static bool NoColor { get; set; }
        public static bool ShowTraceLog { get; set; }
        public static bool ShowTraceTime { get; set; }
        public static LogFile Log { get; } = new LogFile();
        public static LogFile TraceLog { get; } = new LogFile();
        public static ProgressBar ProgressBar { get; } = new ProgressBar();

        public static void Write(string text) => throw new NotImplementedException();
        public static void WriteLine(string text = "", ConsoleColor? color = null) => throw new NotImplementedException();
        public static void WriteLines(IEnumerable<string> lines) => throw new NotImplementedException();
        public static void WriteErrorMessage(string message) => throw new NotImplementedException();
        public static void WriteWarningMessage(string message) => throw new NotImplementedException();
        public static string Query(string prompt) => throw new NotImplementedException();
        public static void CommunicationLogWrite(string text) => throw new NotImplementedException();
        public static void ViewMemory(uint address, byte[] data, uint unitSize, bool isBigEndian) => throw new NotImplementedException();
    }

    public class LogFile
    {
        public bool IsActive => throw new NotImplementedException();
        public void SetFile(string filePath) => throw new NotImplementedException();
    }

    public class ProgressBar
    {
        public bool IsCanceled => throw new NotImplementedException();
        public void Start(int maximum) => throw new NotImplementedException();
        public void Stop() => throw new NotImplementedException();
        public void SetProgress(int progress) => throw new NotImplementedException();
        public void UpdateProgressBar() => throw new NotImplementedException();
    }
}
