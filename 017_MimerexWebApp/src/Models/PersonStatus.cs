namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// The status the users list sends with a selected user (the third part of the command
    /// parameter); only an active user gets the edit menu and out-of-office. The number is a guess.
    /// </summary>
    public enum PersonStatus
    {
        Active = 1
    }
}
