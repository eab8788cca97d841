using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SyroVio.Tests
{
    /// <summary>
    /// A fresh working folder with a socat pseudo-terminal as COM1, where the programs run under
    /// mono as a user runs them, with the CM17A stand-in preloaded and logging to cm17a.log.
    /// </summary>
    public sealed class Cm17aPort : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Process socat;

        public Cm17aPort()
        {
            Directory.CreateDirectory(Folder);
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=COM1 pty,raw,echo=0")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false
            });
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(Folder, "COM1")); i++) Thread.Sleep(100);
        }

        /// <summary>
        /// Runs a program of the output folder and returns what it printed; it must exit with 0.
        /// Without admin rights, it runs with no override of file permissions and a read-only event
        /// log store, where no event source can be created.
        /// </summary>
        public string Run(string program, string arguments, string celsius = null, bool withoutAdminRights = false)
        {
            string outputFolder = AppDomain.CurrentDomain.BaseDirectory;
            string monoArguments = $"\"{Path.Combine(outputFolder, program)}\" {arguments}";
            var start = new ProcessStartInfo(withoutAdminRights ? "setpriv" : "mono", withoutAdminRights ? "--bounding-set -dac_override mono " + monoArguments : monoArguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(outputFolder, "cm17a.so");
            start.EnvironmentVariables["CM17A_LOG"] = Path.Combine(Folder, "cm17a.log");
            start.EnvironmentVariables.Remove("TEMPER_CELSIUS");
            if (celsius != null) start.EnvironmentVariables["TEMPER_CELSIUS"] = celsius;
            if (withoutAdminRights)
            {
                DirectoryInfo store = Directory.CreateDirectory(Path.Combine(Folder, "eventlog"));
                store.Attributes = FileAttributes.ReadOnly;
                start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + store.FullName;
            }
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        public string[] Frames()
        {
            string log = Path.Combine(Folder, "cm17a.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        public void Dispose()
        {
            socat.Kill();
            Directory.Delete(Folder, true);
        }
    }
}
