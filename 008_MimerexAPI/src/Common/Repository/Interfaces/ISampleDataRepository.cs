/*
 * Seeds and removes sample data; InsertLicenses needs the product id list that InsertProducts
 * returns, so products go in first, and several inserts take a version number.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface ISampleDataRepository
    {
        void RemoveSampleData();

        void InsertOrganizations(int personId);

        void FixTickets(List<int> ticketIds, int personId);

        List<int> InsertProducts();

        List<int> InsertLicenses(int personId, List<int> productIds);

        void InsertTicketTemplates();

        void InsertTicketTemplateColumns(int version);

        void InsertKnowledgeBase(int version);

        void InsertKnowledgeBaseSection();

        void InsertNews(int version);

        void InsertNewsSection();
    }
}
