/*
 * Prepares HTML message bodies: wrapping them in the configured ServiceDesk_HtmlStyle, building a
 * full HTML document around them, and turning them into plain text. GetPlaintextWithImages
 * replaces inline image tags that point at attachments with the attachment name in brackets, then
 * strips the markup. AddHtmlTags strips scripts, keeps line breaks inside pre blocks and drops all
 * others. It then either builds a new head or completes a given one.
 */
using Mimerex.API.Common.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Mimerex.API.Utils {
    public static class HtmlUtils {

        public static string AddDefaultStyleTags(this string htmlMessage, IPropertyRepository propertyRepository) {
            return $"<div style=\"{propertyRepository.ServiceDesk_HtmlStyle.Value}\">{htmlMessage}</div>";
        }

        public static string GetPlaintextWithImages(string htmlMessage, IEnumerable<Common.Model.IAttachment> attachments) {
            if (htmlMessage == null)
                return null;
            StringBuilder messageSB = new StringBuilder(htmlMessage);
            // Matches img tags whose quoted src is "[$cid:<id>$]", case-insensitively. The id is
            // either digits or five dash-separated hex groups, and group 1 holds it.
            Regex r = new Regex(@"<img.+?src=[""']\[\$cid:([0-9]+|(([a-f0-9]+-){4}[a-f0-9]+))\$\][""'].*?>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

            var attachmentById = attachments.ToLookup(Attachment => Attachment.DocumentId);
            var attachmentByUid = attachments.ToLookup(Attachment => Attachment.UniqueName);
            MatchCollection matches = r.Matches(htmlMessage);
            foreach (Match m in matches) {
                Common.Model.IAttachment attachment = null;
                try {
                    // A dash marks a GUID looked up by UniqueName; otherwise the id is a number
                    // looked up by DocumentId. A missing key yields an empty lookup group and so a
                    // null attachment. For <img src="[$cid:42$]"> and attachment 42 named a.png,
                    // the tag becomes "[a.png]".
                    if (m.Groups[1].Value.Contains("-")) {
                        Guid uid = new Guid(m.Groups[1].Value);
                        attachment = attachmentByUid[uid].FirstOrDefault();
                    }
                    else {
                        int id = Convert.ToInt32(m.Groups[1].Value);
                        attachment = attachmentById[id].FirstOrDefault();
                    }
                }
                catch (Exception){
                    // Pokud se nepovede vyhledat objekt přílohy, tak se nebude vkládat název přílohy a image tag se odstraní
                }
                // Replace affects every copy of the same tag text, so a repeated tag is already
                // handled by its first match.
                if (attachment == null)
                    messageSB.Replace(m.Value, "");
                else
                    messageSB.Replace(m.Value, "[" + attachment.Name + "]");
            }
            
            return StripHtml(messageSB.ToString());
        }

        public static string AddHtmlTags(IPropertyRepository propertyRepository, string htmlMessage, string originalHtmlHead = null) {
            string preCSSReset = "<style type=\"text/css\">body, html, p{margin: 0px; padding: 0px;}  p.MsoNormal, li.MsoNormal, div.MsoNormal{margin: 0px;} html {cursor: text;} body {padding: 0px; margin: 0px; }</style>";
            // IE and Outlook renders text with utf8 encoding specified in head tag only
            string contentType = "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">";

            if (htmlMessage == null)
                htmlMessage = string.Empty;

            htmlMessage = htmlMessage.StripJavaScript(true);

            Regex r = new Regex(@"<pre.*?>([\s\S]*?)</pre>");
            var matches = r.Matches(htmlMessage);
            // Inside pre blocks, newlines become <br> before all CR and LF are removed below, so
            // only preformatted text keeps its line breaks. The replacement is by text, so the
            // same text elsewhere in the message changes too.
            foreach (var match in matches) {
                string matchVal = ((Match)match).Groups[1].Value;
                if (!string.IsNullOrWhiteSpace(matchVal)) {
                    string replaceVal = matchVal;
                    replaceVal = replaceVal.Replace("\n", "<br>");
                    htmlMessage = htmlMessage.Replace(matchVal, replaceVal);                   
                }
            }

            htmlMessage = htmlMessage.Replace("\r", "");
            htmlMessage = htmlMessage.Replace("\n", "");

            if (string.IsNullOrEmpty(originalHtmlHead))
                return $"<html><head>{contentType}{preCSSReset}</head><body><div style=\"{propertyRepository.ServiceDesk_HtmlStyle.Value}\">{htmlMessage}</div></body></html>";

            var htmlHead = originalHtmlHead;

            // The given head must end exactly with "</head>". Its last seven characters are cut,
            // and the missing meta tag or CSS is inserted before a new closing tag.
            if (!htmlHead.Contains(contentType, StringComparison.InvariantCultureIgnoreCase))
                htmlHead = htmlHead.Substring(0, htmlHead.Length - "</head>".Length) + contentType + "</head>";

            if (!htmlHead.Contains(preCSSReset, StringComparison.InvariantCultureIgnoreCase))
                htmlHead = htmlHead.Substring(0, htmlHead.Length - "</head>".Length) + preCSSReset + "</head>";          

            return ($"<html>{htmlHead}<body><div style=\"{ propertyRepository.ServiceDesk_HtmlStyle.Value }\">{ htmlMessage}</div></body></html>").StripJavaScript(false);
        }

        public static string StripHtml(this string source) {
            return Global.StringLib.StripHtml(source, Resources.Localization.OriginalMessage);
        }
    }
}
