/*
 * Message payload whose text, subject and asset must be set on creation.
 */
namespace Mimerex.Service.Models;

public class MessageModel
{
    public required string Text { get; set; }
    public required string Subject { get; set; }
    public required string MyAsset { get; set; }
}
