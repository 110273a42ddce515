/*
 * Loads a service section for display together with its new-ticket form items, its SLA rights and
 * its section rights. All the queries run in one ConnectionScope and reuse its connection and
 * transaction. CustomNotification supplies one entry per NotificationKind name, read from email
 * templates or left at defaults, so both of its lists line up by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Metadata;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Dapper;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Mimerex.WebApp.Infrastructure;
using System.Threading;

namespace Mimerex.WebApp.Models
{
    public class SectionDetailsModel : tHdSection
    {
        public SectionDetailsModel()
            : base()
        {
        }

        [DisplayFieldsProperty]
        [Display(Name = nameof(Localization.TicketType), ResourceType = typeof(Localization))]
        public string TicketType { get; set; }

        public string sectionShortcut { get; set; }
        public string CustomDescriptionFieldName { get; set; }

        public List<ItemModel> NewTicketFormItems { get; set; }
        public List<SectionSlas> Sla { get; set; }
        public List<SectionRight> Rights { get; set; }

        /// <summary>
        /// Returns a new model built from the first query's row, and the instance it is called on
        /// is not filled. SingleOrDefault throws when more than one row matches the id.
        /// </summary>
        public async Task<SectionDetailsModel> GetAsync(int id, INewTicketSectionFormService sectionFormService, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();
            // For a shortcut section, one with a TargetHdSectionId, bHdSectionFolder is forced to
            // false. The shortcut's target name is returned as sectionShortcut.
            string sql = @"
                    SELECT s1.iHdSectionId
                        ,s1.sHdSection
                        ,s1.sHdSectionShort
                        ,s1.mHdSectionDesc
                        ,s1.DescriptionHtml
                        ,s1.UseDescriptionFieldName
                        ,s1.ObjectsFieldName
                        ,s1.DescriptionFieldName
                        ,s1.sHdSectionEmail
                        ,s1.sHdSectionPhone
                        ,bHdSectionFolder = CASE WHEN (s1.TargetHdSectionId IS NULL)
                                            THEN s1.bHdSectionFolder
                                            ELSE CAST (0 AS BIT)
                                            END
                        ,s1.TileColor
                        ,s1.TileType
                        ,s1.TargetHdSectionId
                        ,s1.dHdSectionRemoved
                        ,TicketType 
                        ,s2.sHdSection sectionShortcut
                        ,s1.LibraryIconId
                        ,s1.HomePage
                        ,s1.sHdSectionNewHdTicketUrl
                        ,s1.TicketTypeId
                        ,s1.ShowInServiceCatalog
                    FROM tHdSection s1
                    LEFT JOIN TicketType ON s1.TicketTypeId = TicketType.id
                    LEFT JOIN tHdSection s2 ON s1.TargetHdSectionId = s2.iHdSectionId
                    WHERE s1.iHdSectionId = @iHdSectionId";
            var model = scope.Connection.Query<SectionDetailsModel>(sql, new { iHdSectionId = id }, scope.Transaction).SingleOrDefault();

            // Form items are loaded only when the section has no custom new-ticket URL. Their
            // labels use the default database culture, not the current person's locale.
            if (string.IsNullOrEmpty(model.sHdSectionNewHdTicketUrl))
            {
                model.NewTicketFormItems = (await sectionFormService.GetFormItemsAsync(id, tLocale.GetDefaultDbCultureInfo().LCID, cancellationToken)).ToList();
                // When the section defines an objects field name, every form column of type
                // Objects takes that name as its title.
                if (!string.IsNullOrEmpty(model.ObjectsFieldName))
                {
                    var cols = model.NewTicketFormItems.OfType<ColumnModel>().Where(c => c.SpecificColumnType == SpecificColumnType.Objects);
                    foreach (ColumnModel c in cols)
                    {
                        c.Title = model.ObjectsFieldName;
                    }
                }
            }

            // Rights are read from the section named by SlaRightsSectionId on the requested
            // section, which need not be the section itself. Name is the role name when there is a
            // role and the person name otherwise. GROUP BY merges the entries that repeat across
            // several SLAs. With the left join, role-only rows have a NULL dPersonRemoved and so
            // pass the removed-person filter.
            var sql2 = @"SELECT 
    IsPerson, 
    Name,
    iPersonId PersonId, 
    PersonPortraitHash
FROM (select CASE WHEN sr.liSlaRightsPersonId IS NULL THEN 0 ELSE 1 END AS IsPerson, case when r.iRoleId is null then p.sPerson else r.sRole end as Name, p.PersonPortraitHash, p.iPersonId
from (tSlaRights as sr left join tRole as r on r.iRoleId=sr.liSlaRightsRoleId) 
left join tPerson as p on p.iPersonId=sr.liSlaRightsPersonId 
inner join tSla ON iSlaId = liSlaRightsSlaId 
inner join tHdSection hds on hds.iHdSectionId = @iHdSectionId
where sr.liHdSectionId=hds.SlaRightsSectionId AND tSla.dSlaRemoved IS NULL AND p.dPersonRemoved IS NULL) GC
GROUP BY IsPerson, Name, iPersonId, PersonPortraitHash
ORDER BY Name";
            model.Sla = scope.Connection.Query<SectionSlas>(sql2, new { iHdSectionId = id }, scope.Transaction).ToList();

            // As with the SLA query, rows for a role only have a NULL tPerson.dPersonRemoved, so
            // they are kept, while rows for removed persons are dropped.
            var sql3 = @"SELECT
                      sRole Role
                      ,sPerson Person
                      ,iPersonId PersonId
                      ,PersonPortraitHash
                      ,Solver
                      ,MainSolver
                      ,Manager
                      ,Reader
                   ,ExceptionalSolver
                      ,TicketReporter
                  FROM tHdSectionRights
                  LEFT JOIN tRole ON tHdSectionRights.liHdSectionRightsRoleId = tRole.iRoleId
                  LEFT JOIN tPerson ON tHdSectionRights.liHdSectionRightsPersonId = tPerson.iPersonId
                  WHERE liHdSectionRightsHdSectionId = @SectionId AND tPerson.dPersonRemoved IS NULL
                  ORDER BY sPerson, sRole";
            model.Rights = scope.Connection.Query<SectionRight>(sql3, new { SectionId = id }, scope.Transaction).ToList();

            int localeId = Infrastructure.PersonPrincipal.CurrentPerson.LocaleId();
            // QueryFirstAsync throws if the section row has no result.
            model.CustomDescriptionFieldName = await scope.Connection.QueryFirstAsync<string>("select DescriptionFieldName from tHdSection where iHdSectionId = @SectionId", new { SectionId = id }, scope.Transaction);

            return model;
        }
    }

    /// <summary>
    /// One row of the SLA rights query, where PersonId is null for role entries.
    /// </summary>
    public class SectionSlas
    {
        public string Name { get; set; }
        public bool IsPerson { get; set; }
        public int? PersonId { get; set; }
        public string PersonPortraitHash { get; set; }
    }


    public class CustomNotification
    {
        public bool UseCustom { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Runs one query per NotificationKind name, in the order Enum.GetNames returns. A kind
        /// without a template gets a default instance, with UseCustom false and null texts, so the
        /// list always has one entry per kind. SingleOrDefault throws if a section has two
        /// templates for the same kind.
        /// </summary>
        public static List<CustomNotification> GetCustomNotifications(int sectionId)
        {
            var customNotifications = new List<CustomNotification>();
            using (var scope = ConnectionScope.Get())
            {
                foreach (string kind in Enum.GetNames(typeof(NotificationKind)))
                {
                    var query = @"select bActive as UseCustom, mSubject as Subject, mTextBody as Message from tEmailTemplate where liHdSectionId = @sectionId and sNotificationKind = @kind";
                    var notification = scope.Connection.Query<CustomNotification>(query, new { sectionId = sectionId, kind = kind }, transaction: scope.Transaction).SingleOrDefault()??new CustomNotification();
                    customNotifications.Add(notification);
                }
            }
            return customNotifications;
        }

        /// <summary>
        /// The enum names serve only to match the count and order of GetCustomNotifications, with
        /// every entry left at its defaults.
        /// </summary>
        public static List<CustomNotification> GetEmptyCustomNotifications()
        {
            var customNotifications = new List<CustomNotification>();
            foreach (string kind in Enum.GetNames(typeof(NotificationKind)))
            {
                var notification = new CustomNotification();
                customNotifications.Add(notification);
            }
            return customNotifications;
        }
    }
}
