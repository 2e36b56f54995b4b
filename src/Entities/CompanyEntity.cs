/*
 * Holds company records and login credentials as plain property bags. The list root pairs a result
 * object with the list of companies.
 */
using System.Collections.Generic;

namespace CYRINO.CORE.Entities
{
    public class CompanyListRootEntity
    {
        public APIRootEntity result { get; set; }
        public List<CompanyEntity> CompanyList { get; set; }
    }

    public class CompanyEntity
    {
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
    }



    public class APILoginEntity
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
