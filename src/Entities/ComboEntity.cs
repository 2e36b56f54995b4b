/*
 * An ID and description pair. There is no parameterless constructor, so both values are supplied
 * at creation.
 */
namespace CYRINO.CORE.Entities
{
    public class ComboEntity
    {
        public string ID { get; set; }
        public string DESCRIPTION { get; set; }

        public ComboEntity(string code, string description)
        {
            this.ID = code;
            this.DESCRIPTION = description;
        }
    }
}
