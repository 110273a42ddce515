/*
 * Declares storage operations for the new-ticket form's text blocks: insert with an int result,
 * update, fetch by id or by section and locale, and deletion within a section given two id lists.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.SD
{
    public interface INewTicketFormTextBlockRepository
    {
        int Insert(NewTicketFormTextBlock data);
        IEnumerable<TextBlockModel> GetBySectionId(int sectionId, int localeId);
        void DeleteFormTextBlocks(int sectionId, IEnumerable<int> textBlocksToPersevere, IEnumerable<int> documentsToPersevere);
        NewTicketFormTextBlock GetById(int textBlockId);
        void Update(NewTicketFormTextBlock data);
    }
}
