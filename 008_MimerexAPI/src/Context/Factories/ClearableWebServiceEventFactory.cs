/*
 * Builds the event object for a web service context. It pairs the given parent context with a
 * current-person service and a property repository, both resolved from the provider this factory
 * was constructed with.
 */
using System;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.Context.Factories
{
    //-------------------------------------------------------------------
    internal class ClearableWebServiceEventFactory : IClearableWebServiceEventFactory
    {
        private readonly IServiceProvider serviceProvider;

        //----------------------
        public ClearableWebServiceEventFactory(IServiceProvider sp)
        {
            this.serviceProvider = sp;
        }

        //----------------------
        public IClearableWebServiceEvent CreateWSEventContext(IWebServiceContext parentContext)
        {
            ICurrentPersonService currentPersonService = serviceProvider.GetRequiredService<ICurrentPersonService>();
            IPropertyRepository propertyRepo = serviceProvider.GetRequiredService<IPropertyRepository>();
            // Both dependencies are resolved again on every call, so each event gets whatever
            // instances the provider's registrations yield at that moment.
            return new WebServiceEvent(parentContext, currentPersonService, propertyRepo);
        }
    }
}
