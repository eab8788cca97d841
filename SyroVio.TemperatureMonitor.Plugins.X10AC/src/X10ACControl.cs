using System;
using System.Diagnostics;
using System.Linq;
using System.Configuration;
using System.Globalization;
using SyroVio.TemperatureMonitor;
using SyroVio.X10;

namespace SyroVio.TemperatureMonitor.Plugins.X10AC {
	public enum ControlAction : int { NoAction, TurnOn, TurnOff };

	/// <summary>
	/// This plugin ensures that the temperature is maintained according to
	/// parameters set in the App.Config file.
	/// </summary>
	public class X10ACControl : ITempMonitorPlugin {
		/// <summary>
		/// Prefix of settings to be stored in the App.config file for this plugin.
		/// </summary>
		private const string SettingPrefix = "Plugins.X10AC.";

		public int FirecrackerCOMPort { get; set; }
		/// <summary>
		/// X10 House Code
		/// </summary>
		public char HouseCode { get; set; }
		/// <summary>
		/// X10 Device Code
		/// </summary>
		public int DeviceCode { get; set; }
		/// <summary>
		/// Once the AC is turned on or off, this number specifies the amount of
		/// time that should pass by before that short cycle is disregarded and
		/// the system is free to turn on or off the	 AC again.
		/// </summary>
		public TimeSpan ShortCycleThreshold { get; set; }
		/// <summary>
		/// Maximum amount of celcius temperature the room should drift from the
		/// ideal temperature before the AC is turned on. Once the ideal temperature
		/// is reached, the AC is always turned off.
		/// </summary>
		public double MaxCelsiusTemperatureDrift { get; set; }
		/// <summary>
		/// Ideal room temperature in celcius.
		/// </summary>
		public double IdealCelsiusTemperature { get; set; }

		public string PluginName {
		  get { return "X10ACControl"; }
		}

		/// <summary>
		/// This function is called when the current temperature is taken.
		/// </summary>
		/// <param name="currentTemperature">Current temperature in Celsius.</param>
		public void TemperatureRead(double currentTemperature) 
		{
			using (X10ACControlEntities entDB = new X10ACControlEntities()) {
				// The timestamp is stored in the sortable "s" format, so the descending string
				// order used below is also chronological order.
				TemperatureControl temp = new TemperatureControl {
					DateTime = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture),
					Temperature = currentTemperature
				};
				// Elapsed time since the last action is measured against this time, which is taken
				// in UTC.
				DateTime currentdt = DateTime.UtcNow;
				// The most recent temperature control action record
				var currentTempControl = (from tempentry in entDB.TemperatureControls
										  where tempentry.ActionPerformed != (int)ControlAction.NoAction
										  orderby tempentry.DateTime descending
										  select tempentry).FirstOrDefault();
				/* If the last temp control action was performed
			   longer than ShortCycleThreshold time ago then it is
			   ok to add another temperature control action. */
				if (currentTempControl == null ||
					(currentdt - DateTime.Parse(currentTempControl.DateTime)) > this.ShortCycleThreshold) {
					// Between the two thresholds the AC is left alone, so it does not toggle
					// around a single set point. For example, with ideal 24 and drift 2, it turns
					// on above 26, turns off below 24, and does nothing from 24 to 26.
					if (temp.Temperature > this.IdealCelsiusTemperature + MaxCelsiusTemperatureDrift) {
						// The port is opened for each command and disposed right after, so it is
						// not held between readings.
						using (Firecracker firecracker = new Firecracker(FirecrackerCOMPort))
							firecracker.SendCommand(HouseCode, DeviceCode, Firecracker.Commands.On);
						temp.ActionPerformed = (int)ControlAction.TurnOn;
					} else if (currentTemperature < IdealCelsiusTemperature) {
						using (Firecracker firecracker = new Firecracker(FirecrackerCOMPort))
							firecracker.SendCommand(HouseCode, DeviceCode, Firecracker.Commands.Off);
						temp.ActionPerformed = (int)ControlAction.TurnOff;
					} else
						temp.ActionPerformed = (int)ControlAction.NoAction;
				} else
					temp.ActionPerformed = (int)ControlAction.NoAction;
				// Every reading is stored, including NoAction rows. Only rows with an action count
				// toward the short cycle check.
				entDB.AddToTemperatureControls(temp);
				entDB.SaveChanges();
			}
		}

		/// <summary>
		/// This function is called in the event of a parsing error in Monitor,
		/// then tell the plugin to do whatever cleanup or reaction is needed.
		/// </summary>
		public void TemperatureError() { }
		
		/// <summary>
		/// This function is called when the plugin is loaded to tell it to initialize.
		/// </summary>
		/// <returns></returns>
		public bool Initialize() {
			// A missing or malformed setting causes the failure to be logged and returns false
			// instead of throwing.
			try {
				FirecrackerCOMPort = Convert.ToInt32(ConfigurationManager.AppSettings[SettingPrefix + "FirecrackerCOMPort"]);
				// Only the first character of the setting is used as the house code.
				HouseCode = ConfigurationManager.AppSettings[SettingPrefix + "HouseCode"][0];
				DeviceCode = Convert.ToInt32(ConfigurationManager.AppSettings[SettingPrefix + "DeviceCode"]);
				// The setting is read as whole minutes. For example, "15" gives a 15 minute
				// threshold.
				ShortCycleThreshold = new TimeSpan (
					0, Convert.ToInt32(ConfigurationManager.AppSettings[SettingPrefix + "ShortCycleThreshold"]), 0);
				MaxCelsiusTemperatureDrift = Convert.ToDouble(ConfigurationManager.AppSettings[SettingPrefix + "MaxCelsiusTemperatureDrift"]);
				IdealCelsiusTemperature = Convert.ToDouble(ConfigurationManager.AppSettings[SettingPrefix + "IdealCelsiusTemperature"]);
			} catch (Exception e) {
				EventLog.WriteEntry("SyroVio-TempMon", "Plugins.X10ACControl: There was a problem initializing the plugin settings.\r\n" + e);
				return false;
			}
			return true;
		}
	}
}
