/*
 * Declares async storage of form script extensions: a read by section id and status id, both
 * nullable, an insert that returns an int, and an update.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;

public interface IFormEditorJavascriptRepository
{
	Task<SectionJavascriptModel> GetAsync(int? sectionId, int? statusId, CancellationToken cancellationToken);
	Task<int> InsertAsync(FormScriptExtension scriptExtension, CancellationToken cancellationToken);
	Task UpdateAsync(FormScriptExtension scriptExtension, CancellationToken cancellationToken);
}
