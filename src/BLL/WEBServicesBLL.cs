using System;
using System.ServiceModel;
using CYRINO.CORE.LTLicenceService;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// Calls to the licence web service. The endpoint address comes from the
    /// system.serviceModel client configuration of the calling application.
    /// </summary>
    public class WEBServicesBLL
    {
        /// <summary>
        /// Returns the rules as the JSON text of a List of IntegrationRulesListEntity. A service
        /// fault is thrown to the caller.
        /// </summary>
        public static string GetFTPIntegrationRules(string companyID, string companyName, string integrationCode)
        {
            LicenceSoapClient client = new LicenceSoapClient();
            try
            {
                return client.GetFTPIntegrationRules(companyID, companyName, integrationCode);
            }
            catch (FaultException ex)
            {
                // Mono cannot serialise a FaultException (GetObjectData is not implemented), so
                // BaseDAL.LogMessage(ex) would throw: the fault's text goes on in a plain exception.
                throw new Exception(ex.Message);
            }
            finally
            {
                client.Abort();
            }
        }
    }
}
