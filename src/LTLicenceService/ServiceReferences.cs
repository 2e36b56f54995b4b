namespace CYRINO.CORE.LTLicenceService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LicenceRequestRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LicenceRequest", Namespace="LTLicenceService", Order=0)]
        public CYRINO.CORE.LTLicenceService.LicenceRequestRequestBody Body;
        
        public LicenceRequestRequest() {
        }
        
        public LicenceRequestRequest(CYRINO.CORE.LTLicenceService.LicenceRequestRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="LTLicenceService")]
    public class LicenceRequestRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string companyName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string serverName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string databaseName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public System.DateTime expiryDate;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int users;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public int employees;
        
        public LicenceRequestRequestBody() {
        }
        
        public LicenceRequestRequestBody(string companyName, string serverName, string databaseName, System.DateTime expiryDate, int users, int employees) {
            this.companyName = companyName;
            this.serverName = serverName;
            this.databaseName = databaseName;
            this.expiryDate = expiryDate;
            this.users = users;
            this.employees = employees;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LicenceRequestResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LicenceRequestResponse", Namespace="LTLicenceService", Order=0)]
        public CYRINO.CORE.LTLicenceService.LicenceRequestResponseBody Body;
        
        public LicenceRequestResponse() {
        }
        
        public LicenceRequestResponse(CYRINO.CORE.LTLicenceService.LicenceRequestResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="LTLicenceService")]
    public class LicenceRequestResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string LicenceRequestResult;
        
        public LicenceRequestResponseBody() {
        }
        
        public LicenceRequestResponseBody(string LicenceRequestResult) {
            this.LicenceRequestResult = LicenceRequestResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetFTPIntegrationRulesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetFTPIntegrationRules", Namespace="LTLicenceService", Order=0)]
        public CYRINO.CORE.LTLicenceService.GetFTPIntegrationRulesRequestBody Body;
        
        public GetFTPIntegrationRulesRequest() {
        }
        
        public GetFTPIntegrationRulesRequest(CYRINO.CORE.LTLicenceService.GetFTPIntegrationRulesRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="LTLicenceService")]
    public class GetFTPIntegrationRulesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string companyID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string companyName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string integrationCode;
        
        public GetFTPIntegrationRulesRequestBody() {
        }
        
        public GetFTPIntegrationRulesRequestBody(string companyID, string companyName, string integrationCode) {
            this.companyID = companyID;
            this.companyName = companyName;
            this.integrationCode = integrationCode;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetFTPIntegrationRulesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetFTPIntegrationRulesResponse", Namespace="LTLicenceService", Order=0)]
        public CYRINO.CORE.LTLicenceService.GetFTPIntegrationRulesResponseBody Body;
        
        public GetFTPIntegrationRulesResponse() {
        }
        
        public GetFTPIntegrationRulesResponse(CYRINO.CORE.LTLicenceService.GetFTPIntegrationRulesResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="LTLicenceService")]
    public class GetFTPIntegrationRulesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetFTPIntegrationRulesResult;
        
        public GetFTPIntegrationRulesResponseBody() {
        }
        
        public GetFTPIntegrationRulesResponseBody(string GetFTPIntegrationRulesResult) {
            this.GetFTPIntegrationRulesResult = GetFTPIntegrationRulesResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LicenceRequest2018Request {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LicenceRequest2018", Namespace="LTLicenceService", Order=0)]
        public CYRINO.CORE.LTLicenceService.LicenceRequest2018RequestBody Body;
        
        public LicenceRequest2018Request() {
        }
        
        public LicenceRequest2018Request(CYRINO.CORE.LTLicenceService.LicenceRequest2018RequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="LTLicenceService")]
    public class LicenceRequest2018RequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string licenceRequest;
        
        public LicenceRequest2018RequestBody() {
        }
        
        public LicenceRequest2018RequestBody(string licenceRequest) {
            this.licenceRequest = licenceRequest;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LicenceRequest2018Response {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LicenceRequest2018Response", Namespace="LTLicenceService", Order=0)]
        public CYRINO.CORE.LTLicenceService.LicenceRequest2018ResponseBody Body;
        
        public LicenceRequest2018Response() {
        }
        
        public LicenceRequest2018Response(CYRINO.CORE.LTLicenceService.LicenceRequest2018ResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="LTLicenceService")]
    public class LicenceRequest2018ResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string LicenceRequest2018Result;
        
        public LicenceRequest2018ResponseBody() {
        }
        
        public LicenceRequest2018ResponseBody(string LicenceRequest2018Result) {
            this.LicenceRequest2018Result = LicenceRequest2018Result;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface LicenceSoapChannel : CYRINO.CORE.LTLicenceService.LicenceSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class LicenceSoapClient : System.ServiceModel.ClientBase<CYRINO.CORE.LTLicenceService.LicenceSoap>, CYRINO.CORE.LTLicenceService.LicenceSoap {
        
        public LicenceSoapClient() {
        }
        
        LicenceRequestResponse LicenceSoap.LicenceRequest(LicenceRequestRequest request) {
            return base.Channel.LicenceRequest(request);
        }
        
        System.Threading.Tasks.Task<LicenceRequestResponse> LicenceSoap.LicenceRequestAsync(LicenceRequestRequest request) {
            return base.Channel.LicenceRequestAsync(request);
        }
        
        GetFTPIntegrationRulesResponse LicenceSoap.GetFTPIntegrationRules(GetFTPIntegrationRulesRequest request) {
            return base.Channel.GetFTPIntegrationRules(request);
        }
        
        public string GetFTPIntegrationRules(string companyID, string companyName, string integrationCode) {
            GetFTPIntegrationRulesRequest inValue = new GetFTPIntegrationRulesRequest();
            inValue.Body = new GetFTPIntegrationRulesRequestBody(companyID, companyName, integrationCode);
            GetFTPIntegrationRulesResponse retVal = ((LicenceSoap)(this)).GetFTPIntegrationRules(inValue);
            return retVal.Body.GetFTPIntegrationRulesResult;
        }
        
        System.Threading.Tasks.Task<GetFTPIntegrationRulesResponse> LicenceSoap.GetFTPIntegrationRulesAsync(GetFTPIntegrationRulesRequest request) {
            return base.Channel.GetFTPIntegrationRulesAsync(request);
        }
        
        LicenceRequest2018Response LicenceSoap.LicenceRequest2018(LicenceRequest2018Request request) {
            return base.Channel.LicenceRequest2018(request);
        }
        
        System.Threading.Tasks.Task<LicenceRequest2018Response> LicenceSoap.LicenceRequest2018Async(LicenceRequest2018Request request) {
            return base.Channel.LicenceRequest2018Async(request);
        }
    }
}
