/*
 * Shapes an email template with a notification kind, subject and text body for XML, with
 * localizations in an array that starts empty; id is left out of the XML.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class EmailTemplateXmlModel
    {
        [XmlIgnore]
        public int id { get; set; }
        public string sNotificationKind { get; set; }
        public string mSubject { get; set; }
        public string mTextBody { get; set; }

        [XmlArrayItem("EmailTemplateLocalization")]
        public EmailTemplateLocalizationXmlModel[] EmailTemplateLocalizations { get; set; } =
            new EmailTemplateLocalizationXmlModel[] { };
    }
}
