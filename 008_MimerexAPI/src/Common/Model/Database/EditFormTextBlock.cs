/*
 * Adds a GUID upload identifier to the inherited new-ticket form text block.
 */
namespace Mimerex.API.Common.Model.Database
{
    using Exceptions;
    using System;

    public class EditFormTextBlock:NewTicketFormTextBlock
    {
        public Guid UniqueUploadId { get; set; }
    }
}
