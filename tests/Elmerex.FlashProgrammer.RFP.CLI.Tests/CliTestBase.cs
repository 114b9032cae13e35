using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Elmerex.FlashProgrammer.Api;
using Xunit;

// The console and the simulated device's state folder are shared by every run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elmerex.FlashProgrammer.RFP.CLI.Tests
{
    /// <summary>
    /// Runs the program in-process the way Main does, with a folder of its own per test for the
    /// files it makes and for the simulated device's state (TMPDIR).
    /// </summary>
    public abstract class CliTestBase : IDisposable
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "elmerex-cli-tests-" + Environment.ProcessId);

        protected CliTestBase()
        {
            WorkDir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(WorkDir);
            Environment.SetEnvironmentVariable("TMPDIR", WorkDir);
        }

        protected string WorkDir { get; }

        /// <summary>
        /// Full path of a file in the test's folder.
        /// </summary>
        protected string P(string fileName) => Path.Combine(WorkDir, fileName);

        protected (int Code, string Output) Run(params string[] args) => RunWithInput("", args);

        /// <summary>
        /// Runs the program with the given text as what the user types.
        /// </summary>
        protected (int Code, string Output) RunWithInput(string input, params string[] args)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            var output = new StringWriter();
            var oldOut = Console.Out;
            var oldIn = Console.In;
            Console.SetOut(output);
            Console.SetIn(new StringReader(input));
            try
            {
                using (var flash = new Flash())
                {
                    var code = (int)Program.InternalMain(flash, args);
                    return (code, output.ToString());
                }
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
        }

        /// <summary>
        /// Asserts a run succeeded, showing its output when it did not.
        /// </summary>
        protected static void AssertOk((int Code, string Output) result)
        {
            Assert.True(result.Code == 0, result.Output);
        }

        /// <summary>
        /// One S-record line, built here by hand so the loader is checked against an independent
        /// writer.
        /// </summary>
        protected static string Srec(int type, uint address, params byte[] data)
        {
            var size = type == 2 || type == 8 ? 3 : type == 3 || type == 7 ? 4 : 2;
            var bytes = new[] { (byte)(size + data.Length + 1) }
                .Concat(BitConverter.GetBytes(address).Take(size).Reverse()).Concat(data).ToArray();
            return $"S{type}{Convert.ToHexString(bytes)}{(byte)~bytes.Sum(b => b):X2}";
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(WorkDir, true);
            }
            catch (IOException)
            {
                // A file still open by a failed run is left for the temp folder's own clean-up.
            }
        }
    }
}
