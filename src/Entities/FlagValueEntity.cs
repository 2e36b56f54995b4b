/*
 * A single flag and its value, both as text.
 */
namespace CYRINO.CORE.Entities
{
	public class FlagValueEntity
	{
		public string Flag { get; set; }
		public string Value { get; set; }		
	}
}
