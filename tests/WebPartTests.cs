/*
 * Each test loads the page with a GET, then chains postbacks: PostBack copies every hidden field
 * of the last page into the form, adds the tree as event target with an argument, and posts it
 * back. Each reply becomes the page for the next step, so the steps within a test must run in
 * order. With async set, extra fields and a header ask for a partial reply. The assertions scrape
 * node texts and the consumer span from the returned markup.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

// Drives the web part through example/Default.aspx, which example/serve serves, as a browser does.
public class WebPartTests
{
    const string Address = "http://127.0.0.1:8080/", Tree = "tree$ctl01";
    const string Root = "http://127.0.0.1:8080", News = Root + "/news", Team = Root + "/team";
    const string Hr = Root + "/sites/hr", Jobs = Hr + "/jobs", Open = Jobs + "/open", Empty = Root + "/sites/empty";
    static readonly HttpClient client = new HttpClient();

    static string PostBack(string page, string argument, bool async = false)
    {
        // The pattern needs the attributes in name, id, value order, and a hidden input written
        // otherwise is not posted. Values are HTML-decoded because FormUrlEncodedContent encodes
        // them again.
        var fields = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        fields["__EVENTTARGET"] = Tree;
        fields["__EVENTARGUMENT"] = argument;
        var request = new HttpRequestMessage(HttpMethod.Post, Address);
        if (async)
        {
            fields["__ASYNCPOST"] = "true";
            // The value names the panel and the control that raised the postback, joined by a
            // pipe.
            fields["tree$scriptManager"] = "tree$UpdatePanel1|" + Tree;
            request.Headers.Add("X-MicrosoftAjax", "Delta=true");
        }
        request.Content = new FormUrlEncodedContent(fields);
        return Send(request);
    }

    static string Send(HttpRequestMessage request) => new StreamReader(client.Send(request).Content.ReadAsStream()).ReadToEnd();

    // The text of each node, in the order the tree draws them.
    static string[] Sites(string page) =>
        Regex.Matches(page, "sel\\|[\\d_]+&#39;\\)\" style=\"[^\"]*\">([^<]*)</a>").Select(m => m.Groups[1].Value).ToArray();

    static string Consumer(string page) => Regex.Match(page, "<span id=\"url\">([^<]*)</span>").Groups[1].Value;

    [Fact]
    public void TreeListsEachSiteCollectionWithItsSubsites()
    {
        string page = Send(new HttpRequestMessage(HttpMethod.Get, Address));
        Assert.Equal(new[] { Root, News, News + "/2026", Team, Hr, Jobs, Open, Empty }, Sites(page));
        Assert.Equal(3, Regex.Matches(page, "src=\"/_layouts/1033/IMAGES/USM.gif\"").Count);
    }

    [Fact]
    public void CollapseThenExpandLoadsSubsitesOnce()
    {
        string page = Send(new HttpRequestMessage(HttpMethod.Get, Address));
        page = PostBack(page, "ec|0_0");
        // Argument 0_0 is the first child of the first collection, News, so collapsing it hides
        // only News/2026. Argument 0 is Root itself, so collapsing it hides News and Team.
        Assert.Equal(new[] { Root, News, Team, Hr, Jobs, Open, Empty }, Sites(page));
        page = PostBack(page, "ec|0_0");
        Assert.Equal(new[] { Root, News, News + "/2026", Team, Hr, Jobs, Open, Empty }, Sites(page));
        page = PostBack(page, "ec|0");
        Assert.Equal(new[] { Root, Hr, Jobs, Open, Empty }, Sites(page));
        page = PostBack(page, "ec|0");
        Assert.Equal(new[] { Root, News, Team, Hr, Jobs, Open, Empty }, Sites(page));
        Assert.Contains("alt=\"Expand " + News + "\"", page); // its subsites are loaded, not yet shown
    }

    [Fact]
    public void SelectionIsTheConnectedRow()
    {
        string page = Send(new HttpRequestMessage(HttpMethod.Get, Address));
        Assert.Equal("Url: ", Consumer(page));
        // Path 1_0 is the first child of the second collection: Hr's subsite Jobs.
        Assert.Equal("Url: " + Jobs, Consumer(PostBack(page, "sel|1_0")));
    }

    [Fact]
    public void AsyncPostBackAnswersWithPanelDeltas()
    {
        string page = Send(new HttpRequestMessage(HttpMethod.Get, Address));
        Assert.Contains("_spSuppressFormOnSubmitWrapper=true", page);
        string delta = PostBack(page, "sel|0_1", async: true);
        Assert.DoesNotContain("<html", delta);
        Assert.Contains("|updatePanel|tree_UpdatePanel1|", delta);
        // The consumer panel's delta must carry the Url of node 0_1, which is Team.
        Assert.Matches("\\|updatePanel\\|consumer\\|[^|]*Url: " + Regex.Escape(Team), delta);
    }
}
