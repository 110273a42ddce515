/*
 * Returns the documents linked through a named column to a positive id, after checking the
 * arguments and keeping only those the current user can access.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.Common
{
    public class DocumentService : IDocumentService
    {
        /// <inheritdoc />
        public IEnumerable<tDocument> GetDocumentsByColumnName(string columnName, int columnId)
        {
            // Both checks run before the repository is called; zero or negative ids and null or
            // empty names throw.
            if (columnId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter columnId must be greater than 0");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentException("Parameter columnName cannot be empty");
            }

            var query = documentRepository.GetDocumentsByColumnName(columnName, columnId);

            // The filter is deferred: HaveAccess runs for each document only when the result is
            // enumerated.
            return query.Where(x => x.HaveAccess());
        }

        public IDocumentRepository documentRepository = new DocumentRepository();
    }
}
