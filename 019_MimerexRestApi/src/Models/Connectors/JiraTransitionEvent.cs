/*
 * Pairs a JiraTransition with a plain string comment.
 */
namespace Mimerex.RestApi.Models.Connectors;

public class JiraTransitionEvent
{
    public JiraTransition Transition { get; set; }

    public string Comment { get; set; }
}
