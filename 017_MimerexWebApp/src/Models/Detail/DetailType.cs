/*
 * Record kinds that have a detail view; Ticket is 1 and the rest follow.
 */
namespace Mimerex.WebApp.Models.Detail;

public enum DetailType
{
    Ticket = 1,
    Object,
    Person,
    Document,
    ObjectTemplate,
    SoftwareLicense,
    Product,
    Asset,
    Knowledge,
    News
}
