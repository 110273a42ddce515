namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Node classes under the names the web app's person look-ups use; the numbers are tblClass's
    /// (Class.ClassCode).
    /// </summary>
    public enum AO_NodeClass
    {
        AOIM_UserClass = (int)Class.ClassCode.clcUser
    }
}
