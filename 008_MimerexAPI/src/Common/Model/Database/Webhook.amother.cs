namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// A webhook row carries its modification time (the web app's detail page leaves it out).
    /// </summary>
    public partial class Webhook : DbEntity
    {
    }
}
