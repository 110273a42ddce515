/*
 * Maps users between the provisioning model (Core2EnterpriseUser) and stored tPerson records, in
 * both directions. Create and Update both go through ToMimerexPerson, which loads the stored
 * record by Identifier and overwrites the mapped fields, then save the tPersonCust custom columns.
 * ToCore2EnterpriseUser reads a person back. When import is enabled for the person's tenant, it
 * also adds template properties: SetCustomProperties fills a keyed extension, and
 * SetSystemProperties adds more phones and address parts. GetKindIdFromKindCode and
 * GetPropertyValue resolve kind codes to kind ids and stored values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mimerex.API.AM;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;

namespace Mimerex.Scim.Utils
{
    public class Person
    {
        public static int Create(Core2EnterpriseUser user)
        {
            // Duplicates are rejected before anything is written: first by external identifier,
            // then by login. Either check throws DuplicateException, so no record is created.
            if (Mimerex.API.Common.Person.GetByAzureIdSidOrEmail(user.ExternalIdentifier) != null)
            {
                throw new DuplicateException($"User with object id: {user.ExternalIdentifier} already exists.");
            }
            if (Mimerex.API.Common.Person.GetByLogin(user.UserName) != null)
            {
                throw new DuplicateException($"User with username: '{user.UserName}' already exists.");
            }

            // The initial insert gets only the first "work" email and "work" phone. When the list
            // exists but has no work entry, FirstOrDefault yields null, not string.Empty.
            int personId = Mimerex.API.Common.Person.Create(
                user.DisplayName,
                user.UserName,
                user.ElectronicMailAddresses != null ? user.ElectronicMailAddresses.Where(e => e.ItemType == "work")
                    .Select(e => e.Value).FirstOrDefault() : string.Empty,
                user.PhoneNumbers != null ? user.PhoneNumbers.Where(e => e.ItemType == "work")
                                            .Select(e => e.Value).FirstOrDefault() : string.Empty,
                user.EnterpriseExtension?.EmployeeNumber,
                user.ExternalIdentifier,
                user.TenantId
            );

            // This must come before ToMimerexPerson, which uses Identifier to load the record
            // that was just created.
            user.Identifier = personId.ToString();
            // The second write fills everything Create did not pass, such as name parts, locale,
            // address, organization and manager.
            Mimerex.API.Common.Person.Update(ToMimerexPerson(user));

            // The second argument is passed as true on both the create and update paths.
            CustomColumn.UpdateValues(GetCustomColumnsModel(personId, user.PersonCustExtension), true);

            return personId;
        }

        public static void Update(Core2EnterpriseUser user)
        {
            // Fields that ToMimerexPerson does not map keep their stored values, because it starts
            // from the record loaded by Identifier.
            var tpersonUpdated = ToMimerexPerson(user);
            Mimerex.API.Common.Person.Update(tpersonUpdated);

            // PersonCustExtension must not be null, since GetCustomColumnsModel calls Select on it
            // directly.
            CustomColumn.UpdateValues(GetCustomColumnsModel(tpersonUpdated.iPersonId, user.PersonCustExtension), true);
        }

        public static Core2EnterpriseUser ToCore2EnterpriseUser(tPerson person, bool loadPersonCustExtension = true, bool loadTblPropertyExtension = true)
        {
            // A null person maps to null, so callers can pass a lookup result straight through.
            if (person == null)
            {
                return null;
            }
            var user = new Core2EnterpriseUser
            {
                TenantId = person.AzureAdTenantId,
                Identifier = person.iPersonId.ToString(),
                ExternalIdentifier = person.AzureAdObjectId,
                Active = !person.bPersonAccountDisabled,
                DisplayName = person.sAdDisplayName,
                Name = new Name
                {
                    FamilyName = person.sLastName,
                    GivenName = person.sFirstName,
                    Formatted = person.sPerson
                },
                Title = person.sPersonWorkPosition,
            };

            // An email entry is emitted only when one is stored. It is always typed "work" and
            // marked primary, matching what ToMimerexPerson reads back.
            if (!string.IsNullOrEmpty(person.sPersonEmail))
            {
                user.ElectronicMailAddresses = new[]
                {
                    new ElectronicMailAddress
                    {
                        ItemType = "work",
                        Primary = true,
                        Value = person.sPersonEmail
                    }
                };
            }

            var phoneNumbers = new List<PhoneNumber>();
            if (!string.IsNullOrEmpty(person.sPersonPhone))
            {
                // The work phone is non-primary and the mobile is primary. The list stays empty if
                // neither is stored.
                phoneNumbers.Add(new PhoneNumber
                {
                    ItemType = "work",
                    Primary = false,
                    Value = person.sPersonPhone
                });
            }
            if (!string.IsNullOrEmpty(person.sPersonMobile))
            {
                phoneNumbers.Add(new PhoneNumber
                {
                    ItemType = "mobile",
                    Primary = true,
                    Value = person.sPersonMobile
                });
            }
            if (phoneNumbers.Any())
            {
                // This same list instance is later handed to SetSystemProperties, which appends
                // fax, pager and home numbers to it.
                user.PhoneNumbers = phoneNumbers;
            }

            user.UserName = person.sPersonLogin;

            // A single "work" address is built from office (Formatted), city (Locality) and
            // country (Region). It is attached only if at least one of the three is non-empty.
            var address = new Address { ItemType = "work" };
            var addressSet = false;
            if (!string.IsNullOrEmpty(person.sPersonOffice))
            {
                address.Formatted = person.sPersonOffice;
                addressSet = true;
            }

            if (!string.IsNullOrEmpty(person.sPersonCity))
            {
                address.Locality = person.sPersonCity;
                addressSet = true;
            }

            if (!string.IsNullOrEmpty(person.sPersonCountry))
            {
                address.Region = person.sPersonCountry;
                addressSet = true;
            }
            if (addressSet)
            {
                user.Addresses = new[]
                {
                    address
                };
            }
            if (person.iPersonLocaleId != null)
            {
                // The stored LCID becomes a culture name. CultureInfo.GetCultureInfo throws
                // CultureNotFoundException for an unknown LCID.
                user.Locale = CultureInfo.GetCultureInfo(person.iPersonLocaleId.Value)?.Name;
            }

            if (!string.IsNullOrEmpty(person.sPersonPreferredLanguage))
            {
                // A two-letter code expands to the first specific culture with that ISO language,
                // and null if none matches. Because ToMimerexPerson cuts stored values to two
                // letters, "en-US" is saved as "en" and comes back as whichever "en-*" culture is
                // enumerated first.
                if (person.sPersonPreferredLanguage.Length == 2)
                {
                    user.PreferredLanguage = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                        .Where(m => m.TwoLetterISOLanguageName == person.sPersonPreferredLanguage).FirstOrDefault()?.Name;
                }
                else
                {
                    user.PreferredLanguage = person.sPersonPreferredLanguage;
                }
            }

            user.TimeZone = person.TimeZone;

            var extensionAttributeEnterpriseUser2 = new ExtensionAttributeEnterpriseUser2
            {
                EmployeeNumber = person.sPersonPersonalNumber,
                Department = person.sPersonDepartment,
                Organization = person.liAccountId != null ? API.SD.Organization.GetById(person.liAccountId.Value)?.sAccount : null,
                Manager = person.liPersonManagerPersonId != null ? new Manager { Value = person.liPersonManagerPersonId.ToString() } : null
            };
            user.EnterpriseExtension = extensionAttributeEnterpriseUser2;

            if (loadPersonCustExtension)
            {
                // Null custom values are dropped. ToDictionary throws if GetAll returns the same
                // column name twice.
                user.PersonCustExtension = CustomColumn.GetAll("tPersonCust", person.iPersonId)
                    .Where(x => x.Value != null).ToDictionary(x => x.ColumnName, x => x.Value);
            }

            // Template properties are loaded only when the tenant is set, import is enabled for
            // it, and the caller asked for them.
            if (person.AzureAdTenantId.HasValue && Mimerex.API.AM.Scim.IsImportEnabled(person.AzureAdTenantId.Value) && loadTblPropertyExtension)
            {
                var allProps = ObjectProperty.GetTemplateProperties((int)tblClass.ClassCode.AM_USR);
                SetCustomProperties(person, user, allProps);
                // The local phone list is passed so that system phones join the work and mobile
                // numbers.
                SetSystemProperties(person, user, phoneNumbers, allProps);
            }

            return user;
        }

        /// <summary>
        /// Reads six fixed kind codes from the user template, fetches their values in one call, and
        /// merges them into PhoneNumbers and the work address.
        /// </summary>
        private static void SetSystemProperties(tPerson person, Core2EnterpriseUser user, List<PhoneNumber> phones, IEnumerable<tblKind> allProps)
        {
            var props = new List<tblKind.KindCode>
            {
                tblKind.KindCode.TFLD_IPHONE,
                tblKind.KindCode.TFLD_ICARACT,
                tblKind.KindCode.TFLD_IMOBIL,
                tblKind.KindCode.TFLD_IFAX,
                tblKind.KindCode.TFLD_IHOME_PHONE,
                tblKind.KindCode.TFLD_IPAGER,
            };

            // Kind codes absent from the template resolve to null and are skipped, so only known
            // kind ids are requested.
            var ids = props.Select(kk => GetKindIdFromKindCode(allProps, kk))
                           .Where(p => p.HasValue)
                           .Select(p => p.Value)
                           .ToList();
            var systemProperties = Mimerex.API.AM.Scim.GetUserProperties(person.iPersonId, ids);

            var faxObj = GetPropertyValue(tblKind.KindCode.TFLD_IFAX, allProps, systemProperties);
            if (faxObj != null)
            {
                phones.Add(new PhoneNumber
                {
                    ItemType = "fax",
                    Value = (string)faxObj,
                });
            }

            var pagerObj = GetPropertyValue(tblKind.KindCode.TFLD_IPAGER, allProps, systemProperties);
            if (pagerObj != null)
            {
                phones.Add(new PhoneNumber
                {
                    ItemType = "pager",
                    Value = (string)pagerObj,
                });
            }

            var homePhoneObj = GetPropertyValue(tblKind.KindCode.TFLD_IHOME_PHONE, allProps, systemProperties);
            if (homePhoneObj != null)
            {
                phones.Add(new PhoneNumber
                {
                    ItemType = "home",
                    Value = (string)homePhoneObj,
                });
            }
            // This reassignment matters when the list was empty in ToCore2EnterpriseUser and only
            // system phones were added.
            if (phones.Any())
            {
                user.PhoneNumbers = phones;
            }

            // The code takes country from TFLD_ICARACT, street address from TFLD_IPHONE and postal
            // code from TFLD_IMOBIL.
            string country = (string)GetPropertyValue(tblKind.KindCode.TFLD_ICARACT, allProps, systemProperties);
            string streetAddress = (string)GetPropertyValue(tblKind.KindCode.TFLD_IPHONE, allProps, systemProperties);
            string postalCode = (string)GetPropertyValue(tblKind.KindCode.TFLD_IMOBIL, allProps, systemProperties);

            if (!string.IsNullOrEmpty(country) || !string.IsNullOrEmpty(streetAddress) || !string.IsNullOrEmpty(postalCode))
            {
                // An existing work address is updated in place. Otherwise a new one is created or
                // appended.
                var workAddress = user.Addresses?.Where(a => a.ItemType == "work").FirstOrDefault();
                if (workAddress == null)
                {
                    var newAddress = new Address
                    {
                        ItemType = "work",
                        Country = country,
                        StreetAddress = streetAddress,
                        PostalCode = postalCode
                    };

                    if (user.Addresses == null)
                    {
                        user.Addresses = new[]
                        {
                            newAddress
                        };
                    }
                    else
                    {
                        user.Addresses = user.Addresses.Union(new List<Address>
                        {
                            newAddress
                        });
                    }
                }
                else
                {
                    // All three fields are overwritten, so a part with no stored value clears what
                    // was there.
                    workAddress.Country = country;
                    workAddress.StreetAddress = streetAddress;
                    workAddress.PostalCode = postalCode;
                }
            }
        }

        /// <summary>
        /// Covers template kinds that have no kind code, or whose code is missing from
        /// KindCodeScimNameMap. Each non-null value is keyed as "kindId_{id}"; kind id 17 becomes
        /// "kindId_17".
        /// </summary>
        private static void SetCustomProperties(tPerson person, Core2EnterpriseUser user, IEnumerable<tblKind> allProps)
        {
            var ids = allProps
                .Where(p => !p.intKindCode.HasValue || !AssetObject.KindCodeScimNameMap.ContainsKey((tblKind.KindCode)p.intKindCode))
                .Select(k => k.intKindId);

            user.TblPropertyExtension = Mimerex.API.AM.Scim.GetUserProperties(person.iPersonId, ids)
                .Where(x => x.Value != null)
                .ToDictionary(x => $"kindId_{x.Key}", x => x.Value);
        }

        private static object GetPropertyValue(tblKind.KindCode kindCode, IEnumerable<tblKind> allProps, IDictionary<int, object> systemProps)
        {
            // When the kind code is absent from the template, the key comparison against a null id
            // never matches. FirstOrDefault then returns a default KeyValuePair, whose Value is
            // null, so the result is null rather than an exception.
            return systemProps?.Where(p => p.Key == GetKindIdFromKindCode(allProps, kindCode) && p.Value != null).FirstOrDefault().Value;
        }

        private static int? GetKindIdFromKindCode(IEnumerable<tblKind> props, tblKind.KindCode kindCode)
        {
            // Returns the first template kind whose code matches, or null when props is null or
            // nothing matches.
            return props?.Where(p => p.intKindCode == (int)kindCode).FirstOrDefault()?.intKindId;
        }

        public static tPerson ToMimerexPerson(Core2EnterpriseUser user)
        {
            tPerson person = new tPerson();
            // A non-numeric Identifier, as for a brand-new user, maps onto a fresh tPerson instead
            // of a loaded one.
            if (int.TryParse(user.Identifier, out int personId))
            {
                person = Mimerex.API.Common.Person.GetById(personId);
            }
            person.AzureAdTenantId = user.TenantId;
            person.AzureAdObjectId = user.ExternalIdentifier;
            person.bPersonAccountDisabled = !user.Active;
            person.sAdDisplayName = user.DisplayName;
            person.sFirstName = user.Name?.GivenName;
            person.sLastName = user.Name?.FamilyName;
            person.sPerson = user.Name?.Formatted ?? user.DisplayName;
            person.sPersonWorkPosition = user.Title;
            // SingleOrDefault throws InvalidOperationException if the user has more than one work
            // email, mobile or work phone. The same applies to more than one work address below.
            person.sPersonEmail = user.ElectronicMailAddresses != null ? user.ElectronicMailAddresses.Where(i => i.ItemType == "work")
                                        .Select(i => i.Value).SingleOrDefault() : null;
            person.sPersonMobile = user.PhoneNumbers != null ? user.PhoneNumbers.Where(i => i.ItemType == "mobile")
                                        .Select(i => i.Value).SingleOrDefault() : null;
            person.sPersonPhone = user.PhoneNumbers != null ? user.PhoneNumbers.Where(i => i.ItemType == "work")
                                        .Select(i => i.Value).SingleOrDefault() : null;
            person.sPersonLogin = user.UserName;
            person.sPersonOffice = user.Addresses != null ? user.Addresses.Where(i => i.ItemType == "work")
                                        .Select(i => i.Formatted).SingleOrDefault() : null;
            person.sPersonCity = user.Addresses != null ? user.Addresses.Where(i => i.ItemType == "work")
                                        .Select(i => i.Locality).SingleOrDefault() : null;
            person.sPersonCountry = user.Addresses != null ? user.Addresses.Where(i => i.ItemType == "work")
                                        .Select(i => i.Region).SingleOrDefault() : null;
            if (!string.IsNullOrEmpty(user.Locale))
            {
                // The culture name is matched exactly against specific cultures. An unknown or
                // neutral name such as "en" leaves the locale null.
                person.iPersonLocaleId = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                    .Where(m => m.Name == user.Locale).FirstOrDefault()?.LCID;
            }
            else
            {
                person.iPersonLocaleId = null;
            }
            person.sPersonPreferredLanguage = user.PreferredLanguage;

            // Only the two-letter language part is stored; "fr-CA" becomes "fr".
            if (!string.IsNullOrEmpty(person.sPersonPreferredLanguage) && person.sPersonPreferredLanguage.Length > 2)
            {
                person.sPersonPreferredLanguage = person.sPersonPreferredLanguage.Substring(0, 2);
            }

            person.TimeZone = user.TimeZone;
            person.sPersonPersonalNumber = user.EnterpriseExtension?.EmployeeNumber;
            person.sPersonDepartment = user.EnterpriseExtension?.Department;

            if (string.IsNullOrEmpty(user.EnterpriseExtension?.Organization))
            {
                person.liAccountId = null;
            }
            else
            {
                // The organization name is looked up, or created if missing, so mapping a user can
                // add an organization.
                person.liAccountId = Organization.GetOrCreate(user.EnterpriseExtension.Organization);
            }

            // An empty manager clears the link. A non-numeric manager value leaves the current
            // link unchanged.
            if (string.IsNullOrEmpty(user.EnterpriseExtension?.Manager?.Value))
            {
                person.liPersonManagerPersonId = null;
            }
            else if (int.TryParse(user.EnterpriseExtension?.Manager.Value, out int managerId))
            {
                person.liPersonManagerPersonId = managerId;
            }

            return person;
        }

        /// <summary>
        /// Every dictionary entry becomes one column value in tPersonCust for this person id. The
        /// dictionary must not be null.
        /// </summary>
        public static CustomColumnsModel GetCustomColumnsModel(int personId, IDictionary<string, dynamic> customExtensions)
        {
            return new CustomColumnsModel
            {
                CustomTableName = "tPersonCust",
                ColumnValues = customExtensions.Select(e => new ColumnValue { ColumnName = e.Key, Value = e.Value }),
                EntityId = personId
            };
        }
    }
}
