using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A relation between objects lacks values of its mandatory custom fields; the message names them.
/// </summary>
public class ObjectRelationMissingMandatoryFieldsException : Exception
{
    public ObjectRelationMissingMandatoryFieldsException(string message) : base(message)
    {
    }
}
