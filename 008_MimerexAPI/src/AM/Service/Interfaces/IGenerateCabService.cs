/*
 * Declares one operation that writes a generated cab file into a stream the caller supplies.
 */
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IGenerateCabService
{
    void GenerateCabFile(Stream cabStream);
}
