namespace TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public partial class WarehouseControlRequestHeader : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool isVerboseOutputField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        public WarehouseControlRequestHeader() {
            this.isVerboseOutputField = true;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsVerboseOutput {
            get {
                return this.isVerboseOutputField;
            }
            set {
                this.isVerboseOutputField = value;
                this.RaisePropertyChanged("IsVerboseOutput");
            }
        }
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
                this.RaisePropertyChanged("AnyAttr");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
namespace TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference {
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetProcessingStatus", WrapperNamespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class GetProcessingStatusRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
        public WarehouseControlRequestHeader WarehouseControlRequestHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", Order=0)]
        public string serviceHostName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", Order=1)]
        public string jobName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", Order=2)]
        public bool includeOnlineHostsOnly;
        
        public GetProcessingStatusRequest() {
        }
        
        public GetProcessingStatusRequest(WarehouseControlRequestHeader WarehouseControlRequestHeader, string serviceHostName, string jobName, bool includeOnlineHostsOnly) {
            this.WarehouseControlRequestHeader = WarehouseControlRequestHeader;
            this.serviceHostName = serviceHostName;
            this.jobName = jobName;
            this.includeOnlineHostsOnly = includeOnlineHostsOnly;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetProcessingStatusResponse", WrapperNamespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class GetProcessingStatusResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public WarehouseProcessingStatusDetails WarehouseProcessingStatus;
        
        public GetProcessingStatusResponse() {
        }
        
        public GetProcessingStatusResponse(WarehouseProcessingStatusDetails WarehouseProcessingStatus) {
            this.WarehouseProcessingStatus = WarehouseProcessingStatus;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetJobProperties", WrapperNamespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class GetJobPropertiesRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
        public WarehouseControlRequestHeader WarehouseControlRequestHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", Order=0)]
        public string serviceHostName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", Order=1)]
        public string jobName;
        
        public GetJobPropertiesRequest() {
        }
        
        public GetJobPropertiesRequest(WarehouseControlRequestHeader WarehouseControlRequestHeader, string serviceHostName, string jobName) {
            this.WarehouseControlRequestHeader = WarehouseControlRequestHeader;
            this.serviceHostName = serviceHostName;
            this.jobName = jobName;
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetJobPropertiesResponse", WrapperNamespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class GetJobPropertiesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", Order=0)]
        public WarehouseProcessingJobProperties GetJobPropertiesResult;
        
        public GetJobPropertiesResponse() {
        }
        
        public GetJobPropertiesResponse(WarehouseProcessingJobProperties GetJobPropertiesResult) {
            this.GetJobPropertiesResult = GetJobPropertiesResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WarehouseControlWebServiceSoapClient : System.ServiceModel.ClientBase<WarehouseControlWebServiceSoap>, WarehouseControlWebServiceSoap {
        
        public WarehouseControlWebServiceSoapClient() {
        }
        
        public WarehouseControlWebServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WarehouseControlWebServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WarehouseControlWebServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WarehouseControlWebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public OnlineStatus TakeWarehouseProcessingOffline() {
            return base.Channel.TakeWarehouseProcessingOffline();
        }
        
        public OnlineStatus BringWarehouseProcessingOnline() {
            return base.Channel.BringWarehouseProcessingOnline();
        }
        
        public OnlineStatus TakeAnalysisProcessingOffline() {
            return base.Channel.TakeAnalysisProcessingOffline();
        }
        
        public OnlineStatus BringAnalysisProcessingOnline() {
            return base.Channel.BringAnalysisProcessingOnline();
        }
        
        public string ChangeSetting(string settingId, string newValue) {
            return base.Channel.ChangeSetting(settingId, newValue);
        }
        
        public WarehouseSettings GetSettings() {
            return base.Channel.GetSettings();
        }
        
        public bool ProcessWarehouse(string collectionName, string jobName) {
            return base.Channel.ProcessWarehouse(collectionName, jobName);
        }
        
        public bool ProcessAnalysisDatabase(AnalysisDatabaseProcessingType processingType) {
            return base.Channel.ProcessAnalysisDatabase(processingType);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessingStatusResponse WarehouseControlWebServiceSoap.GetProcessingStatus(GetProcessingStatusRequest request) {
            return base.Channel.GetProcessingStatus(request);
        }
        
        public WarehouseProcessingStatusDetails GetProcessingStatus(WarehouseControlRequestHeader WarehouseControlRequestHeader, string serviceHostName, string jobName, bool includeOnlineHostsOnly) {
            GetProcessingStatusRequest inValue = new GetProcessingStatusRequest();
            inValue.WarehouseControlRequestHeader = WarehouseControlRequestHeader;
            inValue.serviceHostName = serviceHostName;
            inValue.jobName = jobName;
            inValue.includeOnlineHostsOnly = includeOnlineHostsOnly;
            GetProcessingStatusResponse retVal = ((WarehouseControlWebServiceSoap)(this)).GetProcessingStatus(inValue);
            return retVal.WarehouseProcessingStatus;
        }
        
        public bool SetWarehouseJobEnabledState(string collectionName, string jobName, TeamFoundationJobEnabledState state) {
            return base.Channel.SetWarehouseJobEnabledState(collectionName, jobName, state);
        }
        
        public bool SetAnalysisJobEnabledState(TeamFoundationJobEnabledState state) {
            return base.Channel.SetAnalysisJobEnabledState(state);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetJobPropertiesResponse WarehouseControlWebServiceSoap.GetJobProperties(GetJobPropertiesRequest request) {
            return base.Channel.GetJobProperties(request);
        }
        
        public WarehouseProcessingJobProperties GetJobProperties(WarehouseControlRequestHeader WarehouseControlRequestHeader, string serviceHostName, string jobName) {
            GetJobPropertiesRequest inValue = new GetJobPropertiesRequest();
            inValue.WarehouseControlRequestHeader = WarehouseControlRequestHeader;
            inValue.serviceHostName = serviceHostName;
            inValue.jobName = jobName;
            GetJobPropertiesResponse retVal = ((WarehouseControlWebServiceSoap)(this)).GetJobProperties(inValue);
            return retVal.GetJobPropertiesResult;
        }
        
        public bool ProcessDefaultDimensionsForExpandedCapacity() {
            return base.Channel.ProcessDefaultDimensionsForExpandedCapacity();
        }
    }
}
