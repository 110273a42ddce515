/*
 * Holds a name together with a flag named Correct.
 */
namespace Mimerex.WebApp.Models.SD.Ticket;

public class PurchaseOrderSettingsModel
{
    public string Name { get; set; }
    public bool Correct { get; set; }
}
