using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

public partial class PaymentGateway_FundAllocation
{
    protected HtmlInputHidden hUserId;
    protected HtmlInputHidden hGroupId;
    protected HtmlInputHidden hManagerIP;
    protected HtmlInputHidden hDealerCode;
    protected HtmlInputHidden hGroupCode;
    protected HtmlInputHidden hProduct;
    protected HtmlInputHidden hdbalance;
    protected HtmlInputHidden hidDefaultBank;
    protected Menu mnuProdPeriod;
    protected HtmlGenericControl lblText;
    protected GridView gvFundAllocation;
    protected Button btnWDRefresh;
    protected RadioButtonList radAllocateWithdraw;
    protected DropDownList ddlWDFrom;
    protected Label lblWDBalance;
    protected DropDownList cmbBankSelection;
    protected DropDownList ddlBankacct;
    protected TextBox txtWDAmount;
    protected TextBox txtAllocAmount;
    protected HtmlInputButton btnWDSubmit;
    protected HtmlInputButton btnWDClear;
    protected Label lblMessage;
}
