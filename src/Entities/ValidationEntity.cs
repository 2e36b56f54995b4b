/*
 * A validity result paired with a message text.
 */
namespace CYRINO.CORE.Entities
{
	public class ValidationEntity
	{
		public bool IsValid { get; set; }
		public string ValidationMessage { get; set; }		
	}
}
