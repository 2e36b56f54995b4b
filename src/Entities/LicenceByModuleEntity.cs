/*
 * Reports a licence check result for each module group, with validity flags, an expiry and a
 * message. It also holds a user count record for each module.
 */
using System;

namespace CYRINO.CORE.Entities
{
    public class LicenceByModuleEntity
    {
        public string ModuleGroup { get; set; }
        public bool CodeIsValid { get; set; }
        public bool POSUserCountExceeded { get; set; }
        public double ExpiresIn { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string LicenceCheckMessage { get; set; }
    }

    public class ModuleUserCountEntity
    {
        public string Module { get; set; }
        public int UserCount { get; set; }
    }
}
