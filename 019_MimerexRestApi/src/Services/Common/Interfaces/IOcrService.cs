using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.Common.Interfaces;

/// <summary>
/// OCR split into submit and fetch steps.
/// </summary>
public interface IOcrService
{
    // Must be done separately, otherwise it will not be guaranteed that no data is sent to the azure API without user permission
    Task<OcrResponse> SendToOcr(Ocr ocr, CancellationToken cancellationToken);
    // Already done after we get the Location, which indicates that it has been processed and we can now extract the data
    Task<OcrResponse> GetOcrResult(string operationLocation, CancellationToken cancellationToken);
}
