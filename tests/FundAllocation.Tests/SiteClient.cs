using System.Net;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace FundAllocation.Tests;

/// <summary>
/// A browser on the running site (./start.sh): signs in, keeps the page's form and posts it back as the page's script would.
/// </summary>
public class SiteClient
{
    public const string Site = "http://127.0.0.1:8080/";
    private readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site) };

    public string Html { get; private set; } = "";

    public static async Task<SiteClient> SignIn(string clientId)
    {
        var client = new SiteClient();
        await client.Get("SignIn.aspx?ClientId=" + clientId);
        return client;
    }

    public async Task<HttpResponseMessage> Get(string url)
    {
        HttpResponseMessage response = await http.GetAsync(url);
        Html = await response.Content.ReadAsStringAsync();
        return response;
    }

    /// <summary>Posts the form back with eventTarget as __EVENTTARGET and the changed fields.</summary>
    public async Task PostBack(string eventTarget, params (string Name, string Value)[] changes)
    {
        var fields = Fields();
        fields["__EVENTTARGET"] = eventTarget;
        foreach (var (name, value) in changes)
        {
            fields[name] = value;
        }
        HttpResponseMessage response = await http.PostAsync("FundAllocation.aspx", new FormUrlEncodedContent(fields));
        Html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    public Dictionary<string, string> Fields()
    {
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
        {
            string type = Attribute(input.Value, "type");
            if (type is "text" or "hidden" || (type == "radio" && input.Value.Contains("checked")))
            {
                fields[Attribute(input.Value, "name")] = Attribute(input.Value, "value");
            }
        }
        foreach (Match select in Regex.Matches(Html, "<select name=\"(\\w+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            fields[select.Groups[1].Value] = Selected(select.Groups[1].Value) ?? "";
        }
        return fields;
    }

    /// <summary>The options of a select, as (value, text).</summary>
    public List<(string Value, string Text)> Options(string name)
    {
        return Regex.Matches(Select(name), "<option[^>]*value=\"([^\"]*)\"[^>]*>([^<]*)</option>")
            .Select(m => (WebUtility.HtmlDecode(m.Groups[1].Value), WebUtility.HtmlDecode(m.Groups[2].Value))).ToList();
    }

    public string Selected(string name)
    {
        Match selected = Regex.Match(Select(name), "<option selected=\"selected\" value=\"([^\"]*)\"");
        return selected.Success ? WebUtility.HtmlDecode(selected.Groups[1].Value) : Options(name).Select(o => o.Value).FirstOrDefault();
    }

    /// <summary>The text inside the element of an id (a label or span).</summary>
    public string Text(string id)
    {
        return WebUtility.HtmlDecode(Regex.Match(Html, "id=\"" + id + "\"[^>]*>(.*?)</span>", RegexOptions.Singleline).Groups[1].Value);
    }

    public string Value(string id)
    {
        return Fields().GetValueOrDefault(id, "");
    }

    private string Select(string name)
    {
        return Regex.Match(Html, "<select name=\"" + name + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
    }

    private static string Attribute(string tag, string name)
    {
        return WebUtility.HtmlDecode(Regex.Match(tag, " " + name + "=\"([^\"]*)\"").Groups[1].Value);
    }

    /// <summary>The cells, as (style, text), of the funds view's row of a line.</summary>
    public List<(string Style, string Text)> FundsViewRow(string particulars)
    {
        string grid = Regex.Match(Html, "<table[^>]*id=\"gvFundAllocation\".*?</table>", RegexOptions.Singleline).Value;
        return Regex.Matches(grid, "<tr>(.*?)</tr>", RegexOptions.Singleline)
            .Select(row => Regex.Matches(row.Groups[1].Value, "<td( style=\"([^\"]*)\")?>(.*?)</td>").Select(c => (c.Groups[2].Value, c.Groups[3].Value)).ToList())
            .FirstOrDefault(cells => cells.Count == 6 && cells[1].Item2 == particulars);
    }

    /// <summary>
    /// A new client for a test that changes what it reads: a copy of a sample client's rows under a new id.
    /// </summary>
    public static async Task<string> CopyClient(string sampleClientId)
    {
        string clientId = "T" + Random.Shared.Next(100000, 999999);
        foreach (var (database, table, column) in new[] { ("webadmin", "tblUser", "sUserId"), ("webadmin", "tblUserBank", "sUserId"),
            ("webadmin", "tblUserBankTemplate", "sUserId"), ("om", "tblClientFunds", "sClientId"), ("pgw", "tblPGProductBalance", "sClientId") })
        {
            await Scalar(database, $"CREATE TEMPORARY TABLE tCopy SELECT * FROM {table} WHERE {column} = @from; UPDATE tCopy SET {column} = @to; " +
                $"INSERT INTO {table} SELECT * FROM tCopy", ("@from", sampleClientId), ("@to", clientId));
        }
        return clientId;
    }

    /// <summary>
    /// Runs a step with a procedure dropped from a database, as when that database fails it, and creates it again from its file in db/.
    /// </summary>
    public static async Task WithoutProcedure(string database, string file, string procedure, Func<Task> step)
    {
        string create = Regex.Match(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../db", file)),
            "CREATE PROCEDURE " + procedure + @"\(.*?END(?= //)", RegexOptions.Singleline).Value;
        await Scalar(database, "DROP PROCEDURE " + procedure);
        try
        {
            await step();
        }
        finally
        {
            await Scalar(database, create);
        }
    }

    /// <summary>Runs SQL on one of the MariaDB databases behind the TDS stand-in.</summary>
    public static async Task<object> Scalar(string database, string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new MySqlConnection("Server=127.0.0.1;User ID=pg;Password=pg;Database=" + database);
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }
        return await command.ExecuteScalarAsync();
    }
}
