/*
 * Builds library output either into a caller-supplied stream or as an in-memory byte array.
 */
namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IGenerateLibraryService
    {
        void GenerateCabFile(Stream cabStream);
        byte[] GenerateJsonFile();
    }
}
