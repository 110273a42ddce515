// A replacement for BundlerMinifier.TagHelpers, written for this project. AddBundles registers the
// options and the reader of the web app's bundleconfig.json (from the content root); the <bundle
// name="wwwroot/bundles/x.min.js" /> tag helper writes one <script> (or, for .css, <link>) tag for
// each input file that bundleconfig.json lists for that output file (globs expanded), or for the
// output file itself when the bundle is not listed. AppendVersion adds the file's version hash.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Razor.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.Options;

namespace BundlerMinifier.TagHelpers
{
    public class BundleOptions
    {
        /// <summary>Add "?v=hash" of each file's content to its address.</summary>
        public bool AppendVersion { get; set; }

        /// <summary>The bundle configuration, relative to the content root.</summary>
        public string ConfigurationPath { get; set; } = "bundleconfig.json";
    }

    public static class BundleServiceCollectionExtensions
    {
        public static IServiceCollection AddBundles(this IServiceCollection services, Action<BundleOptions> configure = null)
        {
            var options = services.AddOptions<BundleOptions>();
            if (configure != null)
                options.Configure(configure);
            services.AddSingleton<BundleProvider>();
            return services;
        }
    }

    /// <summary>The bundles of bundleconfig.json: output file -> input files (web root relative).</summary>
    public class BundleProvider
    {
        private readonly IWebHostEnvironment environment;
        private readonly BundleOptions options;
        private readonly object sync = new();
        private DateTime loadedAt;
        private Dictionary<string, List<string>> bundles = new(StringComparer.OrdinalIgnoreCase);

        public BundleProvider(IWebHostEnvironment environment, IOptions<BundleOptions> options)
        {
            this.environment = environment;
            this.options = options.Value;
        }

        public BundleOptions Options => options;

        internal static string Normalize(string path)
            => path.Replace('\\', '/').TrimStart('~').TrimStart('/');

        /// <summary>The input files of a bundle (as content-root relative paths), or null when it is not listed.</summary>
        public IReadOnlyList<string> GetInputFiles(string bundleName)
        {
            string configPath = Path.Combine(environment.ContentRootPath, options.ConfigurationPath);
            lock (sync)
            {
                var stamp = File.Exists(configPath) ? File.GetLastWriteTimeUtc(configPath) : DateTime.MinValue;
                if (stamp != loadedAt)
                {
                    bundles = Load(configPath);
                    loadedAt = stamp;
                }
                return bundles.TryGetValue(Normalize(bundleName), out var files) ? files : null;
            }
        }

        private Dictionary<string, List<string>> Load(string configPath)
        {
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(configPath))
                return result;
            using var doc = JsonDocument.Parse(File.ReadAllText(configPath), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            foreach (var bundle in doc.RootElement.EnumerateArray())
            {
                if (!bundle.TryGetProperty("outputFileName", out var output))
                    continue;
                var patterns = bundle.TryGetProperty("inputFiles", out var inputs)
                    ? inputs.EnumerateArray().Select(i => i.GetString()).Where(s => !string.IsNullOrEmpty(s)).ToList()
                    : new List<string>();
                result[Normalize(output.GetString())] = Expand(patterns);
            }
            return result;
        }

        // Files in the order listed; a glob adds its matches in name order; "!pattern" excludes.
        private List<string> Expand(List<string> patterns)
        {
            var files = new List<string>();
            foreach (var pattern in patterns.Where(p => !p.StartsWith('!')))
            {
                string p = Normalize(pattern);
                if (p.Contains('*'))
                {
                    var matcher = new Matcher(StringComparison.OrdinalIgnoreCase);
                    matcher.AddInclude(p);
                    foreach (var exclude in patterns.Where(x => x.StartsWith('!')))
                        matcher.AddExclude(Normalize(exclude[1..]));
                    files.AddRange(matcher.GetResultsInFullPath(environment.ContentRootPath)
                        .Select(f => Path.GetRelativePath(environment.ContentRootPath, f).Replace('\\', '/'))
                        .OrderBy(f => f, StringComparer.OrdinalIgnoreCase));
                }
                else
                {
                    files.Add(p);
                }
            }
            return files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    /// <summary>&lt;bundle name="wwwroot/bundles/x.min.js" /&gt;</summary>
    [HtmlTargetElement("bundle", TagStructure = TagStructure.WithoutEndTag)]
    public class BundleTagHelper : TagHelper
    {
        private readonly BundleProvider provider;
        private readonly IFileVersionProvider versionProvider;

        public BundleTagHelper(BundleProvider provider, IFileVersionProvider versionProvider)
        {
            this.provider = provider;
            this.versionProvider = versionProvider;
        }

        [HtmlAttributeName("name")]
        public string BundleName { get; set; }

        [ViewContext]
        [HtmlAttributeNotBound]
        public ViewContext ViewContext { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = null;
            if (string.IsNullOrEmpty(BundleName))
                return;
            var files = provider.GetInputFiles(BundleName) ?? new[] { BundleProvider.Normalize(BundleName) };
            var pathBase = ViewContext?.HttpContext?.Request.PathBase ?? PathString.Empty;
            foreach (var file in files)
            {
                string url = "/" + (file.StartsWith("wwwroot/", StringComparison.OrdinalIgnoreCase) ? file["wwwroot/".Length..] : file);
                if (provider.Options.AppendVersion)
                    url = versionProvider.AddFileVersionToPath(pathBase, url);
                else
                    url = pathBase + url;
                string encoded = HtmlEncoder.Default.Encode(url);
                if (file.EndsWith(".css", StringComparison.OrdinalIgnoreCase))
                    output.Content.AppendHtml($"<link rel=\"stylesheet\" href=\"{encoded}\" />\n");
                else
                    output.Content.AppendHtml($"<script src=\"{encoded}\"></script>\n");
            }
        }
    }
}
