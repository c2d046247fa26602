namespace TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference {
    using System.Xml.Serialization;
    using System;
    
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", ConfigurationName="WS.WarehouseControlWebServiceSoap")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface WarehouseControlWebServiceSoap {
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/TakeWa" +
            "rehouseProcessingOffline", ReplyAction="*")]
        OnlineStatus TakeWarehouseProcessingOffline();
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/BringWa" +
            "rehouseProcessingOnline", ReplyAction="*")]
        OnlineStatus BringWarehouseProcessingOnline();
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/TakeAn" +
            "alysisProcessingOffline", ReplyAction="*")]
        OnlineStatus TakeAnalysisProcessingOffline();
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/BringAn" +
            "alysisProcessingOnline", ReplyAction="*")]
        OnlineStatus BringAnalysisProcessingOnline();
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/Change" +
            "Setting", ReplyAction="*")]
        string ChangeSetting(string settingId, string newValue);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WarehouseJobBase))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/GetSet" +
            "tings", ReplyAction="*")]
        WarehouseSettings GetSettings();
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WarehouseJobBase))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/Proce" +
            "ssWarehouse", ReplyAction="*")]
        bool ProcessWarehouse(string collectionName, string jobName);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WarehouseJobBase))]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/Proce" +
            "ssAnalysisDatabase", ReplyAction="*")]
        bool ProcessAnalysisDatabase(AnalysisDatabaseProcessingType processingType);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/GetPro" +
            "cessingStatus", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WarehouseJobBase))]
        GetProcessingStatusResponse GetProcessingStatus(GetProcessingStatusRequest request);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WarehouseJobBase))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/SetWa" +
            "rehouseJobEnabledState", ReplyAction="*")]
        bool SetWarehouseJobEnabledState(string collectionName, string jobName, TeamFoundationJobEnabledState state);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WarehouseJobBase))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/SetAn" +
            "alysisJobEnabledState", ReplyAction="*")]
        bool SetAnalysisJobEnabledState(TeamFoundationJobEnabledState state);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/GetJob" +
            "Properties", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WarehouseJobBase))]
        GetJobPropertiesResponse GetJobProperties(GetJobPropertiesRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WarehouseJobBase))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/Proce" +
            "ssDefaultDimensionsForExpandedCapacity", ReplyAction="*")]
        bool ProcessDefaultDimensionsForExpandedCapacity();
    }
}
