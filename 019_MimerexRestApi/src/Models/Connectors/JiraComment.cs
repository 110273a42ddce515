/*
 * Carries a comment's body text, an untyped visibility value and its JiraUser author.
 */
namespace Mimerex.RestApi.Models.Connectors;

public class JiraComment
{
    public string Body { get; set; }
    public object Visibility { get; set; }
    public JiraUser Author { get; set; }
}
