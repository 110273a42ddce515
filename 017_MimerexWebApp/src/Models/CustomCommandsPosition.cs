namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Where the site shows an app's general command (CommandDesc.position): the four positions the
    /// command template offers (1-4). Which number names which place is a guess.
    /// </summary>
    public static class CustomCommandsPosition
    {
        public const int MY_PAGE = 1;
        public const int HEADER_LEFT_COLUMN = 2;
        public const int HEADER_RIGHT_COLUMN = 3;
        public const int TAIL = 4;
    }
}
