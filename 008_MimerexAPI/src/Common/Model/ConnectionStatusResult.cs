/*
 * Holds a nullable Ok flag plus message and content text.
 */
namespace Mimerex.API.Common.Model;

public class ConnectionStatusResult
{
  public bool? Ok { get; set; }
  public string Message { get; set; }
  public string Content { get; set; }
}
