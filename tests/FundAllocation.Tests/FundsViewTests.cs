/*
 * Checks the funds-view grid the page draws on sign-in, on a periodicity menu click and on
 * refresh. It also checks the balances the page writes to the pgw and om databases while drawing
 * it. Rows are found by the particulars text in cell 1: that cell's inline style carries the
 * colour, cell 2 holds the amount and cell 3 holds another value such as NA. Balance reads one
 * product's stored balance and gives null when there is no row.
 */
namespace FundAllocation.Tests;

public class FundsViewTests
{
    private static async Task<object> Balance(string database, string clientId, int productCode)
    {
        return await SiteClient.Scalar(database, "SELECT nBalance FROM tblPGProductBalance WHERE sClientId = @client AND nProductCode = @product",
            ("@client", clientId), ("@product", productCode));
    }

    [Fact]
    public async Task OpeningShowsTheFundsViewAndWritesTheBalances()
    {
        string clientId = await SiteClient.CopyClient("C1");

        SiteClient site = await SiteClient.SignIn(clientId);

        Assert.Contains("color:green", site.FundsViewRow("Deposit")[1].Style);
        Assert.Contains("color:red", site.FundsViewRow("Margin")[1].Style);
        Assert.Equal("NA", site.FundsViewRow("Margin")[3].Text);
        Assert.Equal("110000", site.FundsViewRow("For Trading")[2].Text);
        // 10 % of 110000 is above the absolute 5000, so 11000 is reserved
        Assert.Equal("99000.00", site.FundsViewRow("For Transfer to MF/IPO/Withdrawal")[2].Text);
        // Stored balances are in hundredths, so the transferable 99000.00 is written as 9900000
        // for product 1 in both pgw and om.
        Assert.Equal(9900000.0, await Balance("pgw", clientId, 1));
        Assert.Equal(3000000.0, await Balance("pgw", clientId, 2));
        Assert.Equal(2000000.0, await Balance("pgw", clientId, 3));
        Assert.Equal(9900000.0, await Balance("om", clientId, 1));
        // an integrated manager is asked for the margin report alone
        Assert.Equal(1L, await SiteClient.Scalar("om", "SELECT COUNT(*) FROM tblRMSQSRequest WHERE sClientId = @client", ("@client", clientId)));
    }

    [Fact]
    public async Task OpeningShowsAnErrorWhenTheGatewayDbDoesNotTakeTheBalances()
    {
        SiteClient site = null!;

        // With the procedure dropped, the gateway database fails the balance update during
        // sign-in. The procedure is created again afterwards even if sign-in throws.
        await SiteClient.WithoutProcedure("pgw", "shared.sql", "stp_PGUpdateTradingBalance", async () => site = await SiteClient.SignIn("C1"));

        Assert.Equal("Error updating Trading Balance", site.Text("lblMessage"));
    }

    [Fact]
    public async Task PeriodicityClickShowsTheFundsViewOfThatPeriodicity()
    {
        SiteClient site = await SiteClient.SignIn("C1");

        // A menu click is posted as __EVENTARGUMENT with the menu as event target. Argument 1
        // picks a periodicity whose rows differ, with Collateral Deposit shown in place of
        // Deposit.
        await site.PostBack("mnuProdPeriod", ("__EVENTARGUMENT", "1"));

        Assert.NotNull(site.FundsViewRow("Collateral Deposit"));
        Assert.Null(site.FundsViewRow("Deposit"));
        // 10 % of 23000 is below the absolute 5000, so 5000 is reserved
        Assert.Equal("18000.00", site.FundsViewRow("For Transfer to MF/IPO/Withdrawal")[2].Text);
    }

    [Fact]
    public async Task RefreshShowsAChangeMadeInTheOmDb()
    {
        string clientId = await SiteClient.CopyClient("C2");
        SiteClient site = await SiteClient.SignIn(clientId);
        Assert.Equal("36000", site.FundsViewRow("For Trading")[2].Text);
        // Adding a 10000 row to the copied client's om funds raises For Trading from 36000 to
        // 46000 once the page refreshes.
        await SiteClient.Scalar("om", "INSERT INTO tblClientFunds VALUES (@client, 'G1', 1, 'ADD', 'Adhoc Deposit', 10000, 0, 0)", ("@client", clientId));

        await site.PostBack("btnWDRefresh", ("btnWDRefresh", "Refresh"));

        Assert.Equal("46000", site.FundsViewRow("For Trading")[2].Text);
        // 10 % of 46000 is 4600, below 5000, so 5000 is reserved. The 41000 left is written to pgw
        // as 4100000, and no om row exists for product 1.
        Assert.Equal(4100000.0, await Balance("pgw", clientId, 1));
        Assert.Null(await Balance("om", clientId, 1));
    }

    [Fact]
    public async Task ClientWithNoFundsRowsSeesNoDataFound()
    {
        SiteClient site = await SiteClient.SignIn("C3");

        Assert.Equal("No data found", site.Text("lblText"));
        Assert.Null(site.FundsViewRow("For Trading"));
    }
}
