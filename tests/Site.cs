/*
 * Lets the tests act as a browser against the running site and reach the database behind it.
 * SignedIn logs in once, and the cookies kept by the shared HttpClient carry that session into
 * every later Get and Post. Page holds the last full page received, and Post rebuilds the
 * browser's form from it, so each post depends on the page before it. Sql runs queries through the
 * mariadb command-line client.
 */
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;

/// <summary>
/// The started site, driven over HTTP as the browser posts, and the database and folders behind it.
/// </summary>
public class Site
{
    public const string Address = "http://127.0.0.1:8080/";
    public const string Report = Address + "Reports/PositionFileSpanNSEFO_Auto.aspx";
    public static readonly string Root = FindRoot();
    readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
    public string Page = "";

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir)!;
        return dir;
    }

    public static Site SignedIn()
    {
        var site = new Site();
        site.Send(Address + "Login.aspx", new Dictionary<string, string> { ["userid"] = "1", ["usersegid"] = "1",
            ["LastCompany"] = "COR0001", ["ExchangeSegmentID"] = "2", ["userbranchHierarchy"] = "1,2" });
        return site;
    }

    public string Get() => Page = http.GetStringAsync(Report).Result;

    string Send(string url, Dictionary<string, string> form)
    {
        string body = http.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        // Only a full page, recognised by its __VIEWSTATE field, replaces Page, so callback
        // replies and file downloads leave the last page in place.
        if (body.Contains("__VIEWSTATE")) Page = body;
        return body;
    }

    /// <summary>
    /// Posts the page's form as the browser does: its hidden fields, the date, the first choice of
    /// each list and radio group, and the given fields over them.
    /// </summary>
    public string Post(params string[] fields)
    {
        // Defaults go in first, then the page's hidden fields, then the given fields, and each
        // later entry overwrites an earlier one with the same name.
        var form = new Dictionary<string, string> { ["ddlGroup"] = "0", ["branch"] = "rdbranchAll",
            ["group"] = "rdddlgrouptypeAll", ["client"] = "rdbClientALL",
            ["dtDate"] = Regex.Match(Page, "name=\"dtDate\" value=\"([^\"]*)\"").Groups[1].Value };
        foreach (Match input in Regex.Matches(Page, "<input type=\"hidden\"[^>]*>"))
            form[Attribute(input.Value, "name")] = WebUtility.HtmlDecode(Attribute(input.Value, "value"));
        foreach (string field in fields)
            form[field.Split('=')[0]] = field.Substring(field.IndexOf('=') + 1);
        return Send(Report, form);
    }

    public static string Attribute(string tag, string name) => Regex.Match(tag, name + "=\"([^\"]*)\"").Groups[1].Value;

    public static string Sql(string sql)
    {
        // The -N flag drops column headers, so one value comes back as bare text and rows come
        // back as tab-separated lines.
        var mariadb = Process.Start(new ProcessStartInfo("mariadb", new[] { "-N", "spanfo", "-e", sql }) { RedirectStandardOutput = true })!;
        string output = mariadb.StandardOutput.ReadToEnd();
        mariadb.WaitForExit();
        return output.Trim();
    }
}
