namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// Classes of the scanning objects: a detection group passes its scan profile on to the
/// computers under it. Its stored class id is not known here; it takes the next free id after
/// tblClass.ClassCode's.
/// </summary>
public enum ClassObjectId
{
    DetectGroup = 10019
}
