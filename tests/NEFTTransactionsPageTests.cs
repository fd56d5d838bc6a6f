/*
 * Tests the NEFT transactions page end to end over HTTP against an already running site, reading
 * settings from src/web.config and checking stored rows in the WebAdmin database. Each test
 * instance gets a fresh user id, so database rows and log lines can be matched to that test alone.
 * The helpers fetch the page, post the form back with ASP.NET's hidden fields, and pull field and
 * label values out of the returned HTML by regex. The tests then assert on the rendered page, the
 * stored rows and the shared log file.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

/// <summary>
/// Drives the page started by `./run.sh test` as the trading app and its user do
/// </summary>
public class NEFTTransactionsPageTests
{
    private const string Url = "http://127.0.0.1:8080/PaymentGateway/NEFTTransactions.aspx";
    /// <summary>
    /// Four levels up from the test output folder is the repository root, which holds
    /// src/web.config and the log.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    private static readonly XDocument Config = XDocument.Load(Path.Combine(Root, "src/web.config"));
    private static readonly HttpClient Client = new HttpClient();
    /// <summary>
    /// "T" plus 12 hex characters of a new GUID gives a 13-character id per instance, so rows and
    /// log lines from other tests or runs never match it.
    /// </summary>
    private readonly string user = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);

    #region  HELPERS
    /// <summary>
    /// Returns another attribute of the first add element whose attribute equals name, and throws
    /// when none match. For example, ("name", "WebAdmin", "connectionString") reads a connection
    /// string.
    /// </summary>
    private static string Setting(string attribute, string name, string valueAttribute) =>
        Config.Descendants("add").First(e => (string)e.Attribute(attribute) == name).Attribute(valueAttribute).Value;

    private static string Get(string query) => Client.GetStringAsync(Url + "?" + query).Result;

    /// <summary>
    /// Posts the page's hidden fields back with the given fields, as the browser does
    /// </summary>
    private static string PostBack(string url, string html, Dictionary<string, string> fields)
    {
        // TryAdd keeps the caller's value wherever a field of the same name was already given. The
        // regex only finds tags written with type before name and name before value.
        foreach (Match m in Regex.Matches(html, "<input type=\"hidden\"[^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\""))
            fields.TryAdd(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value));
        return Client.PostAsync(url, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Either alternative may match: the value attribute of an input, or the inner text of an
    /// element up to the next '&lt;'. The helper returns whichever group succeeded, so an empty
    /// label gives "", and it throws when the id is absent.
    /// </summary>
    private static string Value(string html, string id) =>
        WebUtility.HtmlDecode(Regex.Match(html, "id=\"" + id + "\"[^>]*value=\"([^\"]*)\"|id=\"" + id + "\"[^>]*>([^<]*)<").Groups.Values.Skip(1).First(g => g.Success).Value);

    /// <summary>
    /// Counts option tags that have a value attribute, in page order, so index 1 is the second bank
    /// listed.
    /// </summary>
    private static string BankOption(string html, int index) =>
        WebUtility.HtmlDecode(Regex.Matches(html, "<option[^>]*value=\"([^\"]*)\"")[index].Groups[1].Value);

    private static string Log() => File.ReadAllText(Path.Combine(Root, "src/App_Data/Logs/FT.log"));

    /// <summary>
    /// Each row is flattened with '|' in the column order asserted by the submit test; CONCAT_WS
    /// skips NULL columns.
    /// </summary>
    private List<string> StoredRows()
    {
        using var connection = new MySqlConnection(Setting("name", "WebAdmin", "connectionString"));
        connection.Open();
        var command = new MySqlCommand("SELECT CONCAT_WS('|', nBankId, sTxnReferenceNo, nAmount, nStatus, sRemarks, nIsActive, sProduct) FROM tblNEFTTransactions WHERE sUserId = @user", connection);
        command.Parameters.AddWithValue("@user", user);
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read()) rows.Add(reader.GetString(0));
        return rows;
    }

    /// <summary>
    /// Opens the page as a WAVE2 user, then posts the second bank with btnSave set, as a click on
    /// Submit would.
    /// </summary>
    private string SubmitFromSecondBank(string amount, string reference, string remarks = "paid from savings")
    {
        string url = Url + "?type=1&UserId=" + user + "&Product=WAVE2&GroupId=G1&SessionId=S1";
        string html = Client.GetStringAsync(url).Result;
        return PostBack(url, html, new Dictionary<string, string> {
            ["ddlBankDisplayName"] = BankOption(html, 1), ["txttxnReference"] = reference,
            ["txtAmount"] = amount, ["txtRemarks"] = remarks, ["btnSave"] = "Submit" });
    }
    #endregion  HELPERS

    [Theory]
    [InlineData("plain", "WAVE2", "D", "wave2_styles_pledge_dark.css")]
    [InlineData("base64", "WAVE2", "L", "wave2_styles_pledge_light.css")]
    [InlineData("tdes", "FT", "D", "style_dark_aero_vars.css")]
    [InlineData("form", "FT", "L", "style_light_aero_vars.css")]
    public void OpeningThePage_ShowsTheBanksAndKeepsTheUser(string way, string product, string theme, string stylesheet)
    {
        string values = "UserId=" + user + "&Product=" + product + "&GroupId=G1&SessionId=S1&Theme=" + theme;
        using TripleDES tdes = TripleDES.Create();
        byte[] key = MD5.HashData(Encoding.UTF8.GetBytes(Setting("key", "WAVE_API_KEY", "value")));
        // The 16-byte MD5 hash plus its first 8 bytes makes a 24-byte key.
        tdes.Key = [.. key, .. key[..8]]; // the site's two-part key, as the three parts that OpenSSL takes
        // The "form" case posts the values as a form body, with no query string and no type.
        string html = way switch
        {
            "plain" => Get("type=1&" + values),
            "base64" => Get("type=1&enct=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.ASCII.GetBytes(values)))),
            "tdes" => Get("type=2&enct=" + Uri.EscapeDataString(Convert.ToBase64String(tdes.EncryptEcb(Encoding.UTF8.GetBytes(values), PaddingMode.PKCS7)))),
            _ => Client.PostAsync(Url, new StringContent(values, Encoding.ASCII, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result,
        };

        Assert.Equal(user, Value(html, "hdflduid"));
        Assert.Equal(product, Value(html, "hdfldprd"));
        Assert.Contains(stylesheet, html);
        // Three option tags are expected in the bank list.
        Assert.Equal(3, Regex.Matches(html, "<option").Count);
        Assert.Equal("State Bank of India", Value(html, "lblBankMessage"));
        // Only the last four characters of the account number stay visible.
        Assert.Equal("XXXXXXXXXX8901", Value(html, "lblAccountNo"));
    }

    [Fact]
    public void ChoosingAnotherBank_ShowsItsDetails()
    {
        string url = Url + "?type=1&UserId=" + user + "&Product=FT&GroupId=G1&SessionId=S1";
        string html = Client.GetStringAsync(url).Result;

        // Setting __EVENTTARGET makes the post a change of the drop-down, not a Submit.
        html = PostBack(url, html, new Dictionary<string, string> { ["__EVENTTARGET"] = "ddlBankDisplayName", ["ddlBankDisplayName"] = BankOption(html, 1) });

        Assert.Equal(" HDFC Bank", Value(html, "lblBankMessage"));
        Assert.Equal("XXXXXXXXXX5678", Value(html, "lblAccountNo"));
        Assert.Equal("HDFC0000060", Value(html, "lblIFSCCode"));
        Assert.Equal("Current", Value(html, "lblAccountType"));
    }

    [Fact]
    public void SubmittingAGoodRequest_StoresItAndAnswersTheApp()
    {
        string html = SubmitFromSecondBank("2500.75", "ab12CD34");

        // The reference comes back upper-cased, from "ab12CD34" to "AB12CD34", and the second
        // option stores bank id 2.
        Assert.Equal(["2|AB12CD34|2500.75|0|paid from savings|1|WAVE2"], StoredRows());
        Assert.Equal("Request submitted successfully", Value(html, "lblMessage"));
        // The response field must equal the PG54 setting, and the page must call sendResponse to
        // answer the app.
        Assert.Equal(Setting("key", "PG54", "value"), Value(html, "hdfldresponse"));
        Assert.Contains("sendResponse();", html);
        Assert.Equal("", Value(html, "txtAmount"));
        Assert.Equal("", Value(html, "txttxnReference"));
        Assert.Equal("XXXXXXXXXX8901", Value(html, "lblAccountNo"));
    }

    [Fact]
    public void SubmitThatIsNotStored_ShowsNoSuccess()
    {
        // Remarks of 600 characters; this test expects no stored row, no success message and no
        // response script.
        string html = SubmitFromSecondBank("100", "ab12", new string('x', 600));

        Assert.Empty(StoredRows());
        Assert.Equal("", Value(html, "lblMessage"));
        Assert.DoesNotContain("sendResponse();", html);
    }

    /// <summary>
    /// The cases are empty, non-numeric, zero and three-decimal amounts, then an empty and a
    /// non-alphanumeric reference.
    /// </summary>
    [Theory]
    [InlineData("", "ab12", "lblErrorAmount", "Please enter amount")]
    [InlineData("12x", "ab12", "lblErrorAmount", "Amount is not valid")]
    [InlineData("0", "ab12", "lblErrorAmount", "Amount is not valid")]
    [InlineData("10.125", "ab12", "lblErrorAmount", "Price should have max 2 decimals")]
    [InlineData("100", "", "lblErrorTxnReference", "Please Enter Transaction reference no")]
    [InlineData("100", "ab-12", "lblErrorTxnReference", "Transaction reference no should contain only Alphabets and numbers")]
    public void BadInput_ShowsItsMessageAndStoresNothing(string amount, string reference, string label, string message)
    {
        string html = SubmitFromSecondBank(amount, reference);

        Assert.Equal(message, Value(html, label));
        Assert.Empty(StoredRows());
    }

    [Fact]
    public void RequestLog_LeavesOutSessionIdAndEnct()
    {
        // The SessionId contains "Secret" plus the user, so any copy of it in the log can be
        // spotted.
        Get("type=1&enct=" + Convert.ToBase64String(Encoding.ASCII.GetBytes("UserId=" + user + "&Product=FT&GroupId=G1&SessionId=Secret" + user)));

        string[] lines = Log().Split('\n').Where(l => l.Contains(user)).ToArray();
        Assert.NotEmpty(lines);
        Assert.DoesNotContain(lines, l => l.Contains("Secret") || l.Contains("enct"));
    }

    [Theory]
    [InlineData("type=1&enct=%25%25", "NEFTTransactions.aspx Page_Load: The input is not a valid Base-64 string")]
    [InlineData("type=1&UserId=NoProduct&SessionId=S1", "at PaymentGateway_NEFTTransactions.Page_Load")]
    public void BadRequest_OpensThePageAndIsLogged(string query, string logged)
    {
        // The log is shared and keeps growing across runs, so only a rise in the count proves that
        // this request wrote the line.
        int before = Regex.Matches(Log(), Regex.Escape(logged)).Count;

        // Even with bad input, the page still renders the bank drop-down.
        Assert.Contains("ddlBankDisplayName", Get(query));
        Assert.True(Regex.Matches(Log(), Regex.Escape(logged)).Count > before);
    }
}
