namespace Mimerex.API.Common.Service.Implementation;

/// <summary>
///   Logs rights changes to both the database and audit log.
/// </summary>
internal class RightsChangeLoggerService : ServiceBase, IRightsChangeLoggerService
{
	/// <summary>
	///   Service for logging rights changes to the database.
	/// </summary>
	private readonly IRightsChangeDBLoggerService dbLogger;

	/// <summary>
	///   Service for logging rights changes to the audit log.
	/// </summary>
	private readonly IRightsChangeAuditLoggerService auditLogger;

	/// <summary>
	///   Initializes a new instance of the <see cref="RightsChangeLoggerService" /> class.
	/// </summary>
	/// <param name="dbLoggerService">An instance of <see cref="IRightsChangeDBLoggerService" />.</param>
	/// <param name="auditLoggerService">An instance of <see cref="IRightsChangeAuditLoggerService" />.</param>
	public RightsChangeLoggerService(IRightsChangeDBLoggerService dbLoggerService, IRightsChangeAuditLoggerService auditLoggerService)
	{
		this.dbLogger = dbLoggerService;
		this.auditLogger = auditLoggerService;
	}

	/// <inheritdoc />
	public void SectionRights(Operation operation, tHdSectionRights newValues, int? rightId, int authorId)
	{
		// The database record is written before the audit record; if the database logger throws,
		// no audit entry is written for this change.
		this.dbLogger.SectionRights(operation, newValues, rightId, authorId);
		this.auditLogger.SectionRights(operation, newValues, rightId, authorId);
	}

	/// <inheritdoc />
	public void SectionsRightsForSection(Operation operation, int sectionId, int authorId)
	{
		// Same order as every method here: database first, then audit, with no transaction joining
		// the two writes.
		this.dbLogger.SectionsRightsForSection(operation, sectionId, authorId);
		this.auditLogger.SectionsRightsForSection(operation, sectionId, authorId);
	}

	/// <inheritdoc />
	public void SlaRights(Operation operation, tSlaRights newValues, int? slaId, int authorId)
	{
		this.dbLogger.SlaRights(operation, newValues, slaId, authorId);
		this.auditLogger.SlaRights(operation, newValues, slaId, authorId);
	}

	/// <inheritdoc />
	public void SlaRightsForSection(Operation operation, int sectionId, int authorId)
	{
		this.dbLogger.SlaRightsForSection(operation, sectionId, authorId);
		this.auditLogger.SlaRightsForSection(operation, sectionId, authorId);
	}

	/// <inheritdoc />
	public void UserSecurityRight(Operation operation, tblUserNodeRight newValues, int? rightId, int authorId)
	{
		this.dbLogger.UserSecurityRight(operation, newValues, rightId, authorId);
		this.auditLogger.UserSecurityRight(operation, newValues, rightId, authorId);
	}

	/// <inheritdoc />
	public void InheritanceForSection(LogOperation.Operation operation, int sectionId, int authorId)
	{
		// Takes LogOperation.Operation where the other methods take Operation; both loggers
		// receive the value unchanged.
		this.dbLogger.InheritanceForSection(operation, sectionId, authorId);
		this.auditLogger.InheritanceForSection(operation, sectionId, authorId);
	}
}
