/*
 * Holds a user's names, phone numbers, mail address, job and office fields, and a Guid identifier;
 * it has no behaviour.
 */
using System;

namespace Mimerex.Service.Models.Intune
{
     class User
     {
    
    public string[] BusinessPhones { get; set; }

   
    public string DisplayName { get; set; }


    public string GivenName { get; set; }


    public string JobTitle { get; set; }

    public string Mail { get; set; }

    public string MobilePhone { get; set; }

    public string OfficeLocation { get; set; }

    public string PreferredLanguage { get; set; }

    public string Surname { get; set; }
    public string userPrincipalName { get; set; }

    public Guid Id { get; set; }
      }
}
