/*
 * Decides whether attachment file names pass the global extension whitelist or blacklist, and
 * rewrites message HTML so that in-text image tokens such as [$cid:42$] become document URLs.
 * GetCIDsFromHtml is the shared scanner: the insert methods replace each token it returns with a
 * URL built by UrlHelper.DefaultAction. The temporary variant first finds or copies the file in
 * the temporary document store under the upload id. The validation methods read both lists from
 * DbProperty per call, and a non-empty whitelist always takes precedence over the blacklist. Image
 * MIME types come from the bytes via SkiaSharp, file MIME types from the extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mimerex.API.Common;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using SkiaSharp;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using System.IO;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.API.Utils;
using Microsoft.Extensions.Localization;

namespace Mimerex.WebApp.Infrastructure
{
    public class AttachmentHelper
    {
        /// <summary>
        /// Checks one file name against the global lists through the protected overload, so a null
        /// or blank name throws ArgumentException.
        /// </summary>
        public static bool IsAttachmentTypeValid(string attachment)
        {
            return IsAttachmentTypeValid(attachment, DbProperty.GlobalAttachmentBlacklist, DbProperty.GlobalAttachmentWhitelist);
        }

        /// <summary>
        /// Returns true for a null sequence, or when both global lists are empty, without
        /// inspecting any name; in that case blank names do not throw. Otherwise one failing name
        /// fails the whole set. The lists are read once and reused for every name.
        /// </summary>
        public static bool AreAllAttachmentsValid(IEnumerable<string> attachments)
        {
            if (attachments == null)
            {
                return true;
            }

            string blackList = DbProperty.GlobalAttachmentBlacklist;
            string whiteList = DbProperty.GlobalAttachmentWhitelist;
            if (string.IsNullOrEmpty(blackList) && string.IsNullOrEmpty(whiteList))
            {
                return true;
            }

            return attachments.All(attachment => IsAttachmentTypeValid(attachment, blackList, whiteList));
        }

        /// <summary>
        /// Whitelist mode: when the parsed whitelist has any entry, the blacklist is ignored and
        /// the name must end with one of the entries. Matching is a case-insensitive suffix test:
        /// with whitelist "pdf, .PNG" the entries become pdf and PNG, so report.Pdf passes and
        /// photo.jpg fails.
        /// </summary>
        protected static bool IsAttachmentTypeValid(string attachment, string extensionsBlackList, string extensionsWhiteList)
        {
            if (string.IsNullOrWhiteSpace(attachment))
            {
                throw new ArgumentException(null, nameof(attachment));
            }

            var whiteList = ParseExtensionsList(extensionsWhiteList);
            if (whiteList.Any())
            {
                return whiteList.Any(ext => attachment.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
            }

            // Blacklist mode: a name is rejected only if it ends with a listed extension, so a
            // null or empty blacklist accepts everything.
            var blackList = ParseExtensionsList(extensionsBlackList);
            return !blackList.Any(ext => attachment.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Formats the localized rejection text with the whitelist when it is non-empty and with
        /// the blacklist otherwise, matching the precedence used by the validation.
        /// </summary>
        public static string MakeForbiddentAttachmentsErrorMessage()
        {
            string message;
            string whiteList = DbProperty.GlobalAttachmentWhitelist;
            if (!string.IsNullOrEmpty(whiteList))
            {
                message = string.Format(Resources.Localization.CantUploadAttachmentForSecurityReasonWhiteList, whiteList);
            }
            else
            {
                string blackList = DbProperty.GlobalAttachmentBlacklist;
                message = string.Format(Resources.Localization.CantUploadAttachmentForSecurityReasonBlackList, blackList);
            }

            return message;
        }

        /// <summary>
        /// Kontroluje a smaže HTML img-tagy s document/get/{idDocument}, jestliže je u tohoto dokumentu zakázan typ
        /// </summary>
        public static string RemoveProhibitedKBArticleIntextImages(string articleHtml)
        {
            // Early exit that skips the regex when no img tag is present; the test is ordinal and
            // case-sensitive.
            if (!articleHtml.Contains("<img"))
            {
                return articleHtml;
            }

            // Group 1 captures the whole img tag, and group 2 captures the digits after
            // /Document/Get/, which are parsed as the document id.
            string regex = @"(<img\s[^>]*/Document/Get/(\d*)[^/]*/>)";
            MatchCollection matchCollection = Regex.Matches(articleHtml, regex);
            foreach (Match match in matchCollection)
            {
                string imgReplaceExpression = match.Groups[1].Value;
                int documentId = int.Parse(match.Groups[2].Value);
                // Each referenced document is loaded so that its stored file name can be checked
                // against the global lists.
                tDocument doc = tDocument.Get(documentId);
                if (!IsAttachmentTypeValid(doc.sDocument))
                {
                    // The captured tag is escaped so that it is matched as literal text, and every
                    // identical occurrence is removed at once.
                    articleHtml = Regex.Replace(articleHtml, Regex.Escape(imgReplaceExpression), "");
                }
            }

            return articleHtml;
        }

        public static string RemoveIntextImageFromHtml(Guid ImageId, string message)
        {
            // Removes every img tag whose attributes contain the GUID in its default hyphenated
            // form, together with an optional closing </img> tag, ignoring case.
            return Regex.Replace(message, "<img\\s[^>]*" + ImageId.ToString() + "[^>]*>(?:\\s*?</img>)?", "", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Replaces each in-text token with a Document/Get URL. Through newAttachmentList it
        /// returns a new list without the documents that are now shown inline; the caller's list is
        /// left unchanged.
        /// </summary>
        public static string InsertIntextImageToHtml(string message, IEnumerable<tDocument> attachmentList, out IEnumerable<tDocument> newAttachmentList)
        {
            message = message ?? "";
            List<tDocument> attachmentListCopy = attachmentList.ToList();
            List<Tuple<int, string>> cidsInHtml = GetCIDsFromHtml(message);
            foreach (var intextDocumentData in cidsInHtml)
            {
                for (int i = 0; i < attachmentListCopy.Count(); i++)
                {
                    if (attachmentListCopy[i].iDocumentId == intextDocumentData.Item1)
                    {
                        attachmentListCopy.RemoveAt(i);
                    }
                }

                // string.Replace swaps every occurrence of the token, so a token repeated in the
                // text is fully handled on its first pass.
                message = message.Replace(intextDocumentData.Item2, UrlHelper.DefaultAction("Get", "Document", new { id = intextDocumentData.Item1 }));
            }

            newAttachmentList = attachmentListCopy;
            return message;
        }

        /// <summary>
        /// Variant without attachment bookkeeping. The tenant id is added to the route only when it
        /// is positive, so the default of -1 leaves it out.
        /// </summary>
        public static string InsertIntextImageToHtml(string message, int tenantId = -1)
        {
            message = message ?? "";
            var cidsInHtml = new List<Tuple<int, string>>();
            cidsInHtml = GetCIDsFromHtml(message, true);
            foreach (var intextDocumentData in cidsInHtml)
            {
                RouteValueDictionary routeValueDictionary = new RouteValueDictionary();
                routeValueDictionary.Add("Id", intextDocumentData.Item1);
                if (tenantId > 0)
                {
                    routeValueDictionary.Add("tenantId", tenantId);
                }

                message = message.Replace(intextDocumentData.Item2, UrlHelper.DefaultAction("Get", "Document", routeValueDictionary));
            }
            // Runs after the tokens are resolved: img tags whose src still points at a raw cid:
            // GUID are replaced by a localized placeholder.
            message = ReplaceInvalidIntextElements(message);
            return message;
        }

        private static string ReplaceInvalidIntextElements(string message)
        {
            string imageFileText = "<span>[" + Mimerex.WebApp.Resources.Localization.ImageFile + "]</span>";
            // Matches src="cid:<GUID>" with optional spaces around the equals sign; only tags
            // whose src has this exact form are replaced.
            Regex regexSrc = new Regex("src[ ]*=[ ]*\"cid:[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}\"");
            Regex regex = new Regex("<img\\b[^>]*>");
            // Matches are taken from the text before any replacement; each Replace swaps every
            // identical tag at once.
            List<Match> matches = regex.Matches(message).Cast<Match>().ToList();
            foreach (Match match in matches)
            {
                if (regexSrc.IsMatch(match.Value))
                {
                    message = message.Replace(match.Value, imageFileText);
                }
            }

            return message;
        }

        /// <summary>
        /// Resolves each token against the temporary store for uniqueUploadId and produces
        /// Document/Temporary URLs that carry a stored entry's key plus the upload id.
        /// </summary>
        public static string InsertIntextImageTemporaryToHtml(string message, Guid uniqueUploadId)
        {
            message = message ?? "";
            ITemporaryDocumentsStore temporaryStorage = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            List<Tuple<int, string>> cidsInHtml = GetCIDsFromHtml(message);
            foreach (var intextDocumentData in cidsInHtml)
            {
                // The store contents are read again for every token, so copies made for earlier
                // tokens are visible to later ones.
                var storedDocuments = temporaryStorage.GetFiles(uniqueUploadId);
                // Entries for this document are ordered first, and only the first entry is examined
                // because of the break below. If its OriginalId differs, the document is copied and
                // the new key is used; otherwise the existing key is reused.
                foreach (var annexKey in storedDocuments.Keys.OrderBy(k => storedDocuments[k].OriginalId == intextDocumentData.Item1 ? 0 : 1))
                {
                    Guid newAnnexKey = Guid.Empty;
                    if (storedDocuments[annexKey].OriginalId != intextDocumentData.Item1)
                    {
                        // The key of the last entry returned by Copy is used as the id of the
                        // copied document.
                        newAnnexKey = temporaryStorage.Copy(uniqueUploadId, intextDocumentData.Item1).LastOrDefault().Key;
                    }

                    string newUrlDefaultAction = UrlHelper.DefaultAction("Temporary", "Document", new { id = newAnnexKey == Guid.Empty ? annexKey : newAnnexKey, uniqueId = uniqueUploadId });
                    message = message.Replace(intextDocumentData.Item2, newUrlDefaultAction);
                    break;
                }

                // With an empty store the loop above does not run, so the document is copied in
                // and its new key is used.
                if (storedDocuments.Count == 0)
                {
                    Guid newAnnexKey = temporaryStorage.Copy(uniqueUploadId, intextDocumentData.Item1).LastOrDefault().Key;
                    string newUrlDefaultAction = UrlHelper.DefaultAction("Temporary", "Document", new { id = newAnnexKey, uniqueId = uniqueUploadId });
                    message = message.Replace(intextDocumentData.Item2, newUrlDefaultAction);
                }
            }
            return message;
        }

        /// <summary>
        /// Projects the document ids of the tokens in their order of appearance.
        /// </summary>
        public static IEnumerable<int> GetIntextImgCIDsFromHtml(string message)
        {
            return GetCIDsFromHtml(message).Select(i => i.Item1);
        }

        /// <summary>
        /// Keeps only tokens that sit inside a tag, that is, where the nearest '&lt;' before the
        /// token comes after the nearest '&gt;'. In &lt;img src="[$cid:42$]"&gt; the token is kept
        /// with id 42; the same token in plain text after a closed tag is skipped. Each result
        /// holds the id and the exact token text, and orderDesc sorts the results by descending
        /// position.
        /// </summary>
        public static List<Tuple<int, string>> GetCIDsFromHtml(string message, bool orderDesc = false)
        {
            List<Tuple<int, string>> intextDocumentDataList = new List<Tuple<int, string>>();
            Regex regex = new Regex(@"(\[\$cid:[0-9]+\$\])");
            MatchCollection matchCollection = regex.Matches(message);
            IList<Match> matches;
            if (!orderDesc)
            {
                matches = matchCollection.Cast<Match>().ToList();
            }
            else
            {
                matches = matchCollection.Cast<Match>().OrderByDescending(m => m.Index).ToList();
            }

            foreach (var match in matches)
            {
                int lastStartIndex = message.Substring(0, match.Index).LastIndexOf('<');
                int lastEndIndex = message.Substring(0, match.Index).LastIndexOf('>');
                // An index of -1 means no tag was opened before the token. The two indexes can be
                // equal only when both are -1, which the second test excludes.
                if (lastStartIndex >= lastEndIndex && lastStartIndex != -1)
                {
                    string cid = match.Value.Replace("[$cid:", "");
                    cid = cid.Replace("$]", "");
                    // Convert.ToInt32 throws OverflowException for a digit run beyond the int
                    // range.
                    int id = Convert.ToInt32(cid);
                    intextDocumentDataList.Add(new Tuple<int, string>(id, match.Value));
                }
            }

            return intextDocumentDataList;
        }

        /// <summary>
        /// Splits on commas and trims spaces and dots from both ends, so " .pdf, DOC ," yields pdf
        /// and DOC; empty items are dropped. Evaluation is deferred, so every enumeration splits
        /// the string again.
        /// </summary>
        private static IEnumerable<string> ParseExtensionsList(string extensions)
        {
            if (extensions == null)
            {
                return Enumerable.Empty<string>();
            }

            char[] trimChars = { ' ', '.' };
            return extensions.Split(',')
                .Select(p => p.Trim(trimChars))
                .Where(s => !string.IsNullOrEmpty(s));
        }

        /// <summary>
        /// Looks up the extension in the built-in table of the ASP.NET Core provider; an unknown or
        /// missing extension gives the default.
        /// </summary>
        public static string GetMimeType(string fileName, string defaultMimeType = "application/octet-stream")
        {
            var provider = new FileExtensionContentTypeProvider();
            if (!provider.TryGetContentType(fileName, out string mimeType))
            {
                mimeType = defaultMimeType;
            }

            return mimeType;
        }

        /// <summary>
        /// Detects the format from the content, not the name. Any exception while reading, and any
        /// format that is unrecognised or not listed, gives the default.
        /// </summary>
        public static string GetImageMimeType(byte[] data, string defaultMimeType = "image/jpeg")
        {
            try
            {
                // The bytes are copied into SkiaSharp data for the codec; the data and the codec
                // are both disposed on exit.
                using var sKData = SKData.CreateCopy(data);
                using var codec = SKCodec.Create(sKData);
                if (codec == null)
                {
                    return defaultMimeType;
                }

                return codec.EncodedFormat switch
                {
                    SKEncodedImageFormat.Jpeg => "image/jpeg",
                    SKEncodedImageFormat.Png => "image/png",
                    SKEncodedImageFormat.Gif => "image/gif",
                    SKEncodedImageFormat.Bmp => "image/bmp",
                    SKEncodedImageFormat.Webp => "image/webp",
                    SKEncodedImageFormat.Ico => "image/x-icon",
                    _ => defaultMimeType
                };
            }
            catch
            {
                return defaultMimeType;
            }
        }
    }
}
