namespace Mimerex.API.SD.Model.XmlExport
{
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("Report", Namespace="", IsNullable=false)]
    public partial class TReport {
        
        private TDegreeProtectionInformation degreeProtetionInformationField;
        
        private TContactInfo contactInfoField;
        
        private TIncidentDetail incidentDetailField;
        
        private TSystemDetail[] systemDetailField;
        
        private TSystemDetailSource[] systemDetailSourceField;
        
        /// <remarks/>
        public TDegreeProtectionInformation DegreeProtetionInformation {
            get {
                return this.degreeProtetionInformationField;
            }
            set {
                this.degreeProtetionInformationField = value;
            }
        }
        
        /// <remarks/>
        public TContactInfo ContactInfo {
            get {
                return this.contactInfoField;
            }
            set {
                this.contactInfoField = value;
            }
        }
        
        /// <remarks/>
        public TIncidentDetail IncidentDetail {
            get {
                return this.incidentDetailField;
            }
            set {
                this.incidentDetailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SystemDetail")]
        public TSystemDetail[] SystemDetail {
            get {
                return this.systemDetailField;
            }
            set {
                this.systemDetailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SystemDetailSource")]
        public TSystemDetailSource[] SystemDetailSource {
            get {
                return this.systemDetailSourceField;
            }
            set {
                this.systemDetailSourceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("noNamespaceSchemaLocation", Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string NamespaceLocation = "http://www.govcert.cz/schema/hlaseniKBI/hlaseniKBI_1.0.xsd";
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="normalizedString")]
        public string version = "1.0";
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TDegreeProtectionInformation {
        
        private STDegreeProtectionInformation protectionLevelField;
        
        private STtlp tLPField;
        
        private bool tLPFieldSpecified;
        
        /// <remarks/>
        public STDegreeProtectionInformation ProtectionLevel {
            get {
                return this.protectionLevelField;
            }
            set {
                this.protectionLevelField = value;
            }
        }
        
        /// <remarks/>
        public STtlp TLP {
            get {
                return this.tLPField;
            }
            set {
                this.tLPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TLPSpecified {
            get {
                return this.tLPFieldSpecified;
            }
            set {
                this.tLPFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TSystemDetailSource {
        
        private string hostField;
        
        private string portField;
        
        private string protocolField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Protocol {
            get {
                return this.protocolField;
            }
            set {
                this.protocolField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TSystemDetail {
        
        private string hostField;
        
        private string hostFeaturesField;
        
        private STContinuation continuationField;
        
        private string portField;
        
        private string protocolField;
        
        private string oSVersionField;
        
        private string locationInArchitectureField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        /// <remarks/>
        public string HostFeatures {
            get {
                return this.hostFeaturesField;
            }
            set {
                this.hostFeaturesField = value;
            }
        }
        
        /// <remarks/>
        public STContinuation Continuation {
            get {
                return this.continuationField;
            }
            set {
                this.continuationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Protocol {
            get {
                return this.protocolField;
            }
            set {
                this.protocolField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string OSVersion {
            get {
                return this.oSVersionField;
            }
            set {
                this.oSVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string LocationInArchitecture {
            get {
                return this.locationInArchitectureField;
            }
            set {
                this.locationInArchitectureField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TIncidentDetail {
        
        private System.DateTime discoveryDateField;
        
        private System.DateTime incidentOccurrenceDateField;
        
        private bool incidentOccurrenceDateFieldSpecified;
        
        private STCategory categoryField;
        
        private STTypeOfIncident typeOfIncidentField;
        
        private STClassification classificationField;
        
        private bool classificationFieldSpecified;
        
        private STStatus statusField;
        
        private string numberOfAffectedSystemsField;
        
        private string numberOfAffectedUsersField;
        
        private string incidentDescriptionField;
        
        private uint incidentIDField;
        
        private bool incidentIDFieldSpecified;
        
        private STTypeOfReport typeOfReportField;
        
        private string extentOfDamageField;
        
        private string acceptedMeasuresField;
        
        /// <remarks/>
        public System.DateTime DiscoveryDate {
            get {
                return this.discoveryDateField;
            }
            set {
                this.discoveryDateField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime IncidentOccurrenceDate {
            get {
                return this.incidentOccurrenceDateField;
            }
            set {
                this.incidentOccurrenceDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncidentOccurrenceDateSpecified {
            get {
                return this.incidentOccurrenceDateFieldSpecified;
            }
            set {
                this.incidentOccurrenceDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public STCategory Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        /// <remarks/>
        public STTypeOfIncident TypeOfIncident {
            get {
                return this.typeOfIncidentField;
            }
            set {
                this.typeOfIncidentField = value;
            }
        }
        
        /// <remarks/>
        public STClassification Classification {
            get {
                return this.classificationField;
            }
            set {
                this.classificationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClassificationSpecified {
            get {
                return this.classificationFieldSpecified;
            }
            set {
                this.classificationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public STStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string NumberOfAffectedSystems {
            get {
                return this.numberOfAffectedSystemsField;
            }
            set {
                this.numberOfAffectedSystemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string NumberOfAffectedUsers {
            get {
                return this.numberOfAffectedUsersField;
            }
            set {
                this.numberOfAffectedUsersField = value;
            }
        }
        
        /// <remarks/>
        public string IncidentDescription {
            get {
                return this.incidentDescriptionField;
            }
            set {
                this.incidentDescriptionField = value;
            }
        }
        
        /// <remarks/>
        public uint IncidentID {
            get {
                return this.incidentIDField;
            }
            set {
                this.incidentIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncidentIDSpecified {
            get {
                return this.incidentIDFieldSpecified;
            }
            set {
                this.incidentIDFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public STTypeOfReport TypeOfReport {
            get {
                return this.typeOfReportField;
            }
            set {
                this.typeOfReportField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string ExtentOfDamage {
            get {
                return this.extentOfDamageField;
            }
            set {
                this.extentOfDamageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string AcceptedMeasures {
            get {
                return this.acceptedMeasuresField;
            }
            set {
                this.acceptedMeasuresField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TContactInfo {
        
        private string authorityField;
        
        private string emailField;
        
        private string phoneField;
        
        private string personalIDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Authority {
            get {
                return this.authorityField;
            }
            set {
                this.authorityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string PersonalID {
            get {
                return this.personalIDField;
            }
            set {
                this.personalIDField = value;
            }
        }
    }
}
