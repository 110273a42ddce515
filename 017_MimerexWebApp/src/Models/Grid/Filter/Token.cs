/*
 * Carries one filter token: its type, optional text (a single character with the char
 * constructor), and a settable Increment that the parser adds to now and today offsets.
 */
namespace Mimerex.WebApp.Models.Grid.Filter
{
    public class Token
    {
        public TokenType Type { get; private set; }
        public string Value { get; private set; }

        public int Increment { get; set; }

        public Token(TokenType type, string value = null)
        {
            this.Type = type;
            this.Value = value;
        }

        public Token(TokenType type, char current)
        {
            this.Type = type;
            this.Value = new string(current, 1);
        }
    }
}
