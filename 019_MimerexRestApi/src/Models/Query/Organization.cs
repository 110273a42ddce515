/*
 * Lists an organization's contact and identification details as nullable strings, plus its Url and
 * AdminUrl links.
 */
using Mimerex.API.Data.Representations.ITSM;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class Organization : QueryModelBase
{
    [DataMember(Name = nameof(OrganizationRepresentation.Address))]
    public virtual string? Address { get; set; }
    [DataMember(Name = "Address_x0020_2")]
    public virtual string? Address2 { get; set; }
    /// <summary>
    /// CompanyID and VATID are strings rather than numbers, so leading zeros and letters pass
    /// through unchanged.
    /// </summary>
    [DataMember(Name = "Company_x0020_ID")]
    public virtual string? CompanyID { get; set; }
    /// <summary>
    /// _x002D_ encodes a hyphen, so this is the encoded form of "E-mail"; Person uses the same two
    /// e-mail names.
    /// </summary>
    [DataMember(Name = "E_x002D_mail")]
    public virtual string? Email { get; set; }
    [DataMember(Name = "E_x002D_mail_x0020_2")]
    public virtual string? EMail2 { get; set; }
    [DataMember(Name = nameof(OrganizationRepresentation.Fax))]
    public virtual string? Fax { get; set; }
    [DataMember(Name = nameof(OrganizationRepresentation.Name))]
    public virtual string? Name { get; set; }
    [DataMember(Name = nameof(OrganizationRepresentation.Phone))]
    public virtual string? Phone { get; set; }
    [DataMember(Name = "Phone_x0020_2")]
    public virtual string? Phone2 { get; set; }
    [DataMember(Name = "VAT_x0020_ID")]
    public virtual string? VATID { get; set; }
    [DataMember(Name = nameof(OrganizationRepresentation.Website))]
    public virtual string? Website { get; set; }

    [DataMember(Name = nameof(OrganizationRepresentation.Url))]
    public virtual string? Url { get; set; }
    [DataMember(Name = nameof(OrganizationRepresentation.AdminUrl))]
    public virtual string? AdminUrl { get; set; }
}
