/*
 * Stores webhooks and finds the enabled ones that fire for a given ticket or object event. The
 * create, update, delete and GetById members go through RepositoryBase helpers. The lookup methods
 * open a database scope, run Dapper queries on its connection and transaction, and return Webhook
 * rows. Each lookup fixes its own TopicId and requires Enabled = 1. Most of the webhook's filter
 * columns act as wildcards: a null value matches any ticket or object, while a set value must
 * equal the event's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Database.KindDataType;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Repository.Implementation;

#region inteface

internal interface IWebhookRepository
{
    long Create(Webhook webhook);
    bool Delete(Webhook webhook);
    bool Update(Webhook webhook);
    IEnumerable<Webhook> GetForTicketChanges(int ticketId, IEnumerable<string> changedFields);
    IEnumerable<Webhook> GetForTicketTransitionsToStatus(int ticketId, int stateId);
    IEnumerable<Webhook> GetForObjectCreated(int objectId);
    IEnumerable<Webhook> GetForObjectMoved(int objectId, int? oldParentObjectId);
    IEnumerable<Webhook> GetForObjectPropertyChanged(int objectId, int propertyKindId, KindDataTypeIdEnum dataTypeId);
    WebhookTopic GetTopicById(int topicId);
    int EnableOrDisable(int id, bool enable);
    Webhook GetById(int id);
}

#endregion

#region implementation

internal class WebhookRepository : RepositoryBase, IWebhookRepository
{
    public WebhookRepository(IDbContext dbContext) : base(dbContext) { }

    public Webhook GetById(int id)
    {
        Log.Trace("{Id}", id);

        return this.Get<Webhook>(id);
    }

    public WebhookTopic GetTopicById(int topicId)
    {
        Log.Trace("{TopicId}", topicId);

        using var conn = dbContext.GetScope();

        return conn.Connection.Get<WebhookTopic>(topicId, conn.Transaction);
    }

    public int EnableOrDisable(int id, bool enable)
    {
        Log.Trace("{Id} {Enable}", id, enable);

        using var conn = dbContext.GetScope();

        var sql = """
                        update Webhook set Enabled = @enable where id = @id
                  """;

        // Returns the number of rows Dapper reports as affected, so 0 means no webhook has that
        // id.
        return conn.Connection.Execute(sql, new
        {
            id,
            enable
        }, conn.Transaction);
    }

    public long Create(Webhook webhook)
    {
        Log.Trace("{Webhook}", webhook);

        return this.Create<Webhook>(webhook);
    }

    public bool Delete(Webhook webhook)
    {
        Log.Trace("{Webhook}", webhook);

        return this.Delete<Webhook>(webhook);
    }

    public bool Update(Webhook webhook)
    {
        Log.Trace("{Webhook}", webhook);

        return this.Update<Webhook>(webhook);
    }

    public IEnumerable<Webhook> GetForTicketChanges(int ticketId, IEnumerable<string> changedFields)
    {
        Log.Trace("{TicketId} {ChangedFieldsCount}", ticketId, changedFields?.Count() ?? 0);

        using var conn = dbContext.GetScope();

        // A webhook matches when its SectionId and TicketTypeId are null or equal the ticket's
        // section values, and its ColumnId belongs to a tColumn row whose sTable + '.' + sColumn
        // name is in changedFields; Dapper expands the collection into the IN list.
        var sql = """
                  select w.*
                  from tHdTicket t
                  join tHdSection s on s.iHdSectionId = t.liHdTicketHdSectionId
                  join Webhook w on w.TopicId = 2 and w.[Enabled] = 1
                  where t.iHdTicketId = @ticketId
                  	and isnull(w.SectionId, s.iHdSectionId) = s.iHdSectionId
                  	and isnull(w.TicketTypeId, s.TicketTypeId) = s.TicketTypeId
                  	and w.ColumnId in (select iColumnId from tColumn where sTable + '.' + sColumn in @changedFields)
                  """;

        return conn.Connection.Query<Webhook>(sql, new
        {
            ticketId,
            changedFields
        }, conn.Transaction);
    }

    public IEnumerable<Webhook> GetForTicketTransitionsToStatus(int ticketId, int stateId)
    {
        Log.Trace("{TicketId} {StateId}", ticketId, stateId);

        using var conn = dbContext.GetScope();

        // Here TicketTypeId is matched by inner-join equality, so a webhook with a null
        // TicketTypeId never matches; TicketStateId must equal stateId, and only SectionId works
        // as a wildcard.
        var sql = """
                  select w.*
                  from tHdTicket t
                  join Webhook w on w.TopicId = 1 and w.[Enabled] = 1 and w.TicketStateId = @stateId
                  join tHdSection s on s.iHdSectionId = t.liHdTicketHdSectionId and s.TicketTypeId = w.TicketTypeId
                  where t.iHdTicketId = @ticketId
                  	and isnull(w.SectionId, s.iHdSectionId) = s.iHdSectionId
                  """;

        return conn.Connection.Query<Webhook>(sql, new
        {
            ticketId,
            stateId
        }, conn.Transaction);
    }

    public IEnumerable<Webhook> GetForObjectCreated(int objectId)
    {
        Log.Trace("{ObjectId}", objectId);

        using var conn = dbContext.GetScope();

        // ParentNodeId matches only when tblNodeParent has a row linking the object to that parent
        // node; NodeClassId must be null or equal the node's class.
        var sql = @"select w.*
from tblNode n
join Webhook w on w.TopicId = 3 and w.[Enabled] = 1
where n.intNodeId = @objectId
	and (w.NodeClassId is null or w.NodeClassId = n.lintClassId)
	and (w.ParentNodeId is null or exists(select top 1 1 from tblNodeParent np where np.lintParentNodeId = w.ParentNodeId and np.lintNodeId = @objectId))";

        return conn.Connection.Query<Webhook>(sql, new
        {
            objectId
        }, conn.Transaction);
    }

    public IEnumerable<Webhook> GetForObjectMoved(int objectId, int? oldParentObjectId)
    {
        Log.Trace("{ObjectId} {OldParentObjectId}", objectId, oldParentObjectId);

        using var conn = dbContext.GetScope();

        // MovedFromNodeId is checked against the ancestry rows of oldParentObjectId, and
        // MovedToNodeId against those of the object. When oldParentObjectId is null that equality
        // never holds, so webhooks with MovedFromNodeId set do not match.
        var sql = @"select w.*
from tblNode n
join Webhook w on w.TopicId = 4 and w.[Enabled] = 1
where n.intNodeId = @objectId
	and (w.NodeClassId is null or w.NodeClassId = n.lintClassId)
	and (w.MovedFromNodeId is null or exists(select top 1 1 from tblNodeParent np where np.lintParentNodeId = w.MovedFromNodeId and np.lintNodeId = @oldParentObjectId))
	and (w.MovedToNodeId is null or exists(select top 1 1 from tblNodeParent np where np.lintParentNodeId = w.MovedToNodeId and np.lintNodeId = @objectId))";

        return conn.Connection.Query<Webhook>(sql, new
        {
            objectId,
            oldParentObjectId
        }, conn.Transaction);
    }

    public IEnumerable<Webhook> GetForObjectPropertyChanged(int objectId, int propertyKindId, KindDataTypeIdEnum dataTypeId)
    {
        Log.Trace("{ObjectId} {PropertyKindId}", objectId, propertyKindId);

        // The stored NodePropertyNewValue text is converted to the property's data type so it can
        // be compared with the typed column. try_convert gives NULL when conversion fails, and
        // NULL never compares equal, so such a webhook is skipped; other types compare the raw
        // value.
        var cast = dataTypeId switch
        {
            KindDataTypeIdEnum.Date => "try_convert(date, w.NodePropertyNewValue)",
            KindDataTypeIdEnum.Float => "try_convert(float, w.NodePropertyNewValue)",
            KindDataTypeIdEnum.User => "try_convert(int, w.NodePropertyNewValue)",
            _ => "w.NodePropertyNewValue"
        };

        using var conn = dbContext.GetScope();

        // The property's column name is read from tblKind at run time and quoted with quotename.
        // That is why the select is built as dynamic SQL and run by sp_executesql, with objectId
        // and propertyKindId passed as parameters. For a Date property the condition becomes
        // try_convert(date, w.NodePropertyNewValue) = nc.[column].
        var sql = @"
declare @sql nvarchar (max)
declare @columnName nvarchar (255) = (select ColumnName from tblKind where intKindId = @propertyKindId)

SET @sql = 
'select w.*
from vNodeProperty npty
join tblNode n on n.intNodeId = npty.NodeId
join Webhook w on w.TopicId = 5 and w.[Enabled] = 1
join NodeCust nc on nc.NodeId = npty.NodeId
where npty.NodeId = @objectId and npty.KindId = @propertyKindId
	and (w.NodePropertyKindId is null or w.NodePropertyKindId = npty.KindId)
    and (w.NodePropertyNewValue is null or " + cast + @" = nc.'+quotename(@columnName)+')
	and (w.NodeClassId is null or w.NodeClassId = n.lintClassId)
	and (w.ParentNodeId is null or 
		exists(select top 1 1 
			from tblNodeParent np 
			where np.lintParentNodeId = w.ParentNodeId and np.lintNodeId = n.intNodeId
		))'

exec sp_executesql @sql, N'@objectId int, @propertyKindId int', @objectId, @propertyKindId";

        return conn.Connection.Query<Webhook>(sql, new
        {
            objectId,
            propertyKindId
        }, conn.Transaction);
    }
}

#endregion
