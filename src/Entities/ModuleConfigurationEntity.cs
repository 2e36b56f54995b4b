/*
 * Pairs a company's rule code, description and value with a module flag, the flag's description
 * and module value, and an integer ProcessOrder.
 */
namespace CYRINO.CORE.Entities
{
	#region ModuleConfigurationEntity
	/// <summary>
	/// Used by the System -> Maintenance -> Application Values
	/// </summary>
	public class ModuleConfigurationEntity
	{
		public string CompanyID { get; set; }
		public string RuleCode { get; set; }
		public string RuleDescription { get; set; }
		public string RuleValue { get; set; }
		public string ModuleFlag { get; set; }
		public string ModuleFlagDescription { get; set; }
		public string ModuleValue { get; set; }
		public int ProcessOrder { get; set; }
	}
	#endregion
}
