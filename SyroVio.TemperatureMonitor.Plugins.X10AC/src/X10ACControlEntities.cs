using System.Configuration;
using Microsoft.EntityFrameworkCore;

namespace SyroVio.TemperatureMonitor.Plugins.X10AC {
	/// <summary>
	/// One stored reading and the action taken for it.
	/// </summary>
	public class TemperatureControl {
		public int Id { get; set; }
		public string DateTime { get; set; }
		public double Temperature { get; set; }
		public int ActionPerformed { get; set; }
	}

	/// <summary>
	/// The plugin's database, found by the connection string X10ACControlEntities in the host's
	/// config file; its table is created where the database has none.
	/// </summary>
	public class X10ACControlEntities : DbContext {
		public X10ACControlEntities() {
			Database.EnsureCreated();
		}

		public DbSet<TemperatureControl> TemperatureControls { get; set; }

		public void AddToTemperatureControls(TemperatureControl temperatureControl) {
			TemperatureControls.Add(temperatureControl);
		}

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
			optionsBuilder.UseSqlite(ConfigurationManager.ConnectionStrings["X10ACControlEntities"].ConnectionString);
		}
	}
}
