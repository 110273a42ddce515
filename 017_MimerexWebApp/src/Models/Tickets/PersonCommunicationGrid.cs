/*
 * Lists the tickets a person has taken part in, newest activity first, as a variant of the tickets
 * grid. The person is identified by a person id, a shared email address, or both. OnInitialSelect
 * stores these values in the callback's additional parameters and the dictionary constructor reads
 * them back, so later callbacks rebuild the same grid. On a select callback the nested response
 * replaces the ticket source with a derived table of activities grouped per ticket, and each
 * ticket's latest activity time becomes the LastReaction column and the default sort. The query
 * text and its parameters are chosen by the same two conditions, so they stay in step.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using static Mimerex.WebApp.Models.Grid.WebGrid;
using Mimerex.WebApp.Resources;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.Tickets;

public class PersonCommunicationGridModel 
{
    public PersonCommunicationGrid Grid { get; set; }

    /// <summary>
    /// Wraps the grid for a view and loads its saved state right after construction.
    /// </summary>
    public PersonCommunicationGridModel()
    {
        Grid = new PersonCommunicationGrid();
        Grid.LoadState();
    }

    public PersonCommunicationGridModel(Dictionary<string, string> additionalData)
    {
        Grid = new PersonCommunicationGrid(additionalData);
        Grid.LoadState();
    }
}


public class PersonCommunicationGrid : TicketsGrid
{
    public const string PROFILE_NAME = "WebApp\\PersonCommunicationGrid";

    public int PersonId { get; private set; }
    public string SharedEmail { get; private set; }

    /// <summary>
    /// Defaults to the current person with no shared email, so only activities sent from or to that
    /// person id are listed.
    /// </summary>
    public PersonCommunicationGrid() : this(Infrastructure.PersonPrincipal.CurrentPersonId, null)
    {
    }

    public PersonCommunicationGrid(int personId, string sharedEmail) : base(PROFILE_NAME)
    {
        PersonId = personId;
        SharedEmail = sharedEmail;
        Mode = ViewMode.mSearch;

        DeclareColumns();
        ViewOptions.AllowRelationsBrowsing = false;

        DisplayOptions = new TableDisplayOptions(TableViewSettings.GetDisplaySettings(FullName) == TableDisplayMode.Full, true, true, false, false, false);
    }

    public PersonCommunicationGrid(Dictionary<string, string> additionalData) : base(additionalData, PROFILE_NAME)
    {
        // A missing or non-numeric PersonId yields 0, which switches the query to email-only
        // matching.
        PersonId = additionalData.ContainsKey("PersonId") && int.TryParse(additionalData["PersonId"], out var i) ? i : 0;
        if (additionalData.ContainsKey("SharedEmail"))
            SharedEmail = additionalData["SharedEmail"];

        Mode = ViewMode.mSearch;

        DeclareColumns();
    }

    public override void DeclareColumns()
    {
        base.DeclareColumns();

        // LastReaction is sortable, sorts descending by default and is right aligned.
        AddDbColumn(Localization.LastPersonReaction, ColumnIds.LastReaction, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfSortDesc | EGridListHeaderDataFlag.gccfAlignRight, false);
        AddDataColumn("LastReaction", false);
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // The person id and the email are written only when the matching query variant uses them;
        // with PersonId 0 the email is written even when it is null or empty.
        if (PersonId > 0)
        {
            if (string.IsNullOrEmpty(SharedEmail))
                response.AdditionalParameters["PersonId"] = PersonId.ToString();
            else
            {
                response.AdditionalParameters["PersonId"] = PersonId.ToString();
                response.AdditionalParameters["SharedEmail"] = SharedEmail;
            }
        }
        else
            response.AdditionalParameters["SharedEmail"] = SharedEmail;
    }

    /// <summary>
    /// The select takes this list's own response (the tickets grid's would list every ticket
    /// without LastReaction); the other callbacks are the tickets grid's.
    /// </summary>
    public override async Task<CallbackResponse> HandleCallbackAsync(CallbackModel model)
    {
        // A null model also goes to the base, because its callback then reads as null.
        if (model?.callback != "select")
            return await base.HandleCallbackAsync(model);

        var response = GetSelectCallbackResponse(model);
        await response.ExecuteAsync();
        return response;
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new PersonCommunicationSelectResponse(this);
        else
            return new PersonCommunicationSelectResponse(model, this);
    }

    public override string DefaultSortExpression()
    {
        // Sorts on the alias that the communication query produces, newest activity first.
        return $"LastReaction DESC";
    }

    public override string GetInitialProfileValue()
    {
        // A stored default profile is used as it is; otherwise the localized template gets "%s"
        // replaced by the current person's name, not by the name of the person being listed.
        var val = LoadDefaultStateFromDefaultProfile();
        if (val == null)
        {
            val = Localization.PersonCommunication_DefaultProfile;
            string sPerson = PersonPrincipal.CurrentPerson.sPerson;
            val = val.Replace("%s", sPerson);
        }

        return val;
    }

    public class PersonCommunicationSelectResponse : TicketsSelectResponse
    {

        protected override string GetAdditionalSelectColumns()
        {
            // Adds the aggregated time from the derived table, and the leading comma appends it to
            // the base column list.
            return ", CommunicationTickets.LastReaction";
        }

        protected override string GetFromPart()
        {
            // The derived table holds one row per ticket because the communication query groups by
            // ticket id, so the inner join lists each matching ticket once.
            return @"(" + CommunicationQuery() + @"
                    ) AS CommunicationTickets
                    INNER JOIN tHdTicket AS HDT ON CommunicationTickets.liActHdTicketId = HDT.iHdTicketId";
        }

        protected override string GetAdditionalFilters()
        {
            return "";
        }

        public PersonCommunicationSelectResponse(PersonCommunicationGrid grid) : base(grid)
        {
        }

        public PersonCommunicationSelectResponse(CallbackModel model, PersonCommunicationGrid grid) : base(model, grid)
        {
        }

        public string CommunicationQuery()
        {
            var query = "";
            // There are three variants: person id only, person id or email, and email only.
            // FormatQuery must add exactly the parameters that the chosen text uses.
            if (((PersonCommunicationGrid)_grid).PersonId > 0)
            {
                if (string.IsNullOrEmpty(((PersonCommunicationGrid)_grid).SharedEmail))
                {
                    // Keeps activities that are not removed and are dated within the last
                    // @archiveMonths months, are undated, or are all kept when @archiveBit is 1,
                    // and that the person sent or received; MAX(dAct) gives the latest such time
                    // per ticket.
                    query = @"SELECT A.liActHdTicketId, MAX(A.dAct) LastReaction
    	FROM tAct A
	    WHERE
            A.dActRemoved IS NULL AND
            ((A.dAct > DATEADD(MONTH,-@archiveMonths, GETUTCDATE()) OR A.dAct IS NULL) OR (@archiveBit = 1)) AND
            (A.liActFromPersonId = @PersonId OR 
            A.liActToPersonId = @PersonId)                                         
		GROUP BY A.liActHdTicketId";
                }
                else
                {
                    query = @"SELECT A.liActHdTicketId, MAX(A.dAct) LastReaction
    	FROM tAct A
	    WHERE
            A.dActRemoved IS NULL AND
            ((A.dAct > DATEADD(MONTH,-@archiveMonths, GETUTCDATE()) OR A.dAct IS NULL) OR (@archiveBit = 1)) AND
            (A.liActFromPersonId = @PersonId OR 
            A.liActToPersonId = @PersonId OR 
			(LOWER(A.sActFrom) LIKE '%' + LOWER(@Email) + '%' AND (
					A.sActFrom LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					A.sActFrom LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					A.sActFrom LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
					A.sActFrom = @Email
				)) OR
            LOWER(A.sActFromEmail) = LOWER(@Email) OR
            (LOWER(A.sActTo) LIKE '%' + LOWER(@Email) + '%' AND (
					A.sActTo LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					A.sActTo LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					A.sActTo LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
					A.sActTo = @Email
				)) OR 
			LOWER(A.sActToEmail) = LOWER(@Email) OR
            (LOWER(A.sActCc) LIKE '%' + LOWER(@Email) + '%' AND (
					A.sActCc LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					A.sActCc LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					A.sActCc LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
					A.sActCc = @Email
				))
            )
		GROUP BY A.liActHdTicketId";
                }
            }
            else
            {
                // Uses the same address tests as the combined variant without the person id terms,
                // so only address matches count.
                query = @"SELECT
			A.liActHdTicketId,
			MAX(A.dAct) LastReaction
		FROM
			tAct A
		WHERE
			A.dActRemoved IS NULL AND
            ((A.dAct > DATEADD(MONTH,-@archiveMonths, GETUTCDATE()) OR A.dAct IS NULL) OR (@archiveBit = 1)) AND
			    (
			    (LOWER(A.sActFrom) LIKE '%' + LOWER(@Email) + '%' AND (
					    A.sActFrom LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					    A.sActFrom LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					    A.sActFrom LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
					    A.sActFrom = @Email
				    )) OR
                LOWER(A.sActFromEmail) = LOWER(@Email) OR
                (LOWER(A.sActTo) LIKE '%' + LOWER(@Email) + '%' AND (
					    A.sActTo LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					    A.sActTo LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					    A.sActTo LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
					    A.sActTo = @Email
				    )) OR 
			    LOWER(A.sActToEmail) = LOWER(@Email) OR
                (LOWER(A.sActCc) LIKE '%' + LOWER(@Email) + '%' AND (
					    A.sActCc LIKE '%[^a-z0-9.!-_]' + @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					    A.sActCc LIKE @Email + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					    A.sActCc LIKE '%[^a-z0-9.!-_]' + @Email ESCAPE '!' OR
					    A.sActCc = @Email
				    ))
			        )
        GROUP BY A.liActHdTicketId";
            }


            return query;
        }

        protected override void FormatQuery()
        {
            base.FormatQuery();

            // Parameters are added after base.FormatQuery, and the branches mirror
            // CommunicationQuery so every @PersonId and @Email in the chosen text is bound, as
            // Int32 for the id and String for the address.
            if (((PersonCommunicationGrid)_grid).PersonId > 0)
            {
                if (string.IsNullOrEmpty(((PersonCommunicationGrid)_grid).SharedEmail))
                {
                    _whereParameters.Add("PersonId", ((PersonCommunicationGrid)_grid).PersonId, DbType.Int32, null, null, null, null);
                }
                else
                {
                    _whereParameters.Add("PersonId", ((PersonCommunicationGrid)_grid).PersonId, DbType.Int32, null, null, null, null);
                    _whereParameters.Add("Email", ((PersonCommunicationGrid)_grid).SharedEmail, DbType.String, null, null, null, null);
                }
            }
            else
            {
                _whereParameters.Add("Email", ((PersonCommunicationGrid)_grid).SharedEmail, DbType.String, null, null, null, null);
            }

        }
    }
}
