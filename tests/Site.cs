/*
 * Wraps one HttpClient per session against the site under test, with the base address taken from
 * SITE_URL or a local default. As posts the login form with its anti-forgery token and expects a
 * redirect to the home page, and later calls reuse the cookies it received. Page and Follow fail
 * the test unless the final status is OK. Get, Post and Upload return the raw response, so tests
 * can inspect the status and the Location header.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Tests;

/// <summary>
/// One browser session against the running program: a cookie container, no automatic redirects
/// (tests look at where a form leads), and the anti-forgery token read from the form.
/// </summary>
public class Site
{
    public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
    /// <summary>
    /// Walks four directories up from the test output folder.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    public const string AdminLogin = "superAdmin";
    public const string AdminPassword = "superAdmin123.";

    /// <summary>
    /// One client per instance keeps each user's cookies apart.
    /// </summary>
    private readonly HttpClient _client;

    public Site()
    {
        var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
        _client = new HttpClient(handler) { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(3) };
    }

    public static Site As(string login, string password)
    {
        var site = new Site();
        var response = site.Post("/Account/Login", "/Account/Login", ("Login", login), ("Password", password));
        // A successful login redirects to the root; "/Home/Index" is normalised to "/" so both
        // forms pass. A missing Location yields null and fails the test.
        Assert.Equal("/", response.Headers.Location?.OriginalString.Replace("/Home/Index", "/"));
        return site;
    }

    public static Site Admin() => As(AdminLogin, AdminPassword);

    public HttpResponseMessage Get(string path) => _client.GetAsync(path).Result;

    public string Page(string path)
    {
        var response = Get(path);
        var body = response.Content.ReadAsStringAsync().Result;
        // The failure message carries the path, status, Location and body to show why the page was
        // not served.
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {response.Headers.Location} {body}");
        return body;
    }

    /// <summary>Follows redirects of a GET to the final page.</summary>
    public string Follow(HttpResponseMessage response)
    {
        // Follows every 3xx response with a GET until a non-redirect arrives.
        while ((int)response.StatusCode is >= 300 and < 400)
            response = Get(response.Headers.Location!.OriginalString);
        var body = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{(int)response.StatusCode} {body}");
        return body;
    }

    /// <summary>Posts a form; with formPage set, its anti-forgery token goes along.</summary>
    public HttpResponseMessage Post(string path, string formPage, params (string Name, string Value)[] fields)
    {
        var values = fields.ToList();
        if (formPage != null)
            values.Add(("__RequestVerificationToken", Token(Page(formPage))));
        return _client.PostAsync(path, new FormUrlEncodedContent(values.Select(v => new KeyValuePair<string, string>(v.Name, v.Value)))).Result;
    }

    public HttpResponseMessage Upload(string path, string field, string fileName, byte[] content, params (string Name, string Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        // Multipart uploads send no anti-forgery token.
        form.Add(new ByteArrayContent(content), field, fileName);
        foreach (var (name, value) in fields)
            form.Add(new StringContent(value, Encoding.UTF8), name);
        return _client.PostAsync(path, form).Result;
    }

    public static string Token(string html) =>
        Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// Appends the first 8 hex digits of a new GUID.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];
}
