using System;
using System.IO;

namespace Mimerex.API.Common.Model;

/// <summary>
/// A file that travels with a text (act, notice, mail): its name, content and how it is shown.
/// </summary>
public interface IAttachment
{
    string Name { get; }
    Guid UniqueName { get; }
    int? DocumentId { get; }
    string ContentType { get; }
    string Url { get; }
    bool EmbeddedImage { get; }
    Stream GetStream();
}
