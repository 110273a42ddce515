using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport;

public enum PrintType
{
	InvalidSection,
	InvalidIcon,
	InvalidTicketTemplate,
	InvalidDefaultTicketTemplate,
	InvalidTargetSection,
	SlaRightsSectionId,
	InvalidSectionPrefixOrSuffix,
	InvalidReopenSection,
	InvalidSectionCustomColumn,
	InvalidSectionCustomColumnValue,
	InvalidTicketType,
	InvalidTicketCustomColumn,
	InvalidTicketCustomColumnsValue,
	InvalidTicketTemplateSla,
	InvalidApproval,
	InvalidTicketStateCustomColumn,
	InvalidTicketStateCustomColumnValue,
	InvalidCustomColumn,
	InvalidCustomColumnUserValue,
	Invalid,
	ValidSection,
	ValidSectionCustomColumn,
	ValidTicketType,
	ValidTicketCustomColumn,
	ValidTicketTemplate,
	ValidIcon,
	ValidTicketStateCustomColumn,
	IncompatibleLanguage,
}
/// <summary>
/// <para xml:lang="en">XSD data type for security levels.</para>
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Serializable()]
public enum STCategory {
    
    /// <remarks/>
    III,
    
    /// <remarks/>
    II,
    
    /// <remarks/>
    I,
}

/// <summary>
/// <para xml:lang="en">XSD data type for classification.</para>
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Serializable()]
public enum STClassification {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Abusive Content")]
    AbusiveContent,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Malicious Code")]
    MaliciousCode,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Information Gathering")]
    InformationGathering,
    
    /// <remarks/>
    Intrusions,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Intrusions Attempts")]
    IntrusionsAttempts,
    
    /// <remarks/>
    Availability,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Information Security")]
    InformationSecurity,
    
    /// <remarks/>
    Fraud,
    
    /// <remarks/>
    Other,
}

/// <summary>
/// <para xml:lang="en">XSD data type for incident reports.</para>
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Serializable()]
public enum STContinuation {
    
    /// <remarks/>
    Initiation,
    
    /// <remarks/>
    Continuation,
}

/// <summary>
/// <para xml:lang="en">XSD data type for personal data.</para>
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Serializable()]
public enum STDegreeProtectionInformation {
    
    /// <remarks/>
    Personal,
    
    /// <remarks/>
    Restricted,
    
    /// <remarks/>
    Unrestricted,
}
/// <summary>
/// <para xml:lang="en">XSD data type for incident reports.</para>
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Serializable()]
public enum STStatus {
    
    /// <remarks/>
    Ongoing,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Under control")]
    Undercontrol,
    
    /// <remarks/>
    Restored,
    
    /// <remarks/>
    Unknown,
}

/// <summary>
/// <para xml:lang="en">XSD data type for incidents.</para>
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Serializable()]
public enum STTypeOfIncident {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI cyber attack")]
    CSIcyberattack,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI malicious code")]
    CSImaliciouscode,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI compromised")]
    CSIcompromised,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI violation")]
    CSIviolation,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI APT")]
    CSIAPT,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("Other CSI")]
    OtherCSI,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI confidentiality")]
    CSIconfidentiality,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI integrity")]
    CSIintegrity,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI availability")]
    CSIavailability,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CSI combination")]
    CSIcombination,
}

/// <summary>
/// <para xml:lang="en">XSD data type for reports.</para>
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Serializable()]
public enum STTypeOfReport {
    
    /// <remarks/>
    Incident,
    
    /// <remarks/>
    Event,
}

/// <summary>
/// <para xml:lang="en">XSD data type for tlp values.</para>
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Serializable()]
public enum STtlp {
    
    /// <remarks/>
    RED,
    
    /// <remarks/>
    AMBER,
    
    /// <remarks/>
    GREEN,
    
    /// <remarks/>
    WHITE,
}
