/*
 * Inserts sample data on behalf of a user id, or removes it.
 */
namespace Mimerex.API.Common.Service.Interfaces;

internal interface ISampleDataService
{
    void RemoveSampleData();
    void InsertSampleData(int userId);
}
