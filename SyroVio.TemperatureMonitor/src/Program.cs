/*
 * Runs one temperature read through TempMonitor and reports any failure to the Application event
 * log under the "SyroVio-TempMon" source, setting the exit code to -1. Log writes that are refused
 * for lack of rights are skipped, so logging problems never replace the original error.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;

namespace SyroVio.TemperatureMonitor
{
    public class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Creating a source needs admin rights; a first run without them still reads the
            // temperature, but nothing is logged until the source exists.
            try
            {
                if (!EventLog.SourceExists("SyroVio-TempMon")) EventLog.CreateEventSource("SyroVio-TempMon", "Application");
            }
            catch (Exception ex) when (ex is SecurityException || ex is UnauthorizedAccessException) { }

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
                    // ToString alone does not list why individual types failed to load, so each
                    // loader exception is appended on its own line after the main text.
                    message = ((ReflectionTypeLoadException)ex).LoaderExceptions.Aggregate(message,
                        (current, le) => current + (Environment.NewLine + le));
                }

                try
                {
                    EventLog.WriteEntry("SyroVio-TempMon", message, EventLogEntryType.Error);
                }
                catch (Exception logEx) when (logEx is SecurityException || logEx is UnauthorizedAccessException) { }
                // A nonzero exit code lets a scheduler or calling script see that the reading
                // failed.
                Environment.ExitCode = -1;
            }
        }
    }
}
