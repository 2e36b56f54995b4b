namespace CYRINO.CORE.LTLicenceService {
    using System;
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="LTLicenceService", ConfigurationName="LTLicenceService.LicenceSoap")]
    public interface LicenceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="LTLicenceService/LicenceRequest", ReplyAction="*")]
        LicenceRequestResponse LicenceRequest(LicenceRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="LTLicenceService/LicenceRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<LicenceRequestResponse> LicenceRequestAsync(LicenceRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="LTLicenceService/GetFTPIntegrationRules", ReplyAction="*")]
        GetFTPIntegrationRulesResponse GetFTPIntegrationRules(GetFTPIntegrationRulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="LTLicenceService/GetFTPIntegrationRules", ReplyAction="*")]
        System.Threading.Tasks.Task<GetFTPIntegrationRulesResponse> GetFTPIntegrationRulesAsync(GetFTPIntegrationRulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="LTLicenceService/LicenceRequest2018", ReplyAction="*")]
        LicenceRequest2018Response LicenceRequest2018(LicenceRequest2018Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="LTLicenceService/LicenceRequest2018", ReplyAction="*")]
        System.Threading.Tasks.Task<LicenceRequest2018Response> LicenceRequest2018Async(LicenceRequest2018Request request);
    }
}
