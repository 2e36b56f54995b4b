using System.Collections.Generic;

namespace CYRINO.CORE.Entities
{
    /// <summary>
    /// Company List DTO.
    /// </summary>
    public class CompanyListEntity
    {
        /// <summary>
        /// Holds one company's ID and display name.
        /// </summary>
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
    }   
}
