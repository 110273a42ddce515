namespace Mimerex.WebApp.Controllers.SD;

public partial class TicketController
{
}
