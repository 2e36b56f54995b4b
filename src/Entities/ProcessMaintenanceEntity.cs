/*
 * A maintenance process code with a frequency in seconds, a start and end time, and an enabled
 * switch.
 */
using System;

namespace CYRINO.CORE.Entities
{
	public class ProcessMaintenanceEntity
	{
		public string Code { get; set; }
		public int FrequencyInSeconds { get; set; }
		public DateTime StartingAt { get; set; }
		public DateTime EndingAt { get; set; }
		public bool Enabled { get; set; }	
	}
}
