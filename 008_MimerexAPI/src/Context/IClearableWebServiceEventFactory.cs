/*
 * Creates an IClearableWebServiceEvent context for a parent IWebServiceContext.
 */
namespace Mimerex.API.Context;

internal interface IClearableWebServiceEventFactory
{
    IClearableWebServiceEvent CreateWSEventContext(IWebServiceContext parentContext);
}
