using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// One run of a built program, started as the README starts it (`mono .../Name.exe`), in a
    /// terminal from util-linux `script` where the program reads keys as they come.
    /// </summary>
    sealed class ProgramRun : IDisposable
    {
        static readonly Regex TerminalControl = new Regex(@"\x1b(\[[?0-9;]*[A-Za-z]|[=>])|\r");
        readonly Process process = new Process();
        readonly StringBuilder output = new StringBuilder();
        readonly Thread reader;

        public ProgramRun(string folder, string name, bool terminal = false)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Watki.slnx"))) root = Path.GetDirectoryName(root);
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.Combine(root, folder, "src", "bin", configuration, "net48", name + ".exe");
            var start = process.StartInfo;
            start.FileName = terminal ? "script" : "mono";
            start.Arguments = terminal ? $"-qfec \"mono '{exe}'\" /dev/null" : $"\"{exe}\"";
            start.Environment["LANG"] = "C.UTF-8";
            start.Environment["TERM"] = "xterm";
            start.RedirectStandardInput = start.RedirectStandardOutput = true;
            process.Start();
            var printed = process.StandardOutput.BaseStream;
            reader = new Thread(() =>
            {
                // Bytes straight from the pipe: StreamReader.Read with a small buffer was seen to
                // hold back text already received while it waited for more.
                var decoder = Encoding.UTF8.GetDecoder();
                var bytes = new byte[4096];
                var chars = new char[Encoding.UTF8.GetMaxCharCount(bytes.Length)];
                int count;
                while ((count = printed.Read(bytes, 0, bytes.Length)) > 0)
                {
                    int decoded = decoder.GetChars(bytes, 0, count, chars, 0);
                    lock (output) output.Append(chars, 0, decoded);
                }
            }) { IsBackground = true };
            reader.Start();
        }

        /// <summary>What the program printed so far, without terminal control sequences.</summary>
        public string Output
        {
            get { lock (output) return TerminalControl.Replace(output.ToString(), ""); }
        }

        public string[] Lines => Output.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        public void Send(string keys)
        {
            process.StandardInput.Write(keys);
            process.StandardInput.Flush();
        }

        /// <summary>Waits at most 30 s until the output holds what is wanted.</summary>
        public string WaitFor(Func<string, bool> wanted)
        {
            var clock = Stopwatch.StartNew();
            while (!wanted(Output))
            {
                if (clock.Elapsed.TotalSeconds > 30)
                    throw new TimeoutException("Not printed in time; printed so far:\n" + Output);
                Thread.Sleep(50);
            }
            return Output;
        }

        public string WaitFor(string text) => WaitFor(o => o.Contains(text));

        public int Count(string text) => Regex.Matches(Output, Regex.Escape(text)).Count;

        /// <summary>
        /// Waits at most 120 s for the program to end, then for all it printed. Mono was seen to
        /// take up to about a minute to end a program whose pool threads lay idle.
        /// </summary>
        public int WaitForExit()
        {
            if (!process.WaitForExit(120000))
                throw new TimeoutException("Still running; printed so far:\n" + Output);
            reader.Join(5000);
            return process.ExitCode;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(true);
            reader.Join(5000);
            process.Dispose();
        }
    }
}
