/*
 * Adds a Guid upload identifier to the form editor's text block.
 */
using System;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Models.Admin.FormEditor;

public class EditFormTextBlock : NewTicketFormTextBlock
{
    public Guid UniqueUploadId { get; set; }
}
