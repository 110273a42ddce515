/*
 * Builds the data behind sending asset-check notification messages. The static Get factory
 * collects, inside one connection scope, the localized notification texts, a sender address, the
 * receiver count and a new upload id. EnabledLocales queries the database for the locales shown in
 * a dropdown. AssetCheckNotificationLocale holds one locale's subject and text, with flags saying
 * whether either needs updating. AssetCheckReceivers pairs a person's email with an optional
 * locale id.
 */
using Mimerex.API.AM;
using Mimerex.API.Common;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;
using Dapper;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Intermediate support class for sending message to people responsible for the product.
    /// </summary>
    public class AssetCheckSendMessageModel
    {
        public List<AssetCheckNotificationLocale> NotificationLocales { get; set; }
        public string From { get; set; }
        public int NumberOfRecivers { get; set; }
        public Guid UniqueUploadId { get; set; }
        public string Text { get; set; }
        public bool NotUpdated { get; set; }
        public bool IsPopup { get; set; }

        /// <summary>
        /// Method puling data to dropdown.
        /// </summary>
        /// <param name="assetCheckService">Service providing the notifications and their receivers.</param>
        /// <returns>Filled model.</returns>
        public static AssetCheckSendMessageModel Get(IAssetCheckService assetCheckService)
        {
            // The service calls and property reads below run while this scope is open, and it is
            // disposed once the model is returned.
            using (ConnectionScope.Get())
            {
                AssetCheckSendMessageModel send = new AssetCheckSendMessageModel();
                send.NotificationLocales = assetCheckService.GetLocalizedNotifications();
                // Uses the inventory-specific sender address unless it is null or empty, in which
                // case the standard sender address is used.
                send.From = String.IsNullOrEmpty(DbProperty.Inventory_SenderAddress) ? DbProperty.MimerexStandardSenderAddress : DbProperty.Inventory_SenderAddress;
                // Only the number of receivers is kept on the model, not the receivers themselves.
                send.NumberOfRecivers = assetCheckService.GetNotificationReceivers().Count;
                // A new Guid is generated on every call, so each built model has its own upload
                // id.
                send.UniqueUploadId = Guid.NewGuid();
                // This is read before the loop below rewrites each locale's Text, so it keeps the
                // default locale's text without the ReplaceMyAsset change. It is null when no
                // locale is flagged as default.
                send.Text = send.NotificationLocales.Where(x => x.defaultLocale).Select(x => x.Text).FirstOrDefault();
                // True if any locale has its text or its subject flagged as needing an update.
                send.NotUpdated = send.NotificationLocales.Any(x => x.TextNeedsUpdate || x.SubjectNeedsUpdate);

                foreach (var notificationLocale in send.NotificationLocales)
                {
                    // Each locale's text is overwritten using that same locale's MyAsset value.
                    notificationLocale.Text = AssetAssignment.ReplaceMyAsset(notificationLocale.Text, notificationLocale.MyAsset);
                }

                return send;
            }
        }

        /// <summary>
        /// Method pulling the default locale first, followed by the other locales that are enabled for inventory.
        /// </summary>
        public IEnumerable<SelectListItem> EnabledLocales
        {
            get
            {
                using (ScopeInfo scopeInfo = ConnectionScope.Get())
                {
                    // Returns only enabled locales that have both a ConfirmationNotificationText
                    // row and a ConfirmationNotificationSubject row under AssetCheckSettings,
                    // sorted by name. The database's default locale is left out here because it is
                    // added separately at the top of the list.
                    IEnumerable<dynamic> enabledLocales = scopeInfo.Connection.Query(@"
SELECT tL.iLocaleId, tL.sLocale FROM tLocalization tLT
LEFT JOIN tLocale tL ON tLT.iLocaleId = tL.iLocaleId
JOIN tLocalization tLS ON tLS.iLocaleId = tL.iLocaleId AND tLS.sTable = 'AssetCheckSettings' AND tLS.sAttribute = 'ConfirmationNotificationSubject' AND tL.bLocaleEnabled = 1
WHERE tLT.sTable = 'AssetCheckSettings' AND tLT.sAttribute = 'ConfirmationNotificationText' AND tL.bLocaleEnabled = 1 AND tL.iLocaleId != (SELECT iDbLocaleId FROM tDb)
ORDER BY sLocale", new { }, scopeInfo.Transaction);

                    List<SelectListItem> list = new List<SelectListItem>();
                    dynamic defaultLocale = scopeInfo.Connection.Query("SELECT sLocale, iLocaleId FROM tLocale WHERE iLocaleId = (SELECT iDbLocaleId FROM tDb)", null, scopeInfo.Transaction).FirstOrDefault();

                    /// Add default locale
                    list.Add(new SelectListItem()
                    {
                        Value = defaultLocale.iLocaleId.ToString(),
                        Text = String.Format(Localization.MIMEREXLanguage, defaultLocale.sLocale)
                    });

                    // Enabled locales follow the default entry and show their raw locale name,
                    // while the default entry's text goes through the localized language format
                    // string.
                    list.AddRange(enabledLocales.Select(locale => new SelectListItem()
                    {
                        Selected = false,
                        Value = locale.iLocaleId.ToString(),
                        Text = locale.sLocale
                    }).ToList());

                    return list;
                }
            }
        }
    }

    public class AssetCheckNotificationLocale
    {
        public int iLocaleId { get; set; }
        public string Text { get; set; }
        public string Subject { get; set; }
        public string MyAsset { get; set; }
        public bool defaultLocale { get; set; }
        public bool TextNeedsUpdate { get; set; }
        public bool SubjectNeedsUpdate { get; set; }
    }

    public class AssetCheckReceivers
    {
        public int? iPersonLocaleId { get; set; }
        public string sPersonEmail { get; set; }
    }
}
