using System;

namespace Mimerex.API.Utils;

/// <summary>
/// Names the contract a service class implements.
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
