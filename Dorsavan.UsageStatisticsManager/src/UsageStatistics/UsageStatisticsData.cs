namespace Dorsavan.UsageStatisticsManager.UsageStatistics {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UsageStatisticsData", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    [System.SerializableAttribute()]
    public class UsageStatisticsData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Dorsavan.UsageStatisticsManager.UsageStatistics.PositiveNegativeRule AppRuleField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Dorsavan.UsageStatisticsManager.UsageStatistics.PositiveNegativeRule DomainRuleField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Dorsavan.UsageStatisticsManager.UsageStatistics.PositiveNegativeNeutralRule DomainUserRuleField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime InstallDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InstallIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Dorsavan.UsageStatisticsManager.UsageStatistics.ELicenceStateAdvanced LicenceStateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LogsFromComputersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.TimeSpan RunGuiAverageTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int RunGuiCounterField;
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dorsavan.UsageStatisticsManager.UsageStatistics.PositiveNegativeRule AppRule {
            get {
                return this.AppRuleField;
            }
            set {
                if ((object.ReferenceEquals(this.AppRuleField, value) != true)) {
                    this.AppRuleField = value;
                    this.RaisePropertyChanged("AppRule");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dorsavan.UsageStatisticsManager.UsageStatistics.PositiveNegativeRule DomainRule {
            get {
                return this.DomainRuleField;
            }
            set {
                if ((object.ReferenceEquals(this.DomainRuleField, value) != true)) {
                    this.DomainRuleField = value;
                    this.RaisePropertyChanged("DomainRule");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dorsavan.UsageStatisticsManager.UsageStatistics.PositiveNegativeNeutralRule DomainUserRule {
            get {
                return this.DomainUserRuleField;
            }
            set {
                if ((object.ReferenceEquals(this.DomainUserRuleField, value) != true)) {
                    this.DomainUserRuleField = value;
                    this.RaisePropertyChanged("DomainUserRule");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime InstallDate {
            get {
                return this.InstallDateField;
            }
            set {
                if ((this.InstallDateField.Equals(value) != true)) {
                    this.InstallDateField = value;
                    this.RaisePropertyChanged("InstallDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallId {
            get {
                return this.InstallIdField;
            }
            set {
                if ((object.ReferenceEquals(this.InstallIdField, value) != true)) {
                    this.InstallIdField = value;
                    this.RaisePropertyChanged("InstallId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dorsavan.UsageStatisticsManager.UsageStatistics.ELicenceStateAdvanced LicenceState {
            get {
                return this.LicenceStateField;
            }
            set {
                if ((this.LicenceStateField.Equals(value) != true)) {
                    this.LicenceStateField = value;
                    this.RaisePropertyChanged("LicenceState");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LogsFromComputers {
            get {
                return this.LogsFromComputersField;
            }
            set {
                if ((this.LogsFromComputersField.Equals(value) != true)) {
                    this.LogsFromComputersField = value;
                    this.RaisePropertyChanged("LogsFromComputers");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.TimeSpan RunGuiAverageTime {
            get {
                return this.RunGuiAverageTimeField;
            }
            set {
                if ((this.RunGuiAverageTimeField.Equals(value) != true)) {
                    this.RunGuiAverageTimeField = value;
                    this.RaisePropertyChanged("RunGuiAverageTime");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int RunGuiCounter {
            get {
                return this.RunGuiCounterField;
            }
            set {
                if ((this.RunGuiCounterField.Equals(value) != true)) {
                    this.RunGuiCounterField = value;
                    this.RaisePropertyChanged("RunGuiCounter");
                }
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public UsageStatisticsData()
            : base() {
            this.DomainRule = new PositiveNegativeRule();
            this.AppRule = new PositiveNegativeRule();
            this.DomainUserRule = new PositiveNegativeNeutralRule();
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PositiveNegativeRule", Namespace="http://schemas.datacontract.org/2004/07/UpdateRepositoryModel")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PositiveNegativeNeutralRule))]
    [System.SerializableAttribute()]
    public class PositiveNegativeRule : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int NegativeCountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PositiveCountField;
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int NegativeCount {
            get {
                return this.NegativeCountField;
            }
            set {
                if ((this.NegativeCountField.Equals(value) != true)) {
                    this.NegativeCountField = value;
                    this.RaisePropertyChanged("NegativeCount");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PositiveCount {
            get {
                return this.PositiveCountField;
            }
            set {
                if ((this.PositiveCountField.Equals(value) != true)) {
                    this.PositiveCountField = value;
                    this.RaisePropertyChanged("PositiveCount");
                }
            }
        }

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
