/*
 * Drives the temperature monitor end to end. The first test calls TempMonitor in the test process
 * and counts rows through X10ACControlEntities. The others run TemperatureMonitor.exe in a
 * Cm17aPort folder, read the newest row's action straight from its SQLite file, and compare the
 * logged X10 frames.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using SyroVio.TemperatureMonitor;
using SyroVio.TemperatureMonitor.Plugins.X10AC;
using Xunit;

namespace SyroVio.Tests
{
    public class TemperatureMonitorTests
    {
        private const string OnFrame = "1101010110101010011000000000000010101101";
        private const string OffFrame = "1101010110101010011000000010000010101101";

        /// <summary>
        /// Counts through the plugin's own context, so it uses the same config-named database,
        /// whose table is created first if it is missing.
        /// </summary>
        private static int StoredReadings()
        {
            using (var entities = new X10ACControlEntities())
                return entities.TemperatureControls.Count();
        }

        [Fact]
        public void ReadingReachesX10ACControlThroughTempMonitor()
        {
            // The test's config is the host's App.config, and Plugins/ holds the real plugin.
            int before = StoredReadings();
            Environment.SetEnvironmentVariable("TEMPER_CELSIUS", "25");
            // With 25 set, the call must succeed and add exactly one row; comparing against the
            // earlier count means existing rows don't matter.
            Assert.True(new TempMonitor().ReadTemperature());
            Assert.Equal(before + 1, StoredReadings());

            // With the variable cleared, the reading is double.MinValue, so the call must fail and
            // the count must stay at before + 1.
            Environment.SetEnvironmentVariable("TEMPER_CELSIUS", null);
            Assert.False(new TempMonitor().ReadTemperature());
            Assert.Equal(before + 1, StoredReadings());
        }

        /// <summary>
        /// Returns the action of the newest stored row, after setting every row's time to the given
        /// hours ago.
        /// </summary>
        private static ControlAction LastAction(Cm17aPort port, int hoursBack = 0)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(port.Folder, "X10ACControl.db")))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                if (hoursBack > 0)
                {
                    // Sets every row's time, not just the newest, in the sortable "s" UTC form;
                    // this changes the times that the next run finds.
                    command.CommandText = "UPDATE TemperatureControls SET DateTime = @time";
                    command.Parameters.AddWithValue("@time", DateTime.UtcNow.AddHours(-hoursBack).ToString("s", CultureInfo.InvariantCulture));
                    command.ExecuteNonQuery();
                }
                command.CommandText = "SELECT ActionPerformed FROM TemperatureControls ORDER BY Id DESC LIMIT 1";
                return (ControlAction)Convert.ToInt32(command.ExecuteScalar());
            }
        }

        [Fact]
        public void FirstRunWithoutRightsToCreateTheEventSourceStillStoresTheReading()
        {
            using (var port = new Cm17aPort())
            {
                // Run asserts exit code 0, so the program must finish despite the read-only event
                // log store, and 27.5 must still be stored as TurnOn.
                port.Run("TemperatureMonitor.exe", "", "27.5", withoutAdminRights: true);
                Assert.Equal(ControlAction.TurnOn, LastAction(port));
            }
        }

        [Fact]
        public void X10ACControlKeepsTheDeadBandAndTheShortCycleThreshold()
        {
            // Ideal 24, drift 2 and 15 minutes, from App.config.
            using (var port = new Cm17aPort())
            {
                port.Run("TemperatureMonitor.exe", "", "27.5");
                Assert.Equal(ControlAction.TurnOn, LastAction(port));
                // A reading of 20 right after turning on must be left alone; hoursBack 1 then ages
                // the rows beyond the 15 minutes.
                port.Run("TemperatureMonitor.exe", "", "20");
                Assert.Equal(ControlAction.NoAction, LastAction(port, hoursBack: 1));
                // 25 lies within the drift of 2 around 24, so nothing is done; 20 then turns the
                // unit off.
                port.Run("TemperatureMonitor.exe", "", "25");
                Assert.Equal(ControlAction.NoAction, LastAction(port));
                port.Run("TemperatureMonitor.exe", "", "20");
                Assert.Equal(ControlAction.TurnOff, LastAction(port));
                // Only two frames are logged, so the NoAction runs send nothing.
                Assert.Equal(new[] { OnFrame, OffFrame }, port.Frames());
            }
        }
    }
}
