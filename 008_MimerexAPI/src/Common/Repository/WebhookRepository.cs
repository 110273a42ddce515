/*
 * Reads, creates, updates, deletes and enables or disables Webhook rows, and selects the enabled
 * webhooks that match a ticket or object event. Plain CRUD goes through the RepositoryBase
 * helpers. The other methods open a scope from the shared dbContext, run Dapper inside the scope's
 * transaction, and dispose the scope on return. Each event query is tied to one fixed TopicId (1
 * to 5) and mostly treats a null filter column on a webhook as matching anything.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.Common.Repository;
// The entity, not the static entry point Mimerex.API.Common.Webhook of the enclosing namespace.
using Webhook = Mimerex.API.Common.Model.Database.Webhook;

/// <summary>
/// Every method writes a trace log entry with its key arguments before it touches the database.
/// </summary>
internal class WebhookRepository : RepositoryBase, IWebhookRepository
{
  public WebhookRepository(IDbContext dbContext)
    : base(dbContext)
  {
  }

  public Webhook GetById(int id)
  {
    Log.Trace("{Id}", id);
    return Get<Webhook>(id);
  }

  /// <summary>
  /// Reads the topic by key with Dapper.Contrib's Get in its own scope rather than through
  /// RepositoryBase, and returns null when no row has that key.
  /// </summary>
  public WebhookTopic GetTopicById(int topicId)
  {
    Log.Trace("{TopicId}", topicId);
    using var scope = dbContext.GetScope();
    return scope.Connection.Get<WebhookTopic>(topicId, scope.Transaction);
  }

  /// <summary>
  /// Returns the number of affected rows, so 0 means that no webhook has that id.
  /// </summary>
  public int EnableOrDisable(int id, bool enable)
  {
    Log.Trace("{Id} {Enable}", id, enable);
    using var scope = dbContext.GetScope();
    var sql = "update Webhook set Enabled = @enable where id = @id";
    return scope.Connection.Execute(sql, new { id, enable }, scope.Transaction);
  }

  public long Create(Webhook webhook)
  {
    Log.Trace("{Webhook}", webhook);
    return Create<Webhook>(webhook);
  }

  public bool Delete(Webhook webhook)
  {
    Log.Trace("{Webhook}", webhook);
    return Delete<Webhook>(webhook);
  }

  public bool Update(Webhook webhook)
  {
    Log.Trace("{Webhook}", webhook);
    return Update<Webhook>(webhook);
  }

  /// <summary>
  /// Dapper expands changedFields into the IN list, so an empty list matches no webhook, and
  /// neither does an unknown ticket id.
  /// </summary>
  public IEnumerable<Webhook> GetForTicketChanges(int ticketId, IEnumerable<string> changedFields)
  {
    Log.Trace("{TicketId} {ChangedFieldsCount}", ticketId, changedFields?.Count() ?? 0);
    using var scope = dbContext.GetScope();
    // Each changedFields entry must equal sTable + '.' + sColumn from tColumn. A webhook with a
    // null ColumnId never matches, while a null SectionId or TicketTypeId falls back to the
    // ticket's own value and so matches any.
    var sql = @"select w.*
from tHdTicket t
join tHdSection s on s.iHdSectionId = t.liHdTicketHdSectionId
join Webhook w on w.TopicId = 2 and w.[Enabled] = 1
where t.iHdTicketId = @ticketId
	and isnull(w.SectionId, s.iHdSectionId) = s.iHdSectionId
	and isnull(w.TicketTypeId, s.TicketTypeId) = s.TicketTypeId
	and w.ColumnId in (select iColumnId from tColumn where sTable + '.' + sColumn in @changedFields)";

    return scope.Connection.Query<Webhook>(sql, new { ticketId, changedFields }, scope.Transaction);
  }

  public IEnumerable<Webhook> GetForTicketTransitionsToStatus(int ticketId, int stateId)
  {
    Log.Trace("{TicketId} {StateId}", ticketId, stateId);
    using var scope = dbContext.GetScope();
    // Unlike the field-change query, TicketTypeId is joined by strict equality, so a webhook with
    // a null TicketTypeId never fires here; a null SectionId still matches any section.
    var sql = @"select w.*
from tHdTicket t
join Webhook w on w.TopicId = 1 and w.[Enabled] = 1 and w.TicketStateId = @stateId
join tHdSection s on s.iHdSectionId = t.liHdTicketHdSectionId and s.TicketTypeId = w.TicketTypeId
where t.iHdTicketId = @ticketId
	and isnull(w.SectionId, s.iHdSectionId) = s.iHdSectionId";

    return scope.Connection.Query<Webhook>(sql, new { ticketId, stateId }, scope.Transaction);
  }

  public IEnumerable<Webhook> GetForObjectCreated(int objectId)
  {
    Log.Trace("{ObjectId}", objectId);
    using var scope = dbContext.GetScope();
    // ParentNodeId matches only when a tblNodeParent row links that parent to the created node; a
    // null NodeClassId or ParentNodeId matches any node.
    var sql = @"select w.*
from tblNode n
join Webhook w on w.TopicId = 3 and w.[Enabled] = 1
where n.intNodeId = @objectId
	and (w.NodeClassId is null or w.NodeClassId = n.lintClassId)
	and (w.ParentNodeId is null or exists(select top 1 1 from tblNodeParent np where np.lintParentNodeId = w.ParentNodeId and np.lintNodeId = @objectId))";

    return scope.Connection.Query<Webhook>(sql, new { objectId }, scope.Transaction);
  }

  public IEnumerable<Webhook> GetForObjectMoved(int objectId, int? oldParentObjectId)
  {
    Log.Trace("{ObjectId} {OldParentObjectId}", objectId, oldParentObjectId);
    using var scope = dbContext.GetScope();
    // MovedFromNodeId is checked against the tblNodeParent rows of oldParentObjectId, and
    // MovedToNodeId against those of the moved node. When oldParentObjectId is null that test
    // finds no row, so only webhooks without a MovedFromNodeId can match.
    var sql = @"select w.*
from tblNode n
join Webhook w on w.TopicId = 4 and w.[Enabled] = 1
where n.intNodeId = @objectId
	and (w.NodeClassId is null or w.NodeClassId = n.lintClassId)
	and (w.MovedFromNodeId is null or exists(select top 1 1 from tblNodeParent np where np.lintParentNodeId = w.MovedFromNodeId and np.lintNodeId = @oldParentObjectId))
	and (w.MovedToNodeId is null or exists(select top 1 1 from tblNodeParent np where np.lintParentNodeId = w.MovedToNodeId and np.lintNodeId = @objectId))";

    return scope.Connection.Query<Webhook>(sql, new { objectId, oldParentObjectId }, scope.Transaction);
  }

  /// <summary>
  /// dataTypeId only chooses how the webhook's stored NodePropertyNewValue is converted before the
  /// comparison. The property's column is resolved inside the batch from tblKind.
  /// </summary>
  public IEnumerable<Webhook> GetForObjectPropertyChanged(int objectId, int propertyKindId, KindDataType.KindDataTypeIdEnum dataTypeId)
  {
    Log.Trace("{ObjectId} {PropertyKindId}", objectId, propertyKindId);
    // Date, User and Float kinds compare converted values, so stored text '1.0' equals a float
    // value of 1. try_convert yields null for unparsable text, and that comparison is never true,
    // so such a webhook does not fire. Other kinds compare the raw text.
    string toSysValue = dataTypeId switch
    {
      KindDataType.KindDataTypeIdEnum.Date => "try_convert(date, w.NodePropertyNewValue)",
      KindDataType.KindDataTypeIdEnum.User => "try_convert(int, w.NodePropertyNewValue)",
      KindDataType.KindDataTypeIdEnum.Float => "try_convert(float, w.NodePropertyNewValue)",
      _ => "w.NodePropertyNewValue"
    };

    using var scope = dbContext.GetScope();
    // The batch reads ColumnName for the kind and builds dynamic SQL that compares against that
    // bracketed NodeCust column, with toSysValue already concatenated in C#. sp_executesql then
    // runs it with both ids passed as parameters.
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
    and (w.NodePropertyNewValue is null or " + toSysValue + @" = nc.['+@columnName+'])
	and (w.NodeClassId is null or w.NodeClassId = n.lintClassId)
	and (w.ParentNodeId is null or 
		exists(select top 1 1 
			from tblNodeParent np 
			where np.lintParentNodeId = w.ParentNodeId and np.lintNodeId = n.intNodeId
		))'

exec sp_executesql @sql, N'@objectId int, @propertyKindId int', @objectId, @propertyKindId";

    return scope.Connection.Query<Webhook>(sql, new { objectId, propertyKindId }, scope.Transaction);
  }
}
