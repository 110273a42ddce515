// The process service names the state behaviours by this name.
global using TicketStateBehaviorIdentifier = Mimerex.API.Common.Model.Database.TicketStateBehavior.BehaviorId;
