namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IObjectPrintRepository
    {
        /// <summary>
        /// Check which confirm type was used last for print preview and returns it
        /// </summary>
        /// <returns>Confirmation type id</returns>
        int GetLastUsedConfirmType(int personId);
    }
}
