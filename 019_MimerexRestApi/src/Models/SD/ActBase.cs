/*
 * Describes the payload of an act, such as an email, call or note, with its subject, content,
 * sender and recipient fields, and inherits the time costs from Costs. CreateAct extends it with
 * attachments and settings that are not on the wire, and ActLinks holds the self and ticket links.
 * Every wire field is named by DataMember, so renaming a C# property leaves its JSON name
 * unchanged.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class ActBase : Costs
    {
        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "contentHtml")]
        public string ContentHtml { get; set; }

        [DataMember(Name = "contentPlain")]
        public string ContentPlain { get; set; }

        /// <summary>
        /// Nullable, so an omitted time stays null rather than becoming DateTimeOffset.MinValue.
        /// </summary>
        [DataMember(Name = "created")]
        public DateTimeOffset? Created { get; set; }

        [DataMember(Name = "kind")]
        public KindEnum? Kind { get; set; }

        [DataMember(Name = "from")]
        public string From { get; set; }

        [DataMember(Name = "emailFrom")]
        public string EmailFrom { get; set; }

        [DataMember(Name = "emailTo")]
        public string EmailTo { get; set; }

        [DataMember(Name = "emailCc")]
        public string EmailCc { get; set; }

        [DataMember(Name = "toPersonId")]
        public int? ToPersonId { get; set; }

        [DataMember(Name = "fromPersonId")]
        public int? FromPersonId { get; set; }

        [DataMember(Name = "messageId")]
        public string MessageId { get; set; }

        [DataMember(Name = "waitingForRequester")]
        public bool? WaitingForRequester { get; set; }

        [DataMember(Name = "mark")]
        public MarkEnum? Mark { get; set; }

        /// <summary>
        /// Members start at 1, so the default value 0 names no kind, and an absent kind stays null
        /// on the nullable property. The EnumMember values give the lower-camel wire text for
        /// serializers that read that attribute.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum KindEnum
        {
            [EnumMember(Value = "email")]
            Email = 1,

            [EnumMember(Value = "phoneCall")]
            PhoneCall = 2,

            [EnumMember(Value = "meeting")]
            Meeting = 3,

            [EnumMember(Value = "letter")]
            Letter = 4,

            [EnumMember(Value = "voiceMessage")]
            VoiceMessage = 5,

            [EnumMember(Value = "paperNote")]
            PaperNote = 6,

            [EnumMember(Value = "form")]
            Form = 7,

            [EnumMember(Value = "note")]
            Note = 8,

            [EnumMember(Value = "process")]
            Process = 9,

            [EnumMember(Value = "other")]
            Other = 10,

            [EnumMember(Value = "notification")]
            Notification = 11
        }

        /// <summary>
        /// Numbered from 1 like KindEnum; a null Mark means the act carries no mark.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum MarkEnum
        {
            [EnumMember(Value = "important")]
            Important = 1,

            [EnumMember(Value = "solution")]
            Solution = 2
        }
    }

    [DataContract]
    public class CreateAct : ActBase
    {
        [DataMember(Name = "attachments")]
        public List<Common.Attachment> Attachments { get; set; }

        [DataMember(Name = "showToRequester")]
        public bool ShowToRequester { get; set; }

        [DataMember(Name = "actMessageId")]
        public string ActMessageId { get; set; }

        /// <summary>
        /// IgnoreRights, FromPerson and the three Act* strings have no DataMember, so data-contract
        /// serialization leaves them out; IgnoreRights starts false.
        /// </summary>
        public bool IgnoreRights { get; set; } = false;

        public Mimerex.API.Common.Model.Database.tPerson? FromPerson { get; set; }

        public string ActAutoSubmitted { get; set; }

        public string ActSpamLevel { get; set; }

        public string ActSpamStatus { get; set; }

    }

    [DataContract]
    public class ActLinks
    {
        [DataMember(Name = "self")]
        public Link Self { get; set; }
        [DataMember(Name = "ticket")]
        public Link Ticket { get; set; }
    }
}
