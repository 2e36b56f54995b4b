/*
 * Describes one email setup option: two script strings, a template ID and an IsDefault flag that
 * is false unless set.
 */
namespace CYRINO.CORE.Entities
{
    public class EmailSetupEntity
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public string DataScript { get; set; }
        public string DataExistsScript { get; set; }
        public string DocumentTemplateID { get; set; }
        public bool IsDefault { get; set; }
    }
}
