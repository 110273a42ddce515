/*
 * Represents a person with contact details, organization, manager and deputy references given by
 * ID, and status flags. Disabled, HiddenInMenus and Shared are plain bools, so they read false
 * when unset. Deleted is a nullable DateTimeOffset, where null means no value.
 */
using Mimerex.API.Data.Representations.ITSM;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class Person : QueryModelBase
{
    [DataMember(Name = nameof(PersonRepresentation.Deleted))]
    public virtual DateTimeOffset? Deleted { get; set; }
    [DataMember(Name = nameof(PersonRepresentation.Department))]
    public virtual string? Department { get; set; }
    /// <summary>
    /// DeputyPersonId and ManagerPersonId hold integer person IDs rather than nested objects; null
    /// means none is set.
    /// </summary>
    [DataMember(Name = nameof(PersonRepresentation.DeputyPersonId))]
    public virtual int? DeputyPersonId { get; set; }
    [DataMember(Name = nameof(PersonRepresentation.Disabled))]
    public virtual bool Disabled { get; set; }
    [DataMember(Name = "E_x002D_mail")]
    public virtual string? Email { get; set; }
    [DataMember(Name = "E_x002D_mail_x0020_2")]
    public virtual string? EMail2 { get; set; }
    [DataMember(Name = "Hidden_x0020_in_x0020_menus")]
    public virtual bool HiddenInMenus { get; set; }
    [DataMember(Name = nameof(PersonRepresentation.ManagerPersonId))]
    public virtual int? ManagerPersonId { get; set; }
    [DataMember(Name = "Mobile_x0020_phone")]
    public virtual string? MobilePhone { get; set; }
    /// <summary>
    /// Spaces are encoded as _x0020_, so this is the encoded form of "Name and Surname".
    /// </summary>
    [DataMember(Name = "Name_x0020_and_x0020_Surname")]
    public virtual string? NameAndSurname { get; set; }
    [DataMember(Name = nameof(PersonRepresentation.Office))]
    public virtual string? Office { get; set; }
    [DataMember(Name = nameof(PersonRepresentation.OrganizationId))]
    public virtual int? OrganizationId { get; set; }
    [DataMember(Name = "Other_x0020_contacts")]
    public virtual string? OtherContacts { get; set; }
    [DataMember(Name = "Personal_x0020_number")]
    public virtual string? PersonalNumber { get; set; }
    [DataMember(Name = nameof(PersonRepresentation.Position))]
    public virtual string? Position { get; set; }
    /// <summary>
    /// PreferredLanguage and TimeZone are free strings; this model does not parse or validate them.
    /// </summary>
    [DataMember(Name = "Preferred_x0020_language")]
    public virtual string? PreferredLanguage { get; set; }
    [DataMember(Name = nameof(PersonRepresentation.Shared))]
    public virtual bool Shared { get; set; }
    [DataMember(Name = "Time_x0020_zone")]
    public virtual string? TimeZone { get; set; }
    [DataMember(Name = "Work_x0020_phone")]
    public virtual string? WorkPhone { get; set; }
    [DataMember(Name = "Work_x0020_phone_x0020_2")]
    public virtual string? WorkPhone2 { get; set; }
    /// <summary>
    /// AdminUrl and Url are taken as given from the representation's member names and are not built
    /// or checked here.
    /// </summary>
    [DataMember(Name = nameof(PersonRepresentation.AdminUrl))]
    public virtual string? AdminUrl { get; set; }
    [DataMember(Name = nameof(PersonRepresentation.Url))]
    public virtual string? Url { get; set; }
}
