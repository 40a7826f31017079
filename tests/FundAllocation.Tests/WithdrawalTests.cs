/*
 * Submits withdrawals through the page and checks where each accepted one is recorded and what
 * message each refusal shows. ChooseProduct signs in and posts a product choice. Submit posts the
 * amount with the submit button as event target. Withdrawal reads one column of the pgw or om
 * withdrawal row that has a given unique id. Tests that write rows or change data use a copied
 * client, while the rest use sample C2 directly.
 */
namespace FundAllocation.Tests;

public class WithdrawalTests
{
    private static async Task<SiteClient> ChooseProduct(string clientId, string productId)
    {
        SiteClient site = await SiteClient.SignIn(clientId);
        await site.PostBack("ddlWDFrom", ("ddlWDFrom", productId));
        return site;
    }

    private static async Task Submit(SiteClient site, string amount)
    {
        await site.PostBack("btnWDSubmit", ("txtWDAmount", amount));
    }

    private static Task<object> Withdrawal(string database, string column, string uniqueId)
    {
        // The column name is placed into the SQL text itself, so callers pass only literal column
        // names; the unique id goes in as a parameter.
        return SiteClient.Scalar(database, $"SELECT {column} FROM tblPGFundWithdrawal WHERE sUniqueId = @id", ("@id", uniqueId));
    }

    [Fact]
    public async Task WithdrawalOfAnOdinUserGoesToBothDatabasesTheManagerAndTheReceiver()
    {
        string clientId = await SiteClient.CopyClient("C1");
        SiteClient site = await ChooseProduct(clientId, "1");

        await Submit(site, "1000");

        // The reference number is taken from the success message. It is the key for the rows in
        // both databases and for the receiver log lines.
        string uniqueId = System.Text.RegularExpressions.Regex.Match(site.Text("lblMessage"), @"Transaction Reference No: (\d+)").Groups[1].Value;
        Assert.NotEmpty(uniqueId);
        // An entered 1000 is stored as -100000: the amount is in hundredths and negative for money
        // leaving.
        Assert.Equal(-100000.0, await Withdrawal("pgw", "nAmount", uniqueId));
        Assert.Equal("HDFC", await Withdrawal("pgw", "sBankCode", uniqueId));
        Assert.Equal("P", await Withdrawal("pgw", "sStatus", uniqueId));
        Assert.Equal("P", await Withdrawal("om", "sStatus", uniqueId));
        Assert.Equal(-100000.0, await SiteClient.Scalar("om", "SELECT nAmount FROM tblOMSFundAllocation WHERE sClientRmsNo = @id", ("@id", uniqueId)));
        // The receiver log is read as lines holding the reference. The withdrawal must have
        // produced an alert carrying the entered amount and a fund intimation with status SUCCESS.
        string[] received = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "../../../../../run/receiver.log")).Where(l => l.Contains(uniqueId)).ToArray();
        Assert.Contains(received, l => l.Contains("\"/alert\"") && l.Contains("\"Amount\": \"1000\""));
        Assert.Contains(received, l => l.Contains("\"/fundintimation\"") && l.Contains("\"Status\": \"SUCCESS\""));
        await site.PostBack("btnWDRefresh", ("btnWDRefresh", "Refresh"));
        // After a refresh the funds view shows the 1000 under its Withdrawal row.
        Assert.Equal("1000", site.FundsViewRow("Withdrawal")[2].Text);
    }

    [Fact]
    public async Task WithdrawalFromProduct7MovesTheFundsOfTheGateway()
    {
        string clientId = await SiteClient.CopyClient("C2");
        SiteClient site = await ChooseProduct(clientId, "7");

        await Submit(site, "1000");

        Assert.Contains("Request for Withdraw Funds has been successfully sent", site.Text("lblMessage"));
        // After the withdrawal, product 7's gateway balance reads 200000 and an allocation row of
        // -100000 is written for the client.
        Assert.Equal(200000.0, await SiteClient.Scalar("pgw", "SELECT nBalance FROM tblPGProductBalance WHERE sClientId = @client AND nProductCode = 7", ("@client", clientId)));
        Assert.Equal(-100000.0, await SiteClient.Scalar("pgw", "SELECT nAmount FROM tblPGFundAllocation WHERE sClientId = @client", ("@client", clientId)));
    }

    [Fact]
    public async Task WithdrawalStaysSentWhenAStepAfterItsCommitFails()
    {
        string clientId = await SiteClient.CopyClient("C2");
        SiteClient site = await ChooseProduct(clientId, "1");

        // The product master procedure is missing during submit, so a step after the withdrawal's
        // commit fails. The success message and the -500 row for an entered 5 show the withdrawal
        // still counts as sent.
        await SiteClient.WithoutProcedure("pgw", "pgw.sql", "stp_PGGetProductMaster", () => Submit(site, "5"));

        Assert.Contains("Request for Withdraw Funds has been successfully sent", site.Text("lblMessage"));
        Assert.Equal(-500.0, await SiteClient.Scalar("pgw", "SELECT nAmount FROM tblPGFundWithdrawal WHERE sClientId = @client", ("@client", clientId)));
    }

    /// <summary>
    /// The cases are a zero amount, a negative amount, an amount above the shown balance, and
    /// product 3 past its 00:00 cut-off, each checked against its exact message.
    /// </summary>
    [Theory]
    [InlineData("1", "0", "Please enter Amount greater than 0")]
    [InlineData("1", "-10", "Please enter Amount greater than 0")]
    [InlineData("1", "999999", "Amount is more than the available balance")]
    [InlineData("3", "1", "Funds can't be withdrawn from this product after its cut-off time 00:00")]
    public async Task SubmitRefusesWhatItsChecksFind(string productId, string amount, string message)
    {
        SiteClient site = await ChooseProduct("C2", productId);

        await Submit(site, amount);

        Assert.Equal(message, site.Text("lblMessage"));
    }

    [Fact]
    public async Task SubmitRefusesWhenTheManagersServiceDoesNotRun()
    {
        string clientId = await SiteClient.CopyClient("C2");
        // Points the copied user's sManagerIP at a new tblManager row, so the submit finds the
        // manager's service not running.
        await SiteClient.Scalar("webadmin", "UPDATE tblUser SET sManagerIP = @client WHERE sUserId = @client; INSERT INTO tblManager VALUES (@client, 'DLR9', 1)", ("@client", clientId));
        SiteClient site = await ChooseProduct(clientId, "1");

        await Submit(site, "10");

        Assert.Equal("NetNet Service is not running. Please contact administrator", site.Text("lblMessage"));
    }

    [Fact]
    public async Task SubmitRefusesAnAmountAboveTheProductsBalanceInTheGatewayDb()
    {
        string clientId = await SiteClient.CopyClient("C2");
        SiteClient site = await ChooseProduct(clientId, "2");
        // The gateway balance is lowered after the product was chosen, so the page's own balance
        // check passes and the gateway check refuses 500. The label then shows the new 100
        // hundredths as 1.00, and no withdrawal row is written.
        await SiteClient.Scalar("pgw", "UPDATE tblPGProductBalance SET nBalance = 100 WHERE sClientId = @client AND nProductCode = 2", ("@client", clientId));

        await Submit(site, "500");

        Assert.Equal("Amount is more than the balance of the product", site.Text("lblMessage"));
        Assert.Equal("1.00", site.Text("lblWDBalance"));
        Assert.Null(await SiteClient.Scalar("pgw", "SELECT sUniqueId FROM tblPGFundWithdrawal WHERE sClientId = @client", ("@client", clientId)));
    }

    [Fact]
    public async Task ClearEmptiesTheForm()
    {
        SiteClient site = await ChooseProduct("C2", "1");

        // Clear is posted with no changed fields; the balance empties, the product returns to 0
        // and both lists keep only their placeholder.
        await site.PostBack("btnWDClear");

        Assert.Equal("", site.Text("lblWDBalance"));
        Assert.Equal("0", site.Selected("ddlWDFrom"));
        Assert.Equal(new[] { ("0", "Select Bank") }, site.Options("cmbBankSelection"));
        Assert.Equal(new[] { ("0", "Select Bank Account No") }, site.Options("ddlBankacct"));
    }
}
