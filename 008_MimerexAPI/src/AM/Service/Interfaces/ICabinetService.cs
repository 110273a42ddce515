/*
 * Stream-based compression, extraction and format check.
 */
namespace Mimerex.API.AM.Service.Interfaces
{
    public interface ICabinetService
    {
        /// <summary>
        /// Output comes before input, and both are Stream, so swapped arguments still compile.
        /// </summary>
        void CompressData(Stream output, Stream input);
        void ExtractData(Stream output, Stream input);
        bool IsCabFormat(Stream stream);
    }
}
