using Mimerex.API.Common.Model.Database;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System;
using System.IO;

namespace Mimerex.API.Common.Model;

public interface IAttachment
{
    string Name { get; }

    Guid UniqueName { get; }

    int? DocumentId { get; }

    string ContentType { get; }

    string Url { get; }

    bool EmbeddedImage { get; }

    Stream GetStream();

    LinkedResource ToLinkedResource();
}
