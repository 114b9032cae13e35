// Stand-in for the maker's library (not in the repository): console output, log files, prompts
// and the progress bar.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Elmerex.FlashProgrammer.Common
{
    /// <summary>
    /// Everything the program prints goes through here: to Console.Out and, when a log file is
    /// set, to that file as well. Console.Out is read on every write, never kept, because tests
    /// swap it with Console.SetOut.
    /// </summary>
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

        public static void Write(string text)
        {
            // A bar drawn on the current line would run into the text, so it is wiped first; the
            // next update draws it again below.
            ProgressBar.Hide();
            Console.Out.Write(text);
            Log.Append(text);
        }

        public static void WriteLine(string text = "", ConsoleColor? color = null)
        {
            ProgressBar.Hide();

            // Escape codes only make sense on a real console; in a file or pipe they would be
            // noise.
            bool useColor = color.HasValue && !NoColor && !Console.IsOutputRedirected;
            if (useColor)
            {
                Console.ForegroundColor = color.Value;
            }

            Console.Out.Write(text);
            if (useColor)
            {
                Console.ResetColor();
            }

            // The line end is written after the colour is reset, so the colour does not bleed
            // into the next line.
            Console.Out.WriteLine();
            Log.Append(text + Environment.NewLine);
        }

        public static void WriteLines(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                WriteLine(line);
            }
        }

        public static void WriteErrorMessage(string message)
        {
            WriteLine("Error: " + message, ConsoleColor.Red);
        }

        public static void WriteWarningMessage(string message)
        {
            WriteLine("Warning: " + message, ConsoleColor.Yellow);
        }

        /// <summary>
        /// Asks the user for a line. Returns "" (which callers take as cancel) without waiting when
        /// prompts are suppressed or the input has ended.
        /// </summary>
        public static string Query(string prompt)
        {
            if (NoQuery)
            {
                return "";
            }

            Write(prompt + ": ");
            string answer = Console.In.ReadLine();

            // A typed answer is echoed with its line end by the console itself; piped input and
            // the end of input are not, so the line is ended here to keep later output apart.
            if (answer == null || Console.IsInputRedirected)
            {
                Console.Out.WriteLine();
            }

            Log.Append((answer ?? "") + Environment.NewLine);
            return answer ?? "";
        }

        /// <summary>
        /// Writes a pre-formatted trace block (it carries its own line ends) to the trace file
        /// and, with ShowTraceLog, to the screen.
        /// </summary>
        public static void CommunicationLogWrite(string text)
        {
            if (TraceLog.IsActive)
            {
                TraceLog.Append(text);
            }

            if (ShowTraceLog)
            {
                Write(text);
            }
        }

        /// <summary>
        /// Memory dump, 16 bytes a row: "FFF00000 : 11223344 55667788 ...", each unit of 1, 2 or 4
        /// bytes shown in the chosen byte order.
        /// </summary>
        public static void ViewMemory(uint address, byte[] data, uint unitSize, bool isBigEndian)
        {
            const int RowSize = 16;
            int unit = (int)unitSize;

            for (int row = 0; row < data.Length; row += RowSize)
            {
                var line = new StringBuilder();
                line.Append($"{address + (uint)row:X8} :");

                int rowEnd = Math.Min(row + RowSize, data.Length);
                for (int offset = row; offset + unit <= rowEnd; offset += unit)
                {
                    line.Append(' ');
                    for (int i = 0; i < unit; i++)
                    {
                        // Little endian puts the lowest byte last in the shown number.
                        int index = isBigEndian ? offset + i : offset + unit - 1 - i;
                        line.Append(data[index].ToString("X2"));
                    }
                }

                WriteLine(line.ToString());
            }
        }
    }

    /// <summary>
    /// A file that receives a copy of written text; inactive until SetFile gets a path.
    /// </summary>
    public class LogFile
    {
        private string _filePath;

        public bool IsActive => _filePath != null;

        /// <summary>
        /// Sets the file to append to; a blank path turns the log off.
        /// </summary>
        public void SetFile(string filePath)
        {
            _filePath = null;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            // Opened once here so that a path that cannot be written is reported now, as the
            // error of this call, rather than on some later write; the path is kept only after
            // it has worked, so the error message itself is not sent to the broken file.
            using (File.AppendText(filePath))
            {
            }

            _filePath = filePath;
        }

        /// <summary>
        /// Appends text to the file when one is set.
        /// </summary>
        internal void Append(string text)
        {
            if (_filePath == null)
            {
                return;
            }

            try
            {
                File.AppendAllText(_filePath, text);
            }
            catch (IOException)
            {
                // The file worked when it was set; if it goes away later (its folder removed, the
                // disk full), losing the copy must not stop the program or hide the screen
                // output.
            }
            catch (UnauthorizedAccessException)
            {
                // As above.
            }
        }
    }

    /// <summary>
    /// One-line progress bar "[#####     ]  50%", drawn only on a real console. While it runs,
    /// Ctrl+C does not end the program but marks the bar as cancelled, so the operation can stop
    /// cleanly.
    /// </summary>
    public class ProgressBar
    {
        private const int BarWidth = 40;

        private int _maximum = 100;
        private int _progress;
        private bool _running;
        private bool _drawn;
        private volatile bool _canceled;

        public bool IsCanceled => _canceled;

        public void Start(int maximum)
        {
            _maximum = maximum > 0 ? maximum : 1;
            _progress = 0;
            _canceled = false;

            // Ctrl+C is taken over only while a bar runs; at any other time it ends the program
            // as usual.
            if (!_running)
            {
                _running = true;
                Console.CancelKeyPress += OnCancelKeyPress;
            }
        }

        public void Stop()
        {
            if (!_running)
            {
                return;
            }

            Console.CancelKeyPress -= OnCancelKeyPress;
            _running = false;
            Hide();
        }

        public void SetProgress(int progress)
        {
            _progress = Math.Clamp(progress, 0, _maximum);
        }

        public void UpdateProgressBar()
        {
            // In a file or pipe the carriage returns would pile up as one long line.
            if (!_running || Terminal.NoProgressBar || Console.IsOutputRedirected)
            {
                return;
            }

            int percent = (int)((long)_progress * 100 / _maximum);
            int filled = (int)((long)_progress * BarWidth / _maximum);
            Console.Out.Write($"\r[{new string('#', filled)}{new string(' ', BarWidth - filled)}] {percent,3}%");
            _drawn = true;
        }

        /// <summary>
        /// Wipes the bar from the current line, if it is drawn, so other text can be written.
        /// </summary>
        internal void Hide()
        {
            if (!_drawn)
            {
                return;
            }

            // "[" + bar + "] " + "100%"
            int length = BarWidth + 7;
            Console.Out.Write("\r" + new string(' ', length) + "\r");
            _drawn = false;
        }

        private void OnCancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // Consumed: the running operation sees IsCanceled and stops itself.
            e.Cancel = true;
            _canceled = true;
        }
    }
}
