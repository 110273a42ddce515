using Mimerex.Global;
using System;
using System.Collections.Generic;

namespace Mimerex.API.SD.Model
{
    public class EmailTemplateLocalizationModel
    {
        public int LocaleId { get; set; }
        public int id { get; set; }
        public string mSubject { get; set; }
        public string mTextBody { get; set; }
    }
    /// <summary>
    /// Model obsahující data pro mail príjemce k tiketu
    /// </summary>
    public class MessageForRequesterDataModel : MessageDataBaseModel
    {
        /// <summary>
        /// rozhodnutí schvalovatele s komentářem
        /// </summary>
        public string ApprovalResultWithComment { get; set; }
    }
    
    /// <summary>
    /// Model obsahující data pro mail schvalovatele k tiketu
    /// </summary>
    public class MessageForApproverDataModel : MessageDataBaseModel
    {
        /// <summary>
        /// Datum exspirace schvalování
        /// </summary>
        public DateTime? ExpirationTime { get; set; }
        /// <summary>
        /// Zpráva pro příjemce
        /// </summary>
        public string MessageForRequesterHtml { get; set; }
        /// <summary>
        /// Zpráva pro příjemce aktivita ID
        /// </summary>
        public string MessageForRequesterActId { get; set; }
        /// <summary>
        /// Aktuální schvalovatelé
        /// </summary>
        public string CurrentApprovers { get; set; }
    }



    /// <summary>
    /// Property names here double as lookup keys for GetPropertyValueByName. Renaming one breaks
    /// any caller that passes the old name as a string.
    /// </summary>
    public class MessageDataBaseModel 
    { 
        //základní informace o tiketu
        public string TicketId { get; set; }
        public string TicketTitle { get; set; }
        public string TicketMessageTag { get; set; }
        public string OriginalMessageHtml { get; set; }
        public string OriginalMessageActId { get; set; }
        public string OriginalMessageSubject { get; set; }
        public string OriginalMessageAttachmentList { get; set; }
        
        // Simple info
        public string TicketServiceProcess { get; set; }
        public string TicketRequesterEmail { get; set; }
        public string TicketRequesterName { get; set; }
        public string TicketService { get; set; }
        public string TicketServicePhone { get; set; }
        
        public string TicketSolverEmail { get; set; }
        public string TicketSolverName { get; set; }

        public DateTime? FirstReactionDeadline { get; set; }
        public DateTime? TicketDeadline { get; set; }
        public string TicketStatus { get; set; }

        
        
        //informace o žadateli
        public string TicketRequesterMobile { get; set; }
        public string TicketRequesterEmail2 { get; set; }
        public string TicketRequesterPhoneToWork { get; set; }
        public string TicketRequesterPhoneToWork2 { get; set; }
        public string TicketRequesterOtherContacts { get; set; }
        public string TicketRequesterDepartment { get; set; }
        public string TicketRequesterPosition { get; set; }
        public string TicketRequesterOffice { get; set; }
        public string TicketRequesterManagerName { get; set; }
        public string TicketRequesterPersonalNumber { get; set; }
        public string TicketRequesterAccountName { get; set; }


        //informace o řešiteli
        public string TicketSolverMobile { get; set; }
        public string TicketSolverEmail2 { get; set; }
        public string TicketSolverPhoneToWork { get; set; }
        public string TicketSolverPhoneToWork2 { get; set; }
        public string TicketSolverOtherContacts { get; set; }
        public string TicketSolverDepartment { get; set; }
        public string TicketSolverPosition { get; set; }
        public string TicketSolverOffice { get; set; }
        public string TicketSolverManagerName { get; set; }
        public string TicketSolverPersonalNumber { get; set; }
        public string TicketSolverAccountName { get; set; }


        //informace o tiketu
        public string TicketSla { get; set; }
        public int Impact { get; set; }
        public int Urgency { get; set; }
        /// <summary>
        /// Unlike Impact and Urgency, Priority may be absent and then reads as "-" through the name
        /// lookup.
        /// </summary>
        public int? Priority { get; set; }


        /// <summary>
        /// ID z tabulky PC (PC.ID) - kvuli SAP (zjisteni SK)
        /// </summary>
        public int? RelatedAccountId { get; set; }
        
        #region fiktivní uživatel
        /// <summary>
        /// Fiktivní uživatel - jméno
        /// </summary>
        public string TicketRequestedForName { get; set; }
        /// <summary>
        /// Fiktivní uživatel - mobil
        /// </summary>
        public string TicketRequestedForMobile { get; set; }
        /// <summary>
        /// Fiktivní uživatel - e-mail
        /// </summary>
        public string TicketRequestedForEmail { get; set; }
        /// <summary>
        /// Fiktivní uživatel - e-mail2
        /// </summary>
        public string TicketRequestedForEmail2 { get; set; }
        /// <summary>
        /// Fiktivní uživatel - telefon
        /// </summary>
        public string TicketRequestedForPhoneToWork { get; set; }
        /// <summary>
        /// Fiktivní uživatel - telefon2
        /// </summary>
        public string TicketRequestedForPhoneToWork2 { get; set; }
        /// <summary>
        /// Fiktivní uživatel - jiné kontakty
        /// </summary>
        public string TicketRequestedForOtherContacts { get; set; }
        /// <summary>
        /// Fiktivní uživatel - oddělení
        /// </summary>
        public string TicketRequestedForDepartment { get; set; }
        /// <summary>
        /// Fiktivní uživatel - pozice
        /// </summary>
        public string TicketRequestedForPosition { get; set; }
        /// <summary>
        /// Fiktivní uživatel - pobočka
        /// </summary>
        public string TicketRequestedForOffice { get; set; }
        /// <summary>
        /// Fiktivní uživatel - manažer
        /// </summary>
        public string TicketRequestedForManagerName { get; set; }
        /// <summary>
        /// Fiktivní uživatel - osobní číslo
        /// </summary>
        public string TicketRequestedForPersonalNumber { get; set; }
        /// <summary>
        /// Fiktivní uživatel - uživatelské jméno
        /// </summary>
        public string TicketRequestedForAccountName { get; set; }
        #endregion

        /// <summary>
        /// Looks up a public instance property by its exact, case-sensitive name on the runtime
        /// type of model. A derived model's own fields also resolve, so "ExpirationTime" works on a
        /// MessageForApproverDataModel. The model must not be null, because GetType on null throws
        /// NullReferenceException.
        /// </summary>
        public static string GetPropertyValueByName(string name, object model)
        {
            var property = model.GetType().GetProperty(name);

            if (property == null)
            {
                // An unknown or misspelled name is an error rather than a blank value, so template
                // typos surface instead of printing "-".
                throw new ArgumentException("Unknown property "+name);
            }

            object value = property.GetValue(model, null);

            // Both null and an empty string become "-". Non-nullable values always have text, so
            // Impact 0 yields "0", while a null Priority yields "-".
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                value = "-";
            }

            // DateTime values are formatted by ToString with the current culture, so the date text
            // depends on the thread culture.
            return value.ToString();
        }
    }

    /// <summary>
    /// Výsledek hybridního vyhledávání v externích textových článcích.
    /// Jeden vrácený záznam = jeden článek, do kterého patří jeden nebo více
    /// relevantních chunků.
    /// </summary>
    public class ExternalArticleSearchResult
    {
        // ---- metadata článku ----
        public int Id { get; set; }
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }
        public string CTag { get; set; }
        public DateTimeOffset ModifiedTime { get; set; }

        /// <summary>
        /// Chunky tohoto článku.
        /// </summary>
        public List<ExternalArticleChunkResult> Chunks { get; } = new();

        /// <summary>
        /// Cosine distance nejrelevantnějšího chunku v rámci tohoto článku.
        /// </summary>
        public float MinCosineDistance { get; set; } = 1f;
    }

    /// <summary>
    /// Jeden textový chunk článku vrácený hybridním vyhledáváním.
    /// </summary>
    public class ExternalArticleChunkResult
    {
        public int ChunkId { get; set; }
        public string Content { get; set; }
        public string ContentVector { get; set; }
        public int ExternalArticleId { get; set; }
        /// <summary>
        /// The value is read alongside MinCosineDistance of the owning article, where a lower
        /// distance marks a more relevant chunk.
        /// </summary>
        public float CosineDistance { get; set; }
    }

}
