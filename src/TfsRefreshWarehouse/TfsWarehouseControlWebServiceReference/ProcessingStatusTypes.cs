namespace TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference {
    using System.Xml.Serialization;
    
    
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(HostedWarehouseJobGroupStatus))]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public partial class HostedWarehouseJobGroupOfWarehouseJobExecutionDetails : object, System.ComponentModel.INotifyPropertyChanged {
        
        private WarehouseJobExecutionDetails[] jobsField;
        
        private string nameField;
        
        private System.Guid idField;
        
        private bool idFieldSpecified;
        
        private TeamFoundationServiceHostStatus statusField;
        
        private string statusReasonField;
        
        public HostedWarehouseJobGroupOfWarehouseJobExecutionDetails() {
            this.statusField = TeamFoundationServiceHostStatus.Started;
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Job")]
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public WarehouseJobExecutionDetails[] Jobs {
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
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public partial class HostedWarehouseJobGroupStatus : HostedWarehouseJobGroupOfWarehouseJobExecutionDetails {
        
        private ProcessingStatus jobProcessingStatusField;
        
        private int jobsRunningField;
        
        private int jobsQueuedField;
        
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int JobsRunning {
            get {
                return this.jobsRunningField;
            }
            set {
                this.jobsRunningField = value;
                this.RaisePropertyChanged("JobsRunning");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int JobsQueued {
            get {
                return this.jobsQueuedField;
            }
            set {
                this.jobsQueuedField = value;
                this.RaisePropertyChanged("JobsQueued");
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public partial class WarehouseProcessingStatusDetails : object, System.ComponentModel.INotifyPropertyChanged {
        
        private System.DateTime requestTimeUtcField;
        
        private OnlineStatus warehouseProcessingOnlineStatusField;
        
        private OnlineStatus analysisProcessingOnlineStatusField;
        
        private ProcessingStatus jobProcessingStatusField;
        
        private int jobsRunningField;
        
        private int jobsQueuedField;
        
        private HostedWarehouseJobGroupStatus instanceField;
        
        private HostedWarehouseJobGroupStatus[] collectionsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.DateTime RequestTimeUtc {
            get {
                return this.requestTimeUtcField;
            }
            set {
                this.requestTimeUtcField = value;
                this.RaisePropertyChanged("RequestTimeUtc");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public OnlineStatus WarehouseProcessingOnlineStatus {
            get {
                return this.warehouseProcessingOnlineStatusField;
            }
            set {
                this.warehouseProcessingOnlineStatusField = value;
                this.RaisePropertyChanged("WarehouseProcessingOnlineStatus");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public OnlineStatus AnalysisProcessingOnlineStatus {
            get {
                return this.analysisProcessingOnlineStatusField;
            }
            set {
                this.analysisProcessingOnlineStatusField = value;
                this.RaisePropertyChanged("AnalysisProcessingOnlineStatus");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public ProcessingStatus JobProcessingStatus {
            get {
                return this.jobProcessingStatusField;
            }
            set {
                this.jobProcessingStatusField = value;
                this.RaisePropertyChanged("JobProcessingStatus");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int JobsRunning {
            get {
                return this.jobsRunningField;
            }
            set {
                this.jobsRunningField = value;
                this.RaisePropertyChanged("JobsRunning");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int JobsQueued {
            get {
                return this.jobsQueuedField;
            }
            set {
                this.jobsQueuedField = value;
                this.RaisePropertyChanged("JobsQueued");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public HostedWarehouseJobGroupStatus Instance {
            get {
                return this.instanceField;
            }
            set {
                this.instanceField = value;
                this.RaisePropertyChanged("Instance");
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Collection")]
        [System.Xml.Serialization.XmlArrayAttribute(Order=7)]
        public HostedWarehouseJobGroupStatus[] Collections {
            get {
                return this.collectionsField;
            }
            set {
                this.collectionsField = value;
                this.RaisePropertyChanged("Collections");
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
