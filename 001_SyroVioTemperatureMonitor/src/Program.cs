using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace SyroVio.TemperatureMonitor
{
    public class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Creating a source needs admin rights, so a first run without them throws here,
            // outside the try, and nothing gets logged.
            if (!EventLog.SourceExists("SyroVio-TempMon")) EventLog.CreateEventSource("SyroVio-TempMon", "Application");

            try
            {
                var tempMon = new TempMonitor();
                tempMon.ReadTemperature();
            }
            catch (Exception ex)
            {
                string message = ex.ToString();
                if (ex is ReflectionTypeLoadException)
                {
                    // GetTypes failures carry the real cause in LoaderExceptions, so each one is
                    // appended on its own line to the logged text.
                    message = ((ReflectionTypeLoadException)ex).LoaderExceptions.Aggregate(message,
                        (current, le) => current + (Environment.NewLine + le));
                }

                EventLog.WriteEntry("SyroVio-TempMon", message, EventLogEntryType.Error);
                // A nonzero exit code lets a scheduler see that the run failed.
                Environment.ExitCode = -1;
            }
        }
    }
}
