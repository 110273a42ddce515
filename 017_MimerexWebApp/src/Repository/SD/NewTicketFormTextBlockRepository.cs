/*
 * Stores and reads the text blocks of a section's new-ticket form through Dapper. Each method
 * opens its own ConnectionScope and passes the scope's transaction to every command it runs.
 * Inserts and updates go through Dapper.Contrib by entity. Reads select from the table or from a
 * localized view filtered by locale. Deletion keeps only the blocks and documents listed by the
 * caller.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.SD
{
    public class NewTicketFormTextBlockRepository : INewTicketFormTextBlockRepository
    {
        public int Insert(NewTicketFormTextBlock data)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Dapper.Contrib returns the new key as a long; Convert.ToInt32 narrows it and
                // throws OverflowException for a key beyond int range.
                return System.Convert.ToInt32(scope.Connection.Insert(data, scope.Transaction));
            }
        }

        public IEnumerable<TextBlockModel> GetBySectionId(int sectionId, int localeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns one locale's view rows, sorted by their Order value; the brackets let
                // the reserved word Order be used as a column name.
                return scope.Connection.Query<TextBlockModel>("select * from vNewTicketFormTextBlockLoc where SectionId = @sectionId and LocaleId = @localeId Order by [Order]", new { sectionId, localeId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Removes the section's text blocks whose ids are not listed, together with their
        /// documents, and the documents of kept blocks that documentsToPersevere does not list.
        /// Dapper expands the id lists into IN lists.
        /// </summary>
        public void DeleteFormTextBlocks(int sectionId, IEnumerable<int> textBlocksToPersevere, IEnumerable<int> documentsToPersevere)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Query(@"
                    delete from tDocument where NewTicketFormTextBlockId in (
						select id from NewTicketFormTextBlock T where T.SectionId = @sectionId
					) and (NewTicketFormTextBlockId not in @textBlocksToPersevere or iDocumentId not in @documentsToPersevere)
                    ", new { sectionId, textBlocksToPersevere, documentsToPersevere }, scope.Transaction);
                // This runs after the document delete because that statement finds documents
                // through the block rows; deleting the blocks first would leave their documents
                // unmatched.
                scope.Connection.Query(@"
                    delete tb
                    from NewTicketFormTextBlock tb
                    where tb.SectionId = @sectionId and tb.id not in @textBlocksToPersevere", new { sectionId, textBlocksToPersevere }, scope.Transaction);
            }
        }

        public NewTicketFormTextBlock GetById(int textBlockId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns null when no row has the id, since QueryFirstOrDefault yields the
                // default of the reference type.
                return scope.Connection.QueryFirstOrDefault<NewTicketFormTextBlock>("select * from NewTicketFormTextBlock where id = @textBlockId", new { textBlockId }, scope.Transaction);
            }
        }

        public void Update(NewTicketFormTextBlock data)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Dapper.Contrib writes every mapped property by key, so fields left unset on data
                // overwrite the stored values.
                scope.Connection.Update(data, scope.Transaction);
            }
        }
    }
}
