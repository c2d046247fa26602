namespace TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference {
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03", ConfigurationName="TfsWarehouseControlWebServiceReference.WarehouseControlWebServiceSoap")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface WarehouseControlWebServiceSoap {
        
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/TakeWare" +
            "houseProcessingOffline", ReplyAction="*")]
        TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.OnlineStatus TakeWarehouseProcessingOffline();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/BringWar" +
            "ehouseProcessingOnline", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.OnlineStatus BringWarehouseProcessingOnline();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/TakeAnalysis" +
            "ProcessingOffline", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.OnlineStatus TakeAnalysisProcessingOffline();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/BringAnaly" +
            "sisProcessingOnline", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.OnlineStatus BringAnalysisProcessingOnline();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/ChangeSett" +
            "ing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        string ChangeSetting(string settingId, string newValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/GetSettings" +
            "", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.WarehouseJobBase))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.WarehouseSettings GetSettings();
        
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/ProcessWa" +
            "rehouse", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.WarehouseJobBase))]
        bool ProcessWarehouse(string collectionName, string jobName);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.WarehouseJobBase))]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/ProcessAn" +
            "alysisDatabase", ReplyAction="*")]
        bool ProcessAnalysisDatabase(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.AnalysisDatabaseProcessingType processingType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/GetProcess" +
            "ingStatus", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.WarehouseJobBase))]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.GetProcessingStatusResponse GetProcessingStatus(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.GetProcessingStatusRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.WarehouseJobBase))]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/SetWareh" +
            "ouseJobEnabledState", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        bool SetWarehouseJobEnabledState(string collectionName, string jobName, TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.TeamFoundationJobEnabledState state);
        
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/SetAnaly" +
            "sisJobEnabledState", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.WarehouseJobBase))]
        bool SetAnalysisJobEnabledState(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.TeamFoundationJobEnabledState state);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.HostedWarehouseJobGroupOfWarehouseJobExecutionDetails))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.WarehouseJobBase))]
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03/GetJobPro" +
            "perties", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.GetJobPropertiesResponse GetJobProperties(TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference.GetJobPropertiesRequest request);
    }
}
