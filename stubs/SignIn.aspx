<%@ Page Language="C#" %>
<%-- Stand-in for the sign-in service: puts the chosen client's User, read from the web admin DB, where
     SessionManager.GetLoggedinUser reads it, then opens FundAllocation.aspx. The start links it into the site. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string strClientId = Request["ClientId"];
        if (string.IsNullOrEmpty(strClientId))
        {
            return;
        }
        System.Data.DataTable dtUser = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(FT.GenericBL.GenericConfigManager.WEBADMIN_CONN_STRING, true)
            .ExecuteDataSet("stp_WAGetUser", strClientId).Tables[0];
        if (dtUser.Rows.Count == 0)
        {
            lblMessage.Text = "No such client";
            return;
        }
        System.Data.DataRow drUser = dtUser.Rows[0];
        Session["LoggedinUser"] = new FT.GenericBL.User()
        {
            UserId = Convert.ToString(drUser["sUserId"]),
            GroupId = Convert.ToString(drUser["sGroupId"]),
            ManagerIP = Convert.ToString(drUser["sManagerIP"]),
            ManagerVersion = Convert.ToString(drUser["sManagerVersion"]),
            DealerCode = Convert.ToString(drUser["sDealerCode"]),
            GroupCode = Convert.ToString(drUser["sGroupCode"]),
            OdinUser = Convert.ToBoolean(drUser["bOdinUser"]),
            LoginThroughOdin = Convert.ToBoolean(drUser["bLoginThroughOdin"])
        };
        Response.Redirect("FundAllocation.aspx");
    }
</script>
<html>
<body>
    <form method="get">
        Client id: <input name="ClientId" /> <input type="submit" value="Sign in" />
        <asp:Label ID="lblMessage" runat="server" />
    </form>
</body>
</html>
