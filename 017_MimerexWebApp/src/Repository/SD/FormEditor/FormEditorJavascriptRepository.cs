/*
 * Reads and stores the custom JavaScript kept in FormScriptExtension for a form, which is attached
 * either to a ticket state or to a section. GetAsync returns the state or section row with its
 * script (null columns when none exists yet), while InsertAsync and UpdateAsync write
 * FormScriptExtension entities through Dapper.Contrib. Each method opens its own ConnectionScope
 * and runs on that scope's transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Models;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.SD.FormEditor
{
    public class FormEditorJavascriptRepository : IFormEditorJavascriptRepository
    {
        public async Task<SectionJavascriptModel> GetAsync(int? sectionId, int? statusId, CancellationToken cancellationToken)
        {

            using var scope = ConnectionScope.Get();



            // A non-null statusId takes priority and sectionId is then ignored; the left join
            // still yields a row with null id and Javascript for a state without a script.
            if(statusId != null)
            {
                // The state name is localized for the current person's locale, so no row and a
                // null result come back when that state has no entry in this locale.
                var model = await scope.Connection.QueryAsync<SectionJavascriptModel>(new CommandDefinition(@"
select F.id, TS.id StatusId, TSL.LocalizedState StateName, F.Javascript
from vTicketStateLoc TSL
inner join TicketState TS on TS.id = TSL.id
left join FormScriptExtension F on TS.id = F.StatusId
where TS.id = @statusId and TSL.TicketStateLocaleId = @localeId", new
                {
                    statusId,
                    localeId = PersonPrincipal.CurrentPerson.LocaleId()
                }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
                return model.FirstOrDefault();

            }else
            {
                // The left join still yields the section row with null id and Javascript when no
                // script exists; an unknown section gives null.
                var model = await scope.Connection.QueryAsync<SectionJavascriptModel>(new CommandDefinition(@"
select F.id, S.iHdSectionId SectionId, S.sHdSectionShort SectionName, F.Javascript
from tHdSection S
left join FormScriptExtension F on S.iHdSectionId = F.SectionId
where S.iHdSectionId = @sectionId", new
                {
                    sectionId
                }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
                return model.FirstOrDefault();

            }
        }

        public async Task UpdateAsync(FormScriptExtension model, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            await scope.Connection.UpdateAsync(model, scope.Transaction);
        }

        public async Task<int> InsertAsync(FormScriptExtension model, CancellationToken cancellationToken)
        {

            using var scope = ConnectionScope.Get();


            await scope.Connection.InsertAsync(model, scope.Transaction);

            // Relies on Dapper.Contrib having written the generated key back into model.id during
            // InsertAsync.
            return model.id;
        }

    }
}
