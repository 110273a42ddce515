/*
 * Serves the YAML API description from the content root as "application/x-yaml". It returns 404
 * when the file is missing. When a custom title property is set, the default title line is swapped
 * for that title before the text is sent.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;

namespace Mimerex.RestApi.Controllers
{
    [AllowAnonymous]
    [ApiController]
    public class DocController(IWebHostEnvironment environment, IPropertyRepository propertyRepository) : BaseApiController
    {
        public const string DefaultTitle = "MIMEREX REST API";
        private const string YamlFileName = "MimerexRestApi.yaml";

        [HttpGet("v1/doc/MimerexRestApi.yaml")]
        public async Task<IActionResult> GetYaml()
        {
            var filePath = Path.Combine(environment.ContentRootPath, YamlFileName);

            if (!System.IO.File.Exists(filePath))
            {
                return NotFound();
            }

            var content = await System.IO.File.ReadAllTextAsync(filePath);

            // customize title
            var title = propertyRepository.RestApi_CustomDocTitle.Value;
            
            if(!string.IsNullOrEmpty(title))
            {
                // Only the exact text "title: MIMEREX REST API" is replaced. If the file spells
                // the title line any other way, the content is returned unchanged.
                content = content.Replace(string.Concat("title: ",DefaultTitle), string.Concat("title: ", title));
            }

            return Content(content, "application/x-yaml");
        }
    }
}
