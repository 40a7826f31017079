/*
 * Drives the bank and account drop-downs through SiteClient and checks what they list and select.
 * It checks them after sign-in, and after postbacks of the product list, the mode radio and the
 * bank list. The test that changes data first copies a sample client so that the shared sample
 * rows stay the same for the other tests.
 */
namespace FundAllocation.Tests;

public class BankSelectionTests
{
    [Fact]
    public async Task ChoosingAProductShowsItsBalanceInIndianFormat()
    {
        string clientId = await SiteClient.CopyClient("C1");
        // The gateway stores balances in hundredths, so 123456789 becomes 1234567.89. The label
        // shows it with lakh grouping as 12,34,567.89, while the hidden field keeps the plain
        // decimal.
        await SiteClient.Scalar("pgw", "UPDATE tblPGProductBalance SET nBalance = 123456789 WHERE sClientId = @client AND nProductCode = 7", ("@client", clientId));
        SiteClient site = await SiteClient.SignIn(clientId);

        await site.PostBack("ddlWDFrom", ("ddlWDFrom", "7"));

        Assert.Equal("12,34,567.89", site.Text("lblWDBalance"));
        Assert.Equal("1234567.89", site.Value("hdbalance"));
        Assert.Equal("HDFC", site.Selected("cmbBankSelection"));
    }

    [Fact]
    public async Task WithdrawModeListsTheBanksThatAllowWithdrawalOnceWithTheDefaultSelected()
    {
        SiteClient site = await SiteClient.SignIn("C1");

        // AXIS disallows withdrawal; HDFC has two accounts
        Assert.Equal(new[] { "0", "HDFC", "ICICI" }, site.Options("cmbBankSelection").Select(o => o.Value));
        Assert.Equal("HDFC", site.Selected("cmbBankSelection"));
        // Each account value joins the account number and a second field with #^#, and the leading
        // 0 is the placeholder option; HDFC's two accounts both appear, with the first one
        // selected.
        Assert.Equal(new[] { "0", "50100001#^#CUST1", "50100002#^#CUST1" }, site.Options("ddlBankacct").Select(o => o.Value));
        Assert.Equal("50100001#^#CUST1", site.Selected("ddlBankacct"));
    }

    [Fact]
    public async Task OtherModeListsTheProductsMappedBanksWithinTheUserBankTemplate()
    {
        SiteClient site = await SiteClient.SignIn("C2");

        // The radio's second item (id suffix _1) is the event target, posted with the Transfer
        // Funds value, before a product is chosen.
        await site.PostBack("radAllocateWithdraw_1", ("radAllocateWithdraw", "Transfer Funds"));
        await site.PostBack("ddlWDFrom", ("ddlWDFrom", "7"));

        // product 7 maps to ICICI and SBI, C2's template holds SBI alone
        Assert.Equal(new[] { "0", "SBI" }, site.Options("cmbBankSelection").Select(o => o.Value));
    }

    [Fact]
    public async Task ChoosingABankFillsItsAccounts()
    {
        SiteClient site = await SiteClient.SignIn("C3");
        // With no bank selected yet, the account list holds only its placeholder until a bank is
        // posted.
        Assert.Equal("0", site.Selected("cmbBankSelection"));
        Assert.Equal(new[] { "0" }, site.Options("ddlBankacct").Select(o => o.Value));

        await site.PostBack("cmbBankSelection", ("cmbBankSelection", "SBI"));

        Assert.Equal(new[] { "0", "80400003#^#CUST4" }, site.Options("ddlBankacct").Select(o => o.Value));
    }
}
