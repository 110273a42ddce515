/*
 * Calls SOAP 1.2 operations of the SwLib web service and returns each operation's integer result.
 * Each public method builds its operation element in a fixed service namespace, with positional
 * children such as s1, s2, n, ba and b. It wraps that element in an envelope with AddToSoapBody
 * and passes it to SendSwLibRequestAsync with the name of the result element. The helper posts the
 * XML to the URL from the property service and turns transport errors and non-success status codes
 * into SwLibWsException. It returns the first response element whose local name matches, and the
 * caller converts that element's text to int.
 */
using Mimerex.Service.Exceptions;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Mimerex.Global;

namespace Mimerex.Service.Services;

public class SwLibWsExternalService : ServiceBase, ISwLibWsExternalService
{
    private const string MimerexNamespaceUri = "http://www.mimerex.com/webservices";

    private readonly IHttpClientFactory httpClientFactory;
    private readonly IPropertyService propertyService;

    public SwLibWsExternalService(ILogger<SwLibWsExternalService> logger, IHttpClientFactory httpClientFactory, IPropertyService propertyService)
        : base(logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.propertyService = propertyService;
    }

    public async Task<int> AddProducts(string email, string license, string reginfo, string attachmentName, byte[] attachment, bool informMe, CancellationToken cancellationToken)
    {
        XNamespace ns = MimerexNamespaceUri;
        // The xmlns attribute makes the service namespace the default, so the child elements
        // serialize without a prefix. The attachment travels as base64 text in ba, and the bool is
        // written as true or false.
        XDocument soapContent = AddToSoapBody(new XElement(ns + "AddProducts",
            new XAttribute("xmlns", ns.NamespaceName),
            new XElement(ns + "s1", email),
            new XElement(ns + "s2", license),
            new XElement(ns + "s3", reginfo),
            new XElement(ns + "s4", attachmentName),
            new XElement(ns + "ba", Convert.ToBase64String(attachment)),
            new XElement(ns + "b", informMe)
            ));

        var element = await SendSwLibRequestAsync(soapContent, "AddProductsResult", cancellationToken);
        // The explicit XElement to int conversion parses the element's text and throws
        // FormatException if it is not an integer. That exception is not wrapped in
        // SwLibWsException.
        return (int)element;
    }

    public async Task<int> AddProduct(string name, string producer, string language, string productType, string license, string email, CancellationToken cancellationToken)
    {
        XNamespace ns = MimerexNamespaceUri;
        XDocument soapContent = AddToSoapBody(new XElement(ns + "AddProduct",
            new XAttribute("xmlns", ns.NamespaceName),
            new XElement(ns + "s1", name),
            new XElement(ns + "s2", producer),
            new XElement(ns + "s3", language),
            new XElement(ns + "s4", productType),
            new XElement(ns + "s5", license),
            new XElement(ns + "s6", email)
            ));

        var element = await SendSwLibRequestAsync(soapContent, "AddProductResult", cancellationToken);
        return (int)element;
    }

    public async Task<int> ReportSwScanIssue(string email, string comments, string attachmentName, byte[] attachment, bool informMe, CancellationToken cancellationToken)
    {
        XNamespace ns = MimerexNamespaceUri;
        XDocument soapContent = AddToSoapBody(new XElement(ns + "ReportSwScanIssue",
            new XAttribute("xmlns", ns.NamespaceName),
            new XElement(ns + "s1", email),
            new XElement(ns + "s2", comments),
            new XElement(ns + "s3", attachmentName),
            new XElement(ns + "ba", Convert.ToBase64String(attachment)),
            new XElement(ns + "b", informMe)
            ));

        var element = await SendSwLibRequestAsync(soapContent, "ReportSwScanIssueResult", cancellationToken);
        return (int)element;
    }

    /// <summary>
    /// The request identifier goes in n and the license string in s. The integer the service
    /// returns is passed straight back.
    /// </summary>
    public async Task<int> GetStandardProductUID(int requestUID, string license, CancellationToken cancellationToken)
    {
        XNamespace ns = MimerexNamespaceUri;
        XDocument soapContent = AddToSoapBody(new XElement(ns + "GetStandardProductUID",
            new XAttribute("xmlns", ns.NamespaceName),
            new XElement(ns + "n", requestUID),
            new XElement(ns + "s", license)
            ));

        var element = await SendSwLibRequestAsync(soapContent, "GetStandardProductUIDResult", cancellationToken);
        return (int)element;
    }

    public async Task<int> RegisterDownload(string license, string organization, string version, CancellationToken cancellationToken)
    {
        XNamespace ns = MimerexNamespaceUri;
        XDocument soapContent = AddToSoapBody(new XElement(ns + "RegisterDownload",
            new XAttribute("xmlns", ns.NamespaceName),
            new XElement(ns + "s1", license),
            new XElement(ns + "s2", organization),
            new XElement(ns + "s3", version)
            ));

        var element = await SendSwLibRequestAsync(soapContent, "RegisterDownloadResult", cancellationToken);
        return (int)element;
    }

    public async Task<int> RegisterCustomer(string organization, string databaseName, string version, int langId, CancellationToken cancellationToken)
    {
        XNamespace ns = MimerexNamespaceUri;
        XDocument soapContent = AddToSoapBody(new XElement(ns + "RegisterCustomer",
            new XAttribute("xmlns", ns.NamespaceName),
            new XElement(ns + "s1", organization),
            new XElement(ns + "s2", databaseName),
            new XElement(ns + "s3", version),
            new XElement(ns + "n", langId)
            ));

        var element = await SendSwLibRequestAsync(soapContent, "RegisterCustomerResult", cancellationToken);
        return (int)element;
    }

    /// <summary>
    /// A new client is created and disposed on each call, so the User-Agent header added to its
    /// defaults affects only this request. Only HttpRequestException is wrapped; cancellation and
    /// other exceptions propagate unchanged.
    /// </summary>
    private async Task<XElement> SendSwLibRequestAsync(XDocument soapContent, string expectedResponseElement, CancellationToken cancellationToken)
    {
        var content = new StringContent(soapContent.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "application/soap+xml");
        var request = new HttpRequestMessage(HttpMethod.Post, propertyService.SwLib_WebService_Url) { Content = content };
        HttpClient client = httpClientFactory.CreateClient();
        try
        {
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(System.Reflection.Assembly.GetExecutingAssembly())));

            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(request, cancellationToken);
            }
            catch (HttpRequestException e)
            {
                throw new SwLibWsException("SwLib WS request error", e);
            }

            // The response body is read into the exception message so the service's error text is
            // kept in logs.
            if (!response.IsSuccessStatusCode)
            {
                var statusCode = (int)response.StatusCode;
                var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
                throw new SwLibWsException($"SwLib WS response return with status code {statusCode} and body: {responseBody}");
            }

            var responseContent = await response.Content.ReadAsStreamAsync(cancellationToken);
            // DTDs in the response are ignored rather than processed, so a response that declares
            // one can still be loaded.
            using var reader = XmlReader.Create(responseContent, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            XElement contentXml = XElement.Load(reader);
            // The match uses only the local name, so it ignores the namespace and prefix. It
            // searches the whole response, envelope included, and takes the first match in
            // document order.
            var element = contentXml.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == expectedResponseElement);
            if (element == null)
            {
                throw new SwLibWsException($"Unrecognized format of SwLib WS response. Response was {contentXml}");
            }

            return element;
        }
        finally
        {
            client.Dispose();
        }
    }

    /// <summary>
    /// Wraps the operation element in a SOAP 1.2 Envelope and Body. It declares the soap12, xsd and
    /// xsi prefixes on the envelope; the body element here uses only soap12.
    /// </summary>
    private static XDocument AddToSoapBody(XElement element)
    {
        XNamespace soapNs = "http://www.w3.org/2003/05/soap-envelope";
        return new XDocument(
            new XElement(soapNs + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap12", soapNs.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                new XElement(soapNs + "Body", element))
            );
    }
}
