// Stand-in for the WebDav.Client package, which the registry here does not serve: a small WebDAV
// client over HttpClient with only the members that the editor calls.
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;

namespace WebDav;

public class WebDavClientParams
{
    public Uri? BaseAddress { get; set; }
    public NetworkCredential? Credentials { get; set; }
}

public class WebDavResponse
{
    public WebDavResponse(HttpResponseMessage response)
    {
        IsSuccessful = response.IsSuccessStatusCode;
        Description = response.ReasonPhrase ?? response.StatusCode.ToString();
    }

    public bool IsSuccessful { get; }
    public string Description { get; }
}

public class WebDavResource
{
    /// <summary>The href as the server sent it, still escaped.</summary>
    public string Uri { get; init; } = "";
    public bool IsCollection { get; init; }
}

public class PropfindResponse : WebDavResponse
{
    public PropfindResponse(HttpResponseMessage response, IReadOnlyList<WebDavResource> resources) : base(response)
    {
        Resources = resources;
    }

    /// <summary>The resources in the order of the server's multistatus.</summary>
    public IReadOnlyList<WebDavResource> Resources { get; }
}

public class WebDavStreamResponse : WebDavResponse
{
    public WebDavStreamResponse(HttpResponseMessage response, Stream stream) : base(response)
    {
        Stream = stream;
    }

    public Stream Stream { get; }
}

public interface IWebDavClient
{
    Task<PropfindResponse> Propfind(string requestUri);
    Task<WebDavResponse> Mkcol(string requestUri);
    Task<WebDavResponse> PutFile(string requestUri, Stream stream, string contentType);
    Task<WebDavStreamResponse> GetRawFile(string requestUri);
}

public class WebDavClient : IWebDavClient
{
    private static readonly XNamespace Dav = "DAV:";
    private readonly HttpClient _http;

    public WebDavClient(WebDavClientParams clientParams)
    {
        _http = new HttpClient { BaseAddress = clientParams.BaseAddress };
        if (clientParams.Credentials is { } credentials)
        {
            // Sent with every request, so a PUT body never has to be replayed after a challenge.
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credentials.UserName}:{credentials.Password}"));
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", token);
        }
    }

    public async Task<PropfindResponse> Propfind(string requestUri)
    {
        using var request = new HttpRequestMessage(new HttpMethod("PROPFIND"), requestUri);
        request.Headers.Add("Depth", "1");
        using var response = await _http.SendAsync(request);

        var resources = new List<WebDavResource>();
        if (response.IsSuccessStatusCode)
        {
            var xml = XDocument.Parse(await response.Content.ReadAsStringAsync());
            foreach (var entry in xml.Descendants(Dav + "response"))
            {
                // This stub reads only the href and whether a collection element is present. The
                // real WebDav.Client also fills the content length, content type, dates, display
                // name and ETag of each resource.
                resources.Add(new WebDavResource
                {
                    Uri = (string?)entry.Element(Dav + "href") ?? "",
                    IsCollection = entry.Descendants(Dav + "collection").Any()
                });
            }
        }
        return new PropfindResponse(response, resources);
    }

    public async Task<WebDavResponse> Mkcol(string requestUri)
    {
        using var response = await _http.SendAsync(new HttpRequestMessage(new HttpMethod("MKCOL"), requestUri));
        return new WebDavResponse(response);
    }

    public async Task<WebDavResponse> PutFile(string requestUri, Stream stream, string contentType)
    {
        var content = new StreamContent(stream);
        content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        using var response = await _http.PutAsync(requestUri, content);
        return new WebDavResponse(response);
    }

    public async Task<WebDavStreamResponse> GetRawFile(string requestUri)
    {
        var response = await _http.GetAsync(requestUri);
        return new WebDavStreamResponse(response, await response.Content.ReadAsStreamAsync());
    }
}
