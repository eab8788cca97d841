/*
 * Loads plugin classes from a "Plugins" folder beside the executing assembly, keeps those whose
 * Initialize returns true, then passes each reading to them in load order. A reading equal to
 * double.MinValue from TEMPer.TEMPerInterface counts as failure and goes to TemperatureError
 * instead of TemperatureRead. An exception from one plugin call is logged and the remaining
 * plugins still run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;

namespace SyroVio.TemperatureMonitor
{
    /// <summary>
    /// Contract a plugin DLL implements; returning false from Initialize leaves the plugin out of
    /// every later call.
    /// </summary>
    public interface ITempMonitorPlugin
    {
        string PluginName { get; }
        bool Initialize();
        void TemperatureRead(double currentTemperature);
        void TemperatureError();
    }

    public class TempMonitor
    {
        #region Fields
        private List<ITempMonitorPlugin> plugins = new List<ITempMonitorPlugin>();
        #endregion

        #region Constructors

        public TempMonitor()
        {
            // Load plugins
            foreach (string f in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Plugins"), "*.dll"))
            {
                // Any exception here or from GetTypes aborts the constructor and reaches Main,
                // which logs it with loader details.
                Assembly asm = Assembly.LoadFile(f);
                foreach (Type t in asm.GetTypes())
                {
                    // Types match by interface name only, so the cast below needs this exact
                    // interface, and CreateInstance needs a public parameterless constructor.
                    if (t.GetInterface("ITempMonitorPlugin") != null)
                    {
                        ITempMonitorPlugin instance = (ITempMonitorPlugin)Activator.CreateInstance(t);
                        if (instance.Initialize()) this.plugins.Add(instance);
                    }
                }
            }

            // Without the event source (no admin rights to create it) the entry is dropped, and the
            // reading still runs.
            try
            {
                EventLog.WriteEntry("SyroVio-TempMon", $"Loaded {this.plugins.Count} plugins.");
            }
            catch (Exception ex) when (ex is SecurityException || ex is UnauthorizedAccessException) { }
        }
        #endregion

        #region Methods

        public bool ReadTemperature()
        {
            double currentTemperature = TEMPer.TEMPerInterface.ReadTemperature();
            if (currentTemperature != double.MinValue)
            {
                // This is a good reading
                this.plugins.ForEach(p =>
                {
                    try
                    {
                        p.TemperatureRead(currentTemperature);
                    }
                    catch (Exception ex)
                    {
                        EventLog.WriteEntry("SyroVio-TempMon", $"There was a problem executing plugin {p.PluginName} in TemperatureRead(...):\r\n{ex}");
                    }
                });
            }
            else
            {
                // This is a bad reading
                this.plugins.ForEach(p =>
                {
                    try
                    {
                        p.TemperatureError();
                    }
                    catch (Exception ex)
                    {
                        EventLog.WriteEntry("SyroVio-TempMon", $"There was a problem executing plugin {p.PluginName} in TemperatureError(...).\r\n{ex}");
                    }
                });
            }
            // True only for a good reading; Main does not use the result.
            return (currentTemperature != double.MinValue);
        }

        #endregion
    }

}
