/*
 * Holds one configuration record: its ID, company, flag, description, value, module and a control
 * type.
 */
namespace CYRINO.CORE.Entities
{
    public class ConfigurationEntity
    {
        public string ID { get; set; }
        public string CompanyID { get; set; }
        public string Flag { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public string Module { get; set; }
        public string ControlType { get; set; }
    }
}
