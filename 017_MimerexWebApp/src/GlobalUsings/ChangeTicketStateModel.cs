// Models written twice in 017: the copy named here is built, the other stays out
global using ChangeTicketStateModel = Mimerex.WebApp.Models.SD.Ticket.ChangeTicketStateModel;
