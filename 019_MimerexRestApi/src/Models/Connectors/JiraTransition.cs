/*
 * Holds the single target status string, To_status, of a transition.
 */
namespace Mimerex.RestApi.Models.Connectors;

public class JiraTransition
{
    public string To_status { get; set; }
}
