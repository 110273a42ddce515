using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.Common.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Text recognition, in the two steps of the OCR service: POST submits the content (the answer
    /// is the recognition service's, with its Operation-Location), GET with that location fetches
    /// the result (with Retry-After while it is running).
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.AMEnterpriseApi)]
    public class OcrController : BaseApiController
    {
        private readonly IOcrService ocrService;

        public OcrController(IOcrService ocrService)
        {
            this.ocrService = ocrService;
        }

        public async Task<IActionResult> Post([FromBody] Ocr ocr, CancellationToken cancellationToken)
        {
            return Answer(await ocrService.SendToOcr(ocr, cancellationToken));
        }

        [HttpGet("v1/ocr")]
        public async Task<IActionResult> Get([FromQuery] string operationLocation, CancellationToken cancellationToken)
        {
            return Answer(await ocrService.GetOcrResult(operationLocation, cancellationToken));
        }

        /// <summary>
        /// The recognition service's status and body as they came, and its headers for the next step.
        /// </summary>
        private IActionResult Answer(OcrResponse response)
        {
            if (!string.IsNullOrEmpty(response.OperationLocation))
            {
                Response.Headers["Operation-Location"] = response.OperationLocation;
            }
            if (!string.IsNullOrEmpty(response.RetryAfter))
            {
                Response.Headers.RetryAfter = response.RetryAfter;
            }
            return new ContentResult
            {
                StatusCode = (int)response.StatusCode,
                Content = response.Content,
                ContentType = "application/json"
            };
        }
    }
}
