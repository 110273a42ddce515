namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Shape of a Graph user record. Id is a non-nullable Guid, so it holds the default Guid when
    /// no id was supplied.
    /// </summary>
    internal class IntuneUserModel
    {
        /// <summary>
        /// Telefonní čísla.
        /// </summary>
        public string[]? BusinessPhones { get; set; }

        /// <summary>
        /// Celé jméno.
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// Křestní jméno.
        /// </summary>
        public string? GivenName { get; set; }

        /// <summary>
        /// Pracovní pozice.
        /// </summary>
        public string? JobTitle { get; set; }

        /// <summary>
        /// Email.
        /// </summary>
        public string? Mail { get; set; }

        /// <summary>
        /// Mobilní telefon.
        /// </summary>
        public string? MobilePhone { get; set; }

        /// <summary>
        /// Pracovní pobočka.
        /// </summary>
        public string? OfficeLocation { get; set; }

        /// <summary>
        /// Preferovaný jazyk.
        /// </summary>
        public string? PreferredLanguage { get; set; }

        /// <summary>
        /// Příjmení.
        /// </summary>
        public string? Surname { get; set; }

        /// <summary>
        /// UPN jména.
        /// </summary>
        public string? userPrincipalName { get; set; }

        /// <summary>
        /// Id.
        /// </summary>
        public Guid Id { get; set; }
    }
}
