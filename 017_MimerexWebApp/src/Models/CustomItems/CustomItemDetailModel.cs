/*
 * Loads everything the detail page of a custom column shows in one round trip: the column row in
 * the current user's locale, its values in display order, the ticket types that use it and the
 * active sections whose forms show it. The four result sets are read in the order the batch
 * returns them. UsedInEntitesClass carries the name, id and tile icon of each user of the column.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Repository.Common;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.CustomItems
{
    public class CustomItemDetailModel : tColumn
    {
        public IEnumerable<tColumnValue> ColumnValues { get; set; } = new List<tColumnValue>();

        public IEnumerable<UsedInEntitesClass> UsedInSections { get; set; } = new List<UsedInEntitesClass>();

        public IEnumerable<UsedInEntitesClass> UsedInProcesses { get; set; } = new List<UsedInEntitesClass>();

        public static CustomItemDetailModel GetById(int id)
        {
            CustomItemDetailModel result = new CustomItemDetailModel();
            // Ids below 1 get an empty model without touching the database.
            if (id < 1)
            {
                return result;
            }

            using (var connectScope = ConnectionScope.Get())
            {
                var conn = connectScope.Connection;
                // The third query lists ticket types that hold the column directly or on a
                // status-transition form of one of their states. The fourth lists sections that
                // show it on the new-ticket form or on the transition form of a state with
                // behavior 1, skipping sections with their own new-ticket URL or a removal date.
                // UNION drops duplicate rows.
                using var multi = conn.QueryMultiple(@"select * from vColumnLoc where iColumnId=@id and ColumnLocaleId = @columnLocaleId; 
                                                                    SELECT * FROM tColumnValue WHERE liColumnId = @id ORDER BY nOrder;
select TT.id, TicketType as [Name] from TicketType TT 
left join TicketTypeColumn TTC on TT.id = TTC.TicketTypeId 
where TTC.ColumnId = @id

union

select TT.id, TicketType as [Name] from TicketType TT
where exists (
    select 1 from TicketState TS
    join TicketStatusTransitionFormColumn TSTFC on TSTFC.StatusId = TS.id and TSTFC.ColumnId = @id
    where TS.TicketTypeId = TT.id
);

select iHdSectionId id, sHdSection as [Name], LibraryIconId ImgId, TileColor BackgroundColor, TileType from tHdSection S
join NewTicketFormColumn NTFC on S.iHdSectionId = NTFC.SectionId and NTFC.ColumnId = @id
where S.sHdSectionNewHdTicketUrl is null and S.dHdSectionRemoved is null

union 

select iHdSectionId id, sHdSection as [Name], LibraryIconId ImgId, TileColor BackgroundColor, TileType from tHdSection S
join TicketState TS on TS.TicketTypeId =  S.TicketTypeId and TS.TicketStateBehaviorId = 1
join TicketStatusTransitionFormColumn TSRC on TSRC.StatusId = TS.id and TSRC.ColumnId = @id
where S.sHdSectionNewHdTicketUrl is null and S.dHdSectionRemoved is null;", new { id = id, columnLocaleId = PersonPrincipal.CurrentPerson.LocaleId() });
                var tmpData = multi.Read<CustomItemDetailModel>();

                // A missing column yields a model titled with the localized record-does-not-exist
                // text, and the remaining result sets are left unread.
                if (!tmpData.Any())
                {
                    result.sTitle = Localization.RecordDoesNotExist;
                    return result;
                }

                result = tmpData.First();

                if (result != null)
                {
                    result.ColumnValues = multi.Read<tColumnValue>().ToList();
                    result.UsedInProcesses = multi.Read<UsedInEntitesClass>().ToList();
                    // Splitting on ImgId maps id and Name into the item, and ImgId,
                    // BackgroundColor and TileType into the attached TileIconModel.
                    result.UsedInSections = multi.Read<UsedInEntitesClass, TileIconModel, UsedInEntitesClass>(
                        (Item, Icon) =>
                        {
                            Item.Icon = Icon;
                            return Item;
                        }, "ImgId");
                }
            }

            return result;
        }
    }

    public class UsedInEntitesClass
    {
        public TileIconModel Icon { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
