/*
 * Builds a field-by-field change list between two snapshots of a person record. ComparePerson
 * checks a fixed set of properties in the order written. For each property whose value differs, it
 * records the name with the old and new values as text in a PropertyChangeInfo. Unchanged fields
 * produce nothing, so two identical records yield an empty list.
 */
using Mimerex.WebApp.Models.Database;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Infrastructure;
public static class DataComparator
{
    /// <summary>
    /// Both arguments must be non-null, since every check reads a member of each. Text fields are
    /// compared with the string != operator, which is ordinal and case-sensitive, so "abc" versus
    /// "ABC" counts as a change, and so does null versus an empty string. Example: if only
    /// sPersonCity differs, from "A" to "B", the result holds exactly one entry ("sPersonCity",
    /// "A", "B").
    /// </summary>
    public static IEnumerable<PropertyChangeInfo> ComparePerson(tPerson original, tPerson updated)
    {
        List<PropertyChangeInfo> differences = new List<PropertyChangeInfo>();
        // Property names are string literals, not derived from the members. Renaming a property on
        // tPerson therefore leaves the stored name unchanged, so each literal must be kept in step
        // by hand.
        if (original.sPerson != updated.sPerson) { differences.Add(new PropertyChangeInfo("sPerson", original.sPerson, updated.sPerson)); }
        if (original.sPersonLogin != updated.sPersonLogin) { differences.Add(new PropertyChangeInfo("sPersonLogin", original.sPersonLogin, updated.sPersonLogin)); }
        if (original.sPersonEmail != updated.sPersonEmail) { differences.Add(new PropertyChangeInfo("sPersonEmail", original.sPersonEmail, updated.sPersonEmail)); }
        if (original.sPersonPhone != updated.sPersonPhone) { differences.Add(new PropertyChangeInfo("sPersonPhone", original.sPersonPhone, updated.sPersonPhone)); }
        if (original.sPersonMobile != updated.sPersonMobile) { differences.Add(new PropertyChangeInfo("sPersonMobile", original.sPersonMobile, updated.sPersonMobile)); }
        if (original.sPersonOffice != updated.sPersonOffice) { differences.Add(new PropertyChangeInfo("sPersonOffice", original.sPersonOffice, updated.sPersonOffice)); }
        if (original.sPersonDepartment != updated.sPersonDepartment) { differences.Add(new PropertyChangeInfo("sPersonDepartment", original.sPersonDepartment, updated.sPersonDepartment)); }
        if (original.sPersonWorkPosition != updated.sPersonWorkPosition) { differences.Add(new PropertyChangeInfo("sPersonWorkPosition", original.sPersonWorkPosition, updated.sPersonWorkPosition)); }
        if (original.sPersonPswd != updated.sPersonPswd) { differences.Add(new PropertyChangeInfo("sPersonPswd", original.sPersonPswd, updated.sPersonPswd)); }
        if (original.mPersonContact != updated.mPersonContact) { differences.Add(new PropertyChangeInfo("mPersonContact", original.mPersonContact, updated.mPersonContact)); }
        if (original.sPersonUrgentEmail != updated.sPersonUrgentEmail) { differences.Add(new PropertyChangeInfo("sPersonUrgentEmail", original.sPersonUrgentEmail, updated.sPersonUrgentEmail)); }
        if (original.mPersonNotes != updated.mPersonNotes) { differences.Add(new PropertyChangeInfo("mPersonNotes", original.mPersonNotes, updated.mPersonNotes)); }
        if (original.sPersonCountry != updated.sPersonCountry) { differences.Add(new PropertyChangeInfo("sPersonCountry", original.sPersonCountry, updated.sPersonCountry)); }
        if (original.sPersonCountryAbbr != updated.sPersonCountryAbbr) { differences.Add(new PropertyChangeInfo("sPersonCountryAbbr", original.sPersonCountryAbbr, updated.sPersonCountryAbbr)); }
        // Non-text fields are compared by value and then stored as their ToString text, so a value
        // of 5 is recorded as "5".
        if (original.iPersonCountryCode != updated.iPersonCountryCode) { differences.Add(new PropertyChangeInfo("iPersonCountryCode", original.iPersonCountryCode.ToString(), updated.iPersonCountryCode.ToString())); }
        if (original.sPersonPreferredLanguage != updated.sPersonPreferredLanguage) { differences.Add(new PropertyChangeInfo("sPersonPreferredLanguage", original.sPersonPreferredLanguage, updated.sPersonPreferredLanguage)); }
        if (original.sPersonCity != updated.sPersonCity) { differences.Add(new PropertyChangeInfo("sPersonCity", original.sPersonCity, updated.sPersonCity)); }
        if (original.sPersonSID != updated.sPersonSID) { differences.Add(new PropertyChangeInfo("sPersonSID", original.sPersonSID, updated.sPersonSID)); }
        if (original.liPersonManagerPersonId != updated.liPersonManagerPersonId) { differences.Add(new PropertyChangeInfo("liPersonManagerPersonId", original.liPersonManagerPersonId.ToString(), updated.liPersonManagerPersonId.ToString())); }
        if (original.sPersonPersonalNumber != updated.sPersonPersonalNumber) { differences.Add(new PropertyChangeInfo("sPersonPersonalNumber", original.sPersonPersonalNumber, updated.sPersonPersonalNumber)); }
        if (original.liPersonDelegatePersonId != updated.liPersonDelegatePersonId) { differences.Add(new PropertyChangeInfo("liPersonDelegatePersonId", original.liPersonDelegatePersonId.ToString(), updated.liPersonDelegatePersonId.ToString())); }
        if (original.iPersonLocaleId != updated.iPersonLocaleId) { differences.Add(new PropertyChangeInfo("iPersonLocaleId", original.iPersonLocaleId.ToString(), updated.iPersonLocaleId.ToString())); }
        if (original.liAccountId != updated.liAccountId) { differences.Add(new PropertyChangeInfo("liAccountId", original.liAccountId.ToString(), updated.liAccountId.ToString())); }
        if (original.TimeZone != updated.TimeZone) { differences.Add(new PropertyChangeInfo("TimeZone", original.TimeZone, updated.TimeZone)); }
        if (original.Email2 != updated.Email2) { differences.Add(new PropertyChangeInfo("Email2", original.Email2, updated.Email2)); }
        if (original.Phone2 != updated.Phone2) { differences.Add(new PropertyChangeInfo("Phone2", original.Phone2, updated.Phone2)); }
        // Booleans end up as "True" or "False" in the change entry.
        if (original.bPersonAccountDisabled != updated.bPersonAccountDisabled) { differences.Add(new PropertyChangeInfo("bPersonAccountDisabled", original.bPersonAccountDisabled.ToString(), updated.bPersonAccountDisabled.ToString())); }
        if (original.App != updated.App) { differences.Add(new PropertyChangeInfo("App", original.App.ToString(), updated.App.ToString())); }
        // The null-conditional call keeps a missing value as a null string instead of throwing. A
        // value set for the first time therefore appears with OldValue null.
        if (original.AadAppClientId != updated.AadAppClientId) { differences.Add(new PropertyChangeInfo("AadAppClientId", original.AadAppClientId?.ToString(), updated.AadAppClientId?.ToString())); }
        if (original.AadAppTenantId != updated.AadAppTenantId) { differences.Add(new PropertyChangeInfo("AadAppTenantId", original.AadAppTenantId?.ToString(), updated.AadAppTenantId?.ToString())); }
        // The filled list is returned as it stands, not as a lazy sequence, and each call builds a
        // new list.
        return differences;
    }
    /// <summary>
    /// Value type describing one changed property. Its fields are public and stay writable after
    /// construction.
    /// </summary>
    public struct PropertyChangeInfo
    {
        public PropertyChangeInfo(string propertyName, string oldValue, string newValue)
        {
            // Only the name is required; a null old or new value is allowed. A default-initialized
            // struct skips this constructor and so leaves PropertyName null.
            this.PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public string PropertyName;
        public string OldValue;
        public string NewValue;
    }
}
