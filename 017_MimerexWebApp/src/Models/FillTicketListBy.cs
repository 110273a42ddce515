namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Which tickets a ticket list holds, as FillTicketList's members name through ContextEnum:
    /// all of them, only those not removed, or only the removed ones.
    /// </summary>
    public enum FillTicketListBy
    {
        All = 0,
        NotRemoved = 1,
        Removed = 2
    }
}
