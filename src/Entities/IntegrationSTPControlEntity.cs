/*
 * Holds one integration batch submission: the XML file and its payload, the batch and company
 * details, and the API connection used to submit it. It also defines a small company and employee
 * ID pair.
 */
using System;

namespace CYRINO.CORE.Entities
{
    #region IntegrationSTPControlEntity
    public class IntegrationSTPControlEntity
    {
        /// <summary>
        /// The generated XML file name, its full path and the payload text.
        /// </summary>
        public string XMLFileName { get; set; }
        public string XMLFilePathAndName { get; set; }
        public string PayLoad { get; set; }

        /// <summary>
        /// Batch record fields: company and ABN, batch, creation details, pay run, the submit
        /// choice, status, and client and product identifiers.
        /// </summary>
        public string ID { get; set; }
        public string CompanyID { get; set; }
        public string CompanyABN { get; set; }
        public string BatchID { get; set; }
        public DateTime DateCreated { get; set; }
        public string UserCreated { get; set; }
        public string PayRunID { get; set; }
        public bool SubmitPayEvent { get; set; }
        public string Status { get; set; }
        public string ClientID { get; set; }
        public string DSPProductID { get; set; }
        public string LodgementDeclaration { get; set; }

        /// <summary>
        /// API endpoint and credentials, the message type, the record count and the ID of the
        /// submitted message.
        /// </summary>
        public string APIURL { get; set; }
        public string APIUsername { get; set; }
        public string APIPassword { get; set; }
        public string APIMessageType { get; set; }
        public int RecordCount { get; set; }
        public string SubmitMessageID { get; set; }

    }
    #endregion

    #region IntegrationSTPEmployee
    public class IntegrationSTPEmployee
    {
        public string CompanyID { get; set; }
        public string EmployeeID { get; set; }
    }
    #endregion
}
