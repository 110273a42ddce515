namespace Mimerex.API.AM.Model;

/// <summary>
/// An exception to an object's software profile: one product with the presence it is allowed
/// (or required) to have there. Stored per object in tNodeProduct.
/// </summary>
public class SoftwareProfileException
{
    /// <summary>tblProduct.intProductId.</summary>
    public int ProductId { get; set; }

    /// <summary>Software presence id (tNodeProduct.liSwPresenceId).</summary>
    public int PresenceId { get; set; }
}

/// <summary>
/// A software profile exception as read back for one object (SoftwareProfileRepository.GetObjectsExceptions).
/// </summary>
public class ObjectSoftwareProfileException : SoftwareProfileException
{
    public int ObjectId { get; set; }

    /// <summary>tblProduct.FullName; null when the product row no longer exists.</summary>
    public string ProductName { get; set; }
}
