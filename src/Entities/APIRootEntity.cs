/*
 * Data shapes for API responses: a status flag with a data string, and a lookup response that
 * pairs that root with a list of ID, description and active-flag items.
 */
using System.Collections.Generic;
using System.Linq;

namespace CYRINO.CORE.Entities
{
    public class APIRootEntity
    {
        public bool Status { get; set; }
        public string data { get; set; }
    }

    #region Lookups
    public class APIRootLookupEntity
    {
        public APIRootEntity root { get; set; }
        public List<LookupEntity> Lookup { get; set; }
    }

    public class LookupEntity
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
    }
    #endregion
}
