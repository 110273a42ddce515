/*
 * Provides the database locale ID and the list of enabled languages.
 */
using Mimerex.API.Common.Model;
using System.Collections.Generic;

namespace Mimerex.Service.Services;

public interface ILocaleService
{
  int GetDatabaseLocaleId();
  IEnumerable<LanguageModel> GetEnabledLanguages();
}
