namespace TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public class WarehouseSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private WarehouseSetting runIntervalSecondsField;
        
        private WarehouseSetting incrementalProcessIntervalSecondsField;
        
        private WarehouseSetting fullProcessIntervalSecondsField;
        
        private WarehouseSetting dailyFullProcessingTimeField;
        
        private WarehouseSetting maxParallelASProcessingCommandsField;
        
        private WarehouseSetting analysisSchemaUpdateWaitSecondsField;
        
        private WarehouseSetting schemaUpdateWaitSecondsField;
        
        private WarehouseSetting dataUpdateWaitSecondsField;
        
        private WarehouseSetting warehouseCommandSqlTimeoutField;
        
        private WarehouseSetting analysisServicesProcessingTimeoutField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public WarehouseSetting RunIntervalSeconds {
            get {
                return this.runIntervalSecondsField;
            }
            set {
                this.runIntervalSecondsField = value;
                this.RaisePropertyChanged("RunIntervalSeconds");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public WarehouseSetting IncrementalProcessIntervalSeconds {
            get {
                return this.incrementalProcessIntervalSecondsField;
            }
            set {
                this.incrementalProcessIntervalSecondsField = value;
                this.RaisePropertyChanged("IncrementalProcessIntervalSeconds");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public WarehouseSetting FullProcessIntervalSeconds {
            get {
                return this.fullProcessIntervalSecondsField;
            }
            set {
                this.fullProcessIntervalSecondsField = value;
                this.RaisePropertyChanged("FullProcessIntervalSeconds");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public WarehouseSetting DailyFullProcessingTime {
            get {
                return this.dailyFullProcessingTimeField;
            }
            set {
                this.dailyFullProcessingTimeField = value;
                this.RaisePropertyChanged("DailyFullProcessingTime");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public WarehouseSetting MaxParallelASProcessingCommands {
            get {
                return this.maxParallelASProcessingCommandsField;
            }
            set {
                this.maxParallelASProcessingCommandsField = value;
                this.RaisePropertyChanged("MaxParallelASProcessingCommands");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public WarehouseSetting AnalysisSchemaUpdateWaitSeconds {
            get {
                return this.analysisSchemaUpdateWaitSecondsField;
            }
            set {
                this.analysisSchemaUpdateWaitSecondsField = value;
                this.RaisePropertyChanged("AnalysisSchemaUpdateWaitSeconds");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public WarehouseSetting SchemaUpdateWaitSeconds {
            get {
                return this.schemaUpdateWaitSecondsField;
            }
            set {
                this.schemaUpdateWaitSecondsField = value;
                this.RaisePropertyChanged("SchemaUpdateWaitSeconds");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public WarehouseSetting DataUpdateWaitSeconds {
            get {
                return this.dataUpdateWaitSecondsField;
            }
            set {
                this.dataUpdateWaitSecondsField = value;
                this.RaisePropertyChanged("DataUpdateWaitSeconds");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public WarehouseSetting WarehouseCommandSqlTimeout {
            get {
                return this.warehouseCommandSqlTimeoutField;
            }
            set {
                this.warehouseCommandSqlTimeoutField = value;
                this.RaisePropertyChanged("WarehouseCommandSqlTimeout");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public WarehouseSetting AnalysisServicesProcessingTimeout {
            get {
                return this.analysisServicesProcessingTimeoutField;
            }
            set {
                this.analysisServicesProcessingTimeoutField = value;
                this.RaisePropertyChanged("AnalysisServicesProcessingTimeout");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public class WarehouseSetting : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string valueField;
        
        private string descriptionField;
        
        private string defaultValueField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
                this.RaisePropertyChanged("Value");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
                this.RaisePropertyChanged("Description");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultValue {
            get {
                return this.defaultValueField;
            }
            set {
                this.defaultValueField = value;
                this.RaisePropertyChanged("DefaultValue");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public class HostedWarehouseJobGroupOfWarehouseJobProperties : object, System.ComponentModel.INotifyPropertyChanged {
        
        private WarehouseJobProperties[] jobsField;
        
        private string nameField;
        
        private System.Guid idField;
        
        private bool idFieldSpecified;
        
        private TeamFoundationServiceHostStatus statusField;
        
        private string statusReasonField;
        
        public HostedWarehouseJobGroupOfWarehouseJobProperties() {
            this.statusField = TeamFoundationServiceHostStatus.Started;
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Job")]
        public WarehouseJobProperties[] Jobs {
            get {
                return this.jobsField;
            }
            set {
                this.jobsField = value;
                this.RaisePropertyChanged("Jobs");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.Guid Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
                this.RaisePropertyChanged("IdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(TeamFoundationServiceHostStatus.Started)]
        public TeamFoundationServiceHostStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
                this.RaisePropertyChanged("Status");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StatusReason {
            get {
                return this.statusReasonField;
            }
            set {
                this.statusReasonField = value;
                this.RaisePropertyChanged("StatusReason");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WarehouseJobProperties))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WarehouseJobExecutionDetails))]
    public abstract class WarehouseJobBase : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string nameField;
        
        private System.Guid jobIdField;
        
        private bool jobIdFieldSpecified;
        
        private string extensionNameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.Guid JobId {
            get {
                return this.jobIdField;
            }
            set {
                this.jobIdField = value;
                this.RaisePropertyChanged("JobId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JobIdSpecified {
            get {
                return this.jobIdFieldSpecified;
            }
            set {
                this.jobIdFieldSpecified = value;
                this.RaisePropertyChanged("JobIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExtensionName {
            get {
                return this.extensionNameField;
            }
            set {
                this.extensionNameField = value;
                this.RaisePropertyChanged("ExtensionName");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public class WarehouseJobProperties : WarehouseJobBase {
        
        private int runIntervalField;
        
        private TeamFoundationJobEnabledState enabledStateField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RunInterval {
            get {
                return this.runIntervalField;
            }
            set {
                this.runIntervalField = value;
                this.RaisePropertyChanged("RunInterval");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TeamFoundationJobEnabledState EnabledState {
            get {
                return this.enabledStateField;
            }
            set {
                this.enabledStateField = value;
                this.RaisePropertyChanged("EnabledState");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public class WarehouseJobExecutionDetails : WarehouseJobBase {
        
        private WarehouseJobRunInfo lastRunField;
        
        private WarehouseJobRunInfo currentRunField;
        
        private WarehouseJobRunInfo nextRunField;
        
        private ProcessingStatus jobProcessingStatusField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public WarehouseJobRunInfo LastRun {
            get {
                return this.lastRunField;
            }
            set {
                this.lastRunField = value;
                this.RaisePropertyChanged("LastRun");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public WarehouseJobRunInfo CurrentRun {
            get {
                return this.currentRunField;
            }
            set {
                this.currentRunField = value;
                this.RaisePropertyChanged("CurrentRun");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public WarehouseJobRunInfo NextRun {
            get {
                return this.nextRunField;
            }
            set {
                this.nextRunField = value;
                this.RaisePropertyChanged("NextRun");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ProcessingStatus JobProcessingStatus {
            get {
                return this.jobProcessingStatusField;
            }
            set {
                this.jobProcessingStatusField = value;
                this.RaisePropertyChanged("JobProcessingStatus");
            }
        }
    }
}
