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
}
