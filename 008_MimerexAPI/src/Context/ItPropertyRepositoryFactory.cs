/*
 * Declares creating an IPropertyRepository, plus a method that disposes one handed back to it.
 */
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.Context;

internal interface ItPropertyRepositoryFactory
{
	IPropertyRepository CreatePropertyRepository();
	void DisposePropertyRepository(IPropertyRepository propertyRepository);
}
