/*
 * Defines the common fields of an activity record: subject, HTML and plain-text content, creation
 * time, kind, sender and recipient strings, person ids and message id. The cost fields come from
 * the base class Costs. KindEnum lists the activity kinds with their wire names.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class ActBase : Costs
    {
        #region Properties

        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "contentHtml")]
        public string ContentHtml { get; set; }

        [DataMember(Name = "contentPlain")]
        public string ContentPlain { get; set; }

        [DataMember(Name = "created")]
        public DateTimeOffset? Created { get; set; }

        /// <summary>
        /// Nullable, so a payload without "kind" leaves it null rather than setting a default
        /// member. The numbers start at 1, so 0 is not a named kind.
        /// </summary>
        [DataMember(Name = "kind")]
        public KindEnum ? Kind { get; set; }

        [DataMember(Name = "from")]
        public string From { get; set; }

        [DataMember(Name = "emailFrom")]
        public string EmailFrom { get; set; }

        /// <summary>
        /// Plain strings, not recipient lists. Any separator between several addresses is left to
        /// the producer.
        /// </summary>
        [DataMember(Name = "emailTo")]
        public string EmailTo { get; set; }

        [DataMember(Name = "emailCc")]
        public string EmailCc { get; set; }

        /// <summary>
        /// Optional links to person records, alongside the raw address strings above.
        /// </summary>
        [DataMember(Name = "toPersonId")]
        public int? ToPersonId { get; set; }

        [DataMember(Name = "fromPersonId")]
        public int? FromPersonId { get; set; }

        [DataMember(Name = "messageId")]
        public string MessageId { get; set; }

        /// <summary>
        /// Newtonsoft writes these as the EnumMember strings, which set the lowerCamel wire names.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public enum KindEnum
        {
            /// <summary>
            /// Values run 1–11 without gaps. Stored or sent numbers depend on these assignments, so
            /// append new kinds rather than renumbering.
            /// </summary>
            [EnumMember(Value = "email")] Email = 1,
            [EnumMember(Value = "phoneCall")] PhoneCall = 2,
            [EnumMember(Value = "meeting")] Meeting = 3,
            [EnumMember(Value = "letter")] Letter = 4,
            [EnumMember(Value = "voiceMessage")] VoiceMessage = 5,
            [EnumMember(Value = "paperNote")] PaperNote = 6,
            [EnumMember(Value = "form")] Form = 7,
            [EnumMember(Value = "note")] Note = 8,
            [EnumMember(Value = "process")] Process = 9,
            [EnumMember(Value = "other")] Other = 10,
            [EnumMember(Value = "notification")] Notification = 11
        };
        #endregion
    }
}
