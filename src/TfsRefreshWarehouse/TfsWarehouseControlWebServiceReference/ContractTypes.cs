namespace TfsRefreshWarehouse.TfsWarehouseControlWebServiceReference {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public enum OnlineStatus {
        /// <remarks/>
        Started,
        
        /// <remarks/>
        Stopping,
        
        /// <remarks/>
        Stopped,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.FlagsAttribute()]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public enum ProcessingStatus {
        /// <remarks/>
        Idle = 1,
        
        /// <remarks/>
        DataChange = 2,
        
        /// <remarks/>
        SchemaChange = 4,
        
        /// <remarks/>
        WaitingForSchemaChange = 8,
        
        /// <remarks/>
        IncrementalAnalysisProcessing = 16,
        
        /// <remarks/>
        FullAnalysisProcessing = 32,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public enum AnalysisDatabaseProcessingType {
        /// <remarks/>
        Full,
        
        /// <remarks/>
        Incremental,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public enum TeamFoundationJobEnabledState {
        /// <remarks/>
        Enabled,
        
        /// <remarks/>
        SchedulesDisabled,
        
        /// <remarks/>
        FullyDisabled,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public enum TeamFoundationServiceHostStatus {
        /// <remarks/>
        Starting,
        
        /// <remarks/>
        Started,
        
        /// <remarks/>
        Stopping,
        
        /// <remarks/>
        Stopped,
        
        /// <remarks/>
        Pausing,
        
        /// <remarks/>
        Paused,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Controller/03")]
    public partial class WarehouseJobRunInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private System.DateTime queueTimeUtcField;
        
        private System.DateTime endTimeUtcField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.DateTime QueueTimeUtc {
            get {
                return this.queueTimeUtcField;
            }
            set {
                this.queueTimeUtcField = value;
                this.RaisePropertyChanged("QueueTimeUtc");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public System.DateTime EndTimeUtc {
            get {
                return this.endTimeUtcField;
            }
            set {
                this.endTimeUtcField = value;
                this.RaisePropertyChanged("EndTimeUtc");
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
    public partial class WarehouseProcessingJobProperties : object, System.ComponentModel.INotifyPropertyChanged {
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
