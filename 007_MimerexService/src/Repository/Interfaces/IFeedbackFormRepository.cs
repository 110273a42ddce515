/*
 * Asynchronous saving of feedback forms plus deletion of old forms and profile values by GUID
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Repository.Interfaces;

public interface IFeedbackFormRepository
{
  Task UpdateOrInsertFormAsync(FeedbackForm form, CancellationToken cancellationToken);
  /// <summary>
  /// Both deletions take the same kind of GUID list.
  /// </summary>
  Task DeleteOldFormsAsync(IEnumerable<Guid> guidList, CancellationToken cancellationToken);
  Task DeleteProfileValuesAsync(IEnumerable<Guid> guidList, CancellationToken cancellationToken);
}
