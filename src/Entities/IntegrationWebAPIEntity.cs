/*
 * Holds settings and results for integrations. One class describes a single web API call with its
 * request, authorisation, tax integration settings and response. A second lists integration rules
 * as caption, type and value text, and a third describes an integration setup with its paths and
 * active flag. The classes hold no references to each other and share only ID-like strings such as
 * RuleCode, ApplicationName and ProcessSource.
 */
using System;
using System.Collections.Generic;

namespace CYRINO.CORE.Entities
{
    public class IntegrationWebAPIEntity
    {
        public string APIID { get; set; }
        public string ProcessSource { get; set; }
        public string RecordID { get; set; }
        public string IntegrationRuleID { get; set; }
        public string ModuleConfigurationID { get; set; }
        public string RuleCode { get; set; }
        public string APIURL { get; set; }
        /// <summary>
        /// DelayBetweenAPICalls and Timeout are ints that default to 0 when unset; this class does
        /// not fix their unit.
        /// </summary>
        public int DelayBetweenAPICalls { get; set; }
        public string RequestMethod { get; set; }
        public string RequestBody { get; set; }
        public string RequestBodyContentType { get; set; }
        public string HeaderAuthorisation { get; set; }
        public string Response { get; set; }
        public string ResponseContent { get; set; }
        
        public string SecureCardPIN { get; set; }

        public int Timeout { get; set; }

        /// <summary>
        /// AuthorisationMethod is a free-text selector, and the five Authorization values that
        /// follow are plain strings held alongside it.
        /// </summary>
        public string AuthorisationMethod { get; set; }
        public string AuthorizationConsumerKey { get; set; }
        public string AuthorizationConsumerSecret { get; set; }
        public string AuthorizationAccessToken { get; set; }
        public string AuthorizationTokenSecret { get; set; }
        public string AuthorizationRealm { get; set; }

        /// <summary>
        /// The tax integration Enabled settings are strings, not bools, so testing one means
        /// comparing text rather than reading a flag.
        /// </summary>
        public string TaxIntegration_SDC_Enabled { get; set; }
        public string TaxIntegration_ESDC_APIURL { get; set; }
        public string TaxIntegration_ESDC_Enabled { get; set; }
        public string TaxIntegration_ESDC_SecureCardPIN { get; set; }

        public string TaxIntegration_VSDC_APIURL { get; set; }
        public string TaxIntegration_VSDC_CertificateSerialNumber { get; set; }

        public string TaxIntegration_VSDC_Enabled { get; set; }

        /// <summary>
        /// Both lists start null, so check or assign them before use.
        /// </summary>
        public List<FlagValueEntity> RequestHeaders { get; set; }
        public List<FlagValueEntity> RequestParameters { get; set; }


    }

    public class IntegrationRulesListEntity
    {

        public string ID { get; set; }
        public string IntegrationID { get; set; }
        public string ApplicationName { get; set; }
        public string RuleCode { get; set; }
        public string RuleDescription { get; set; }
        public string ValueCaption { get; set; }
        /// <summary>
        /// ValueType and Value are both strings, so a rule's value is kept as text whatever type it
        /// names.
        /// </summary>
        public string ValueType { get; set; }
        public string Value { get; set; }

    }

    public class IntegrationSetupEntity
    {
        public string ID { get; set; }
        public string CompanyID { get; set; }
        public string ApplicationName { get; set; }
        public string IntegrationCode { get; set; }
        public string InterfaceType { get; set; }
        public string ModuleGroup { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        public string AttachmentPath { get; set; }
        public string ApplicationStatupPath { get; set; }
        public string TemplatePath { get; set; }
        public string ProcessSource { get; set; }
    }
}
