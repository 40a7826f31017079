<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FundAllocation.aspx.cs" Inherits="PaymentGateway_FundAllocation" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Fund Allocation</title>
</head>
<body>
    <form id="frmFundAllocation" runat="server">
        <input type="hidden" id="hUserId" runat="server" />
        <input type="hidden" id="hGroupId" runat="server" />
        <input type="hidden" id="hManagerIP" runat="server" />
        <input type="hidden" id="hDealerCode" runat="server" />
        <input type="hidden" id="hGroupCode" runat="server" />
        <input type="hidden" id="hProduct" runat="server" />
        <input type="hidden" id="hdbalance" runat="server" />
        <input type="hidden" id="hidDefaultBank" runat="server" />
        <h3>Funds View</h3>
        <asp:Menu ID="mnuProdPeriod" runat="server" Orientation="Horizontal" OnMenuItemClick="mnuProdPeriod_MenuItemClick" />
        <span id="lblText" runat="server"></span>
        <asp:GridView ID="gvFundAllocation" runat="server" AutoGenerateColumns="true" OnRowDataBound="gvFundAllocation_RowDataBound" />
        <asp:Button ID="btnWDRefresh" runat="server" Text="Refresh" OnClick="btnWDRefresh_Click" />
        <h3>Withdraw Funds</h3>
        <asp:RadioButtonList ID="radAllocateWithdraw" runat="server" AutoPostBack="true" RepeatDirection="Horizontal" OnSelectedIndexChanged="radAllocateWithdraw_SelectedIndexChanged">
            <asp:ListItem Text="Withdraw Funds" Value="Withdraw Funds" Selected="True" />
            <asp:ListItem Text="Transfer Funds" Value="Transfer Funds" />
        </asp:RadioButtonList>
        <p>From: <asp:DropDownList ID="ddlWDFrom" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlWDFrom_SelectedIndexChanged" />
            Balance: <asp:Label ID="lblWDBalance" runat="server" /></p>
        <p>Bank: <asp:DropDownList ID="cmbBankSelection" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbBankSelection_SelectedIndexChanged" />
            Account: <asp:DropDownList ID="ddlBankacct" runat="server" /></p>
        <p>Amount: <asp:TextBox ID="txtWDAmount" runat="server" />
            <asp:TextBox ID="txtAllocAmount" runat="server" Visible="false" /></p>
        <input type="button" id="btnWDSubmit" runat="server" value="Submit" onserverclick="btnWDSubmit_Click" />
        <input type="button" id="btnWDClear" runat="server" value="Clear" onserverclick="btnWDClear_Click" />
        <p><asp:Label ID="lblMessage" runat="server" /></p>
    </form>
</body>
</html>
