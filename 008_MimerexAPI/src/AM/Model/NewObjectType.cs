/*
 * Ways a new object is made, numbered 1 to 5.
 */
namespace Mimerex.API.AM.Model
{
    public enum NewObjectType
    {
        FromTemplate = 1,
        DuplicateExisting = 2,
        ImportCSV = 3,
        FromInvoice = 4,
        LoadScan = 5
    }
}
