/*
 * Returns the documents linked to a column name and a positive id, after checking both arguments,
 * keeping only those whose HaveAccess check passes.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class DocumentService : IDocumentService
    {
        public IDocumentRepository documentRepository = new DocumentRepository();
        public IEnumerable<tDocument> GetDocumentsByColumnName(string columnName, int columnId)
        {
            if (columnId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter columnId must be greater than 0");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentException("Parameter columnName cannot be empty");
            }

            IEnumerable<tDocument> documents = documentRepository.GetDocumentsByColumnName(columnName, columnId);

            // The filter is deferred: HaveAccess runs for each document only when the caller
            // enumerates the result.
            return documents.Where(x=>x.HaveAccess());
        }
    }
}
