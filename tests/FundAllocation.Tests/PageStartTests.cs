/*
 * Checks how the page opens. A signed-in sample client gets its own user and group ids in hidden
 * fields and the full product list. A request that never signed in is redirected to the sign-in
 * page.
 */
using System.Net;

namespace FundAllocation.Tests;

public class PageStartTests
{
    [Theory]
    [InlineData("C1", "G1")]
    [InlineData("C2", "G1")]
    public async Task SignedInClientOpensThePageFilledForThatClient(string clientId, string groupId)
    {
        SiteClient site = await SiteClient.SignIn(clientId);

        Assert.Contains("FundAllocation.aspx", site.Html);
        Assert.Equal(clientId, site.Value("hUserId"));
        Assert.Equal(groupId, site.Value("hGroupId"));
        Assert.Equal(new[] { "Select Product", "Trading", "Mutual Fund", "IPO", "Wallet", "Bonds" }, site.Options("ddlWDFrom").Select(o => o.Text));
    }

    [Fact]
    public async Task PageWithNoSignedInClientGoesToTheSignIn()
    {
        // This fresh client has never signed in, and it does not follow redirects, so the 302
        // status and its Location header can be checked directly.
        var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(SiteClient.Site) };

        HttpResponseMessage response = await http.GetAsync("FundAllocation.aspx");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.EndsWith("SignIn.aspx", response.Headers.Location!.ToString());
    }
}
