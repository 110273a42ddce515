using System;

namespace Mimerex.API.Common.Service;

/// <summary>
/// Names the contract a service class implements (the interface it is registered for).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class ServiceImplementationAttribute : Attribute
{
    public ServiceImplementationAttribute(Type serviceType)
    {
        ServiceType = serviceType;
    }

    public Type ServiceType { get; }
}
