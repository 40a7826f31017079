// =======================================================
// FOLDER : Payment Gateway/Web Files
// FILE NAME : FundAllocation.aspx.cs
// ========================================================
// Sr.No         Date           Explanation
// 1             20-Dec-2012   Page to do Fund Allocation 
// 2             20-Dec-2012   changes made for checking balances for reserve block and updating balances to trading db
// ========================================================

#region USING DIRECTIVES
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.SessionState;
using GenericBLConfigManager = FT.GenericBL.GenericConfigManager;
using GenericDBManipulation;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using FT;
using FT.GenericBL;
using FT.TradingBL;
using FTWebControl;

#endregion USING DIRECTIVES

public partial class PaymentGateway_FundAllocation : FT.PaymentGateway.BasePage, IRequiresSessionState
{
    /// <summary>
    /// Builds the bank-to-product mapping used by the deposit and transfer path of FillBankDropDown
    /// and stores it in Session under "BankProductMapping" as a three-table DataSet. Table 0 holds
    /// the procedure's first result filtered to the configured allowed banks. Table 1 holds the
    /// procedure's second result, minus any product and master bank pair that has no match in table
    /// 0. Table 2 is a copy of the third result. On any exception the error is logged and nothing
    /// is stored, so FillBankDropDown then leaves the bank list empty.
    /// </summary>
    private void FillBankProductMapping()
    {
        try
        {
            Database ePgwDb = DatabaseFactory.CreateDatabase(GenericBLConfigManager.PG_CONN_STRING, true);
            
            // The stored procedure must return at least three result tables, because indexes 0, 1
            // and 2 are read below.
            DataSet dsAllProductBankMapping = ePgwDb.ExecuteDataSet("stp_PGGetBankListMappedToProduct");
            DataView dvFilteredAllProductBankMapping = dsAllProductBankMapping.Tables[0].DefaultView;
            // GenericMethods.FormatStringinInQueryFormat turns the configured allowed-bank setting
            // into the list placed inside the IN (...) clause. ToTable then copies only the
            // visible rows into a new, standalone table.
            dvFilteredAllProductBankMapping.RowFilter = "sBankId in (" + GenericMethods.FormatStringinInQueryFormat(PGConfigManager.PG_ALLOWEDBANKS) + ")";
            DataTable dtFilteredProductBankMapping = dvFilteredAllProductBankMapping.ToTable();
            DataTable dtForcedApprovalBankProductMap = dsAllProductBankMapping.Tables[1];
            // The rows are removed from a copy while the loop walks the original table, because
            // removing rows from the collection a foreach is enumerating would throw.
            DataTable dtUpdatedProductBankMapping = dtForcedApprovalBankProductMap.Copy();
            foreach (DataRow dr1 in dtForcedApprovalBankProductMap.Rows)
            {
                // Looks for an allowed-bank row with the same product id and master bank id as the
                // current row of table 1.
                DataRow[] drSelected = dtFilteredProductBankMapping.Select("sProductId = '" + dr1["sProductId"] + "' and sMasterBankId = '" + dr1["sMasterBankId"] + "'");
                if (drSelected == null || drSelected.Length == 0)
                {
                    // With no allowed match, the same pair is looked up in the copy. Only the
                    // first matching copy row is removed, so if a pair appears twice in table 1,
                    // the later duplicates stay.
                    DataRow[] drRemove = dtUpdatedProductBankMapping.Select("sProductId = '" + dr1["sProductId"] + "' and sMasterBankId = '" + dr1["sMasterBankId"] + "'");
                    if (drRemove != null)
                    {
                        dtUpdatedProductBankMapping.Rows.Remove(drRemove[0]);
                    }
                }
            }
            // Table order matters, because FillBankDropDown reads Tables[1] of this set. The first
            // two tables are new standalone tables, so they can be added directly.
            DataSet dsBankProductMapping = new DataSet();
            dsBankProductMapping.Tables.Add(dtFilteredProductBankMapping);
            dsBankProductMapping.Tables.Add(dtUpdatedProductBankMapping);
            // Copy() is needed because a DataTable that already belongs to a DataSet cannot be
            // added to a second one; adding it without a copy raises an ArgumentException.
            dsBankProductMapping.Tables.Add(dsAllProductBankMapping.Tables[2].Copy());
            // Session.Add replaces any mapping stored by an earlier call under the same key.
            Session.Add("BankProductMapping", dsBankProductMapping);
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "FillBankProductMapping", exc.ToString(), "PG");
        }
    }

    /// <summary>
    /// To check user bank templating level for dropdown banks
    /// </summary>
    private DataTable CheckUserBankTemplate(DataTable dtBankList, string strColumnName)
    {
        // Starts as an empty table, so when the lookup throws, the caller gets an empty table
        // instead of null.
        DataTable dtFilteredBankList = new DataTable();
        try
        {
            int nErrorCode = 0;
            string strErrorMsg = string.Empty;
            string strWhereCriteria = string.Empty;

            // Reads the user's bank template from the web admin database. The user id and group id
            // have single quotes doubled before they are embedded in the Exec string.
            DataFetcher clsDataFetcher = new DataFetcher(GenericBLConfigManager.WEBADMIN_CONN_STRING);
            DataTable dtUserBankTemplate = clsDataFetcher.ExecuteTable("Exec stp_WAGetUserBankTemplate '" + hUserId.Value.Replace("'", "''") + "', '" + hGroupId.Value.Replace("'", "''") + "'", ref nErrorCode, ref strErrorMsg, 0);
            clsDataFetcher.CloseConnection();
            // This is the caller's table's own DefaultView, so the RowFilter set below also stays
            // on that table's default view.
            DataView dvUserBankTemplate = dtBankList.DefaultView;

            // Only the first template row's sBankList is used. It is inserted as-is into an IN
            // clause, so it must already be a comma-separated list in filter syntax; for example
            // 'B1','B2' gives "sMasterBankId in ('B1','B2')".
            if ((dtUserBankTemplate != null) && (dtUserBankTemplate.Rows.Count > 0) && (!string.IsNullOrEmpty(Convert.ToString(dtUserBankTemplate.Rows[0]["sBankList"]))))
            {
                strWhereCriteria = strColumnName + " in (" + Convert.ToString(dtUserBankTemplate.Rows[0]["sBankList"]) + ")";
                if (strWhereCriteria.Length > 0)
                {
                    dvUserBankTemplate.RowFilter = strWhereCriteria;
                }
                dtFilteredBankList = dvUserBankTemplate.ToTable();
            }
            else
            {
                // With no template row, or an empty list, every row of the caller's table is
                // returned as a new table without template filtering.
                dtFilteredBankList = dvUserBankTemplate.ToTable();
            }

        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "CheckUserBankTemplate", exc.ToString(), "PG");
        }
        return dtFilteredBankList;
    }

    /// <summary>
    /// Check whether Bank is specified as a Default bank or not.
    /// </summary>
    private void CheckDefaultBank(string strProduct)
    {
        try
        {
            // Looks up the default bank configured for this user, group and product. The bank
            // counts only if it is also present in Session["BankList"], which FillBankDropDown
            // stores just before calling this method. When it qualifies, the bank and its account
            // are recorded in Session and the dropdown selects that bank. In every other case the
            // three default values are reset to empty strings.
            Database dbWebAdmin = DatabaseFactory.CreateDatabase(GenericBLConfigManager.WEBADMIN_CONN_STRING, true);

            // The values after the procedure name are matched to the stored procedure's parameters
            // by position, so their order must follow the procedure's parameter list.
            DataSet dsDefaultBankDetails = dbWebAdmin.ExecuteDataSet("stp_GetDefaultBankDetails", this.hUserId.Value, this.hGroupId.Value, strProduct );

            string strBankId = string.Empty;

            // If the result has no tables at all, Tables[0] throws; the exception is caught and
            // logged below, and the defaults are left as they were.
            if ( dsDefaultBankDetails != null && dsDefaultBankDetails.Tables[0].Rows.Count != 0)
            {
                if ( Session["BankList"] != null )
                {
                    strBankId = Convert.ToString( dsDefaultBankDetails.Tables[0].Rows[0]["sBankId"] );
                    DataView dvTemp = ((DataTable)Session["BankList"]).DefaultView;
                    // Checks that the default bank is among the banks just bound to
                    // cmbBankSelection. This check keeps the SelectedValue assignment below within
                    // the dropdown's items.
                    dvTemp.RowFilter = "sMasterBankId = '" + strBankId + "'";
                    DataTable dtTable = dvTemp.ToTable();

                    if ( dtTable != null && dtTable.Rows.Count > 0 )
                    {
                        Session["PG_DEFAULT_BANK"] = strBankId;
                        // The account number and customer id are stored as one string joined by
                        // "#^#"; for example, account 12345 and customer C001 give "12345#^#C001".
                        Session["PG_DEFAULT_ACCNO"] = Convert.ToString( dsDefaultBankDetails.Tables[0].Rows[0]["sAccountNo"] ) + "#^#" + Convert.ToString( dsDefaultBankDetails.Tables[0].Rows[0]["sCustomerId"] );
                        cmbBankSelection.SelectedValue = strBankId;
                        hidDefaultBank.Value = strBankId;
                        // Calls the selection-change handler directly with null arguments, so the
                        // bank's accounts load just as they would after a user picked the bank.
                        cmbBankSelection_SelectedIndexChanged(null, null);
                    }
                    else
                    {
                        // Resetting these values keeps an earlier request's default bank from
                        // carrying over when the default is not in the current list.
                        Session["PG_DEFAULT_BANK"] = "";
                        Session["PG_DEFAULT_ACCNO"] = "";
                        hidDefaultBank.Value = "";
                    }
                }
                else
                {
                    Session["PG_DEFAULT_BANK"] = "";
                    Session["PG_DEFAULT_ACCNO"] = "";
                    hidDefaultBank.Value = "";
                }
            }
            else
            {
                Session["PG_DEFAULT_BANK"] = "";
                Session["PG_DEFAULT_ACCNO"] = "";
                hidDefaultBank.Value = "";
            }
        }
        catch ( Exception exc )
        {
            LogWriter.WriteLog( "FundAllocation.aspx", "CheckDefaultBank", exc.ToString(), "PG" );
        }
    }

    /// <summary>
    /// Fill the bank dropdown list
    /// </summary>
    private void FillBankDropDown()
    {
        try
        {
            string strBankId = string.Empty;

            // Both dropdowns are cleared first, so items from the previous direction or product
            // never stay behind after rebinding.
            cmbBankSelection.Items.Clear();
            ddlBankacct.Items.Clear();
            DataTable dtBankList = null;

            // "0" is the product passed to CheckDefaultBank on the withdraw path, because only the
            // deposit and transfer branch assigns strProduct.
            string strProduct = "0";


            Database dbWebAdmin = DatabaseFactory.CreateDatabase(GenericBLConfigManager.WEBADMIN_CONN_STRING, true);

            DataSet dsBankSettings;

            // The branch is chosen by comparing the radio list's selected value with the literal
            // text "Withdraw Funds".
            if (this.radAllocateWithdraw.SelectedValue == "Withdraw Funds")
            {

                dsBankSettings = dbWebAdmin.ExecuteDataSet("stp_GetUserBankDetailsForPG", this.hUserId.Value, "", hGroupId.Value);

                if (dsBankSettings != null && dsBankSettings.Tables.Count > 0)
                {
                    DataView dv = dsBankSettings.Tables[0].DefaultView;
                    // Keeps only the bank accounts on which withdrawal is allowed.
                    dv.RowFilter = "bWithdrawAllowed=TRUE or bWithdrawAllowed=True";
                    DataTable dtBank = dv.ToTable();
                    string[] DistinctString = { "sBankName", "sBankId"};
                    // The first withdraw-allowed row flagged bDefault supplies the initial
                    // selection set further down; when no row is flagged, strBankId is null and
                    // the placeholder is selected.
                    strBankId = dtBank.AsEnumerable().Where(a => a.Field<bool>("bDefault")).Select(b => b.Field<string>("sBankId")).FirstOrDefault();

                    //Add Dist rows to datatable
                    dtBank = dtBank.DefaultView.ToTable(true, DistinctString);
                    // At this point dtBank holds distinct name and id pairs, so a bank with
                    // several accounts appears once. The pairs are copied into a table whose id
                    // column is named sMasterBankId, so both branches bind with the same
                    // DataValueField.
                    dtBankList = new DataTable();
                    dtBankList.Columns.Add(new DataColumn("sBankName", typeof(string)));
                    dtBankList.Columns.Add(new DataColumn("sMasterBankId", typeof(string)));
                    foreach (DataRow dr in dtBank.Rows)
                    {
                        DataRow drNew = dtBankList.NewRow();
                        drNew["sBankName"] = Convert.ToString(dr["sBankName"]);
                        drNew["sMasterBankId"] = Convert.ToString(dr["sBankId"]);
                        dtBankList.Rows.Add(drNew);
                    }
                }
            }
            else
            {
                // This branch depends on the mapping stored by FillBankProductMapping. Without it,
                // dtBankList stays null and the dropdown ends up with only the placeholder.
                if (this.Session["BankProductMapping"] != null)
                {
                    // The product is the value of the selected ddlWDFrom item; if nothing is
                    // selected, the index lookup throws, and the exception is logged by the catch
                    // below.
                    strProduct = ddlWDFrom.Items[ddlWDFrom.SelectedIndex].Value;
                    DataSet dsBankProductMapping = (DataSet)this.Session["BankProductMapping"];
                    bool bForcedApproval = false;

           
                    // The RowFilter is set on the default view of the DataTable held in Session,
                    // so the filter stays on that view for later readers of ProductMaster.
                    DataView dvProductMaster = ((DataTable)this.Session["ProductMaster"]).DefaultView;
                    dvProductMaster.RowFilter = "nFromProductId = '" + strProduct + "'";
                    dvProductMaster.ToTable();

                    // Table 1 is the mapping already reconciled against the allowed banks.
                    DataView dvBankProductMapping = dsBankProductMapping.Tables[1].DefaultView;
                    string strBankCriteria = string.Empty;

                    if ( !bForcedApproval )
                    {
                        string strBanks = string.Empty;
                        // Returns the banks this user or group may use for the chosen product;
                        // their ids become the sMasterBankId list in the filter.
                        dsBankSettings = dbWebAdmin.ExecuteDataSet("stp_WAGetUserBankDetails", this.hUserId.Value, this.hGroupId.Value, "", "", strProduct); //fetching only the eligible banks that the corresponding Customer or Group is eligible to withdraw/transfer funds from/to.
                        if (dsBankSettings.Tables.Count > 0 && dsBankSettings.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow dr in dsBankSettings.Tables[0].Rows)
                            {
                                // When the result has a bWithdrawAllowed column, only rows with a
                                // non-empty true value are listed; otherwise every bank is listed.
                                // For example, B1 true, B2 false and B3 DBNull give 'B1',.
                                // DBNull's text is empty, so the length test keeps the bool cast
                                // away from null values.
                                if (dsBankSettings.Tables[0].Columns.Contains("bWithdrawAllowed"))
                                {
                                    if (dr["bWithdrawAllowed"].ToString().Length > 0 && (bool)dr["bWithdrawAllowed"])
                                    {
                                        strBanks += "'" + dr["sBankId"] + "',";
                                    }
                                }
                                else
                                {
                                    strBanks += "'" + dr["sBankId"] + "',";
                                }
                            }
                            if (strBanks.EndsWith(","))
                            {
                                // Removes the trailing comma, so 'B1','B2', becomes 'B1','B2'.
                                strBanks = strBanks.Remove(strBanks.LastIndexOf(","), 1);
                            }
                            LogWriter.WriteLog("FundAllocation.aspx","FillBankDropDown"," sProductId = " + strProduct + " and sMasterBankId = " + strBanks, "PG");
                            // An empty list becomes ('') so that the filter expression stays valid
                            // while matching no real bank id.
                            strBankCriteria = "sProductId = '" + strProduct + "' and sMasterBankId in (" + (strBanks.Length > 0 ? strBanks : "''") + ")";
                        }
                        else
                        {
                            // When the procedure returns no rows, the criteria use an empty
                            // product id, so no mapping row passes the filter.
                            strBankCriteria = "sProductId = '' and sMasterBankId in ('')";
                        }
                    }
                    else
                    {
                        strBankCriteria = "sProductId = '" + strProduct + "' and sMasterBankId not in ('ATOMPGDC')"; //ATOMPGDC Bank needs to be excluded from the bank drop down
                    }
                    if (strBankCriteria.Length > 0)
                    {
                        dvBankProductMapping.RowFilter = strBankCriteria;
                    }
                    // ToTable copies the filtered rows into a new table, which is then bound and
                    // stored as BankList.
                    dtBankList = dvBankProductMapping.ToTable();
                    //Check whether user to bank mapping level
                    if ( dtBankList != null && dtBankList.Rows.Count > 0)
                    {
                        // Template filtering runs only when some rows are left, and it replaces
                        // dtBankList with the filtered copy.
                        dtBankList = this.CheckUserBankTemplate(dtBankList, "sMasterBankId");
                    }
                }
            }

            // BankList is stored even when it is null. CheckDefaultBank then treats the default
            // bank as absent.
            Session.Add("BankList", dtBankList);
            cmbBankSelection.DataSource = dtBankList;
            cmbBankSelection.DataTextField = "sBankName";
            cmbBankSelection.DataValueField = "sMasterBankId";
            cmbBankSelection.DataBind();

            ListItem SelectBankItem = new ListItem();
            SelectBankItem.Value = "0";
            SelectBankItem.Text = "Select Bank";
            // The placeholder item is inserted after DataBind, because binding replaces the
            // dropdown's items; inserting it at index 0 keeps it first.
            cmbBankSelection.Items.Insert(0, SelectBankItem);

            // On the withdraw path the flagged default bank is preselected; otherwise the "0"
            // placeholder is selected.
            cmbBankSelection.SelectedValue = (!string.IsNullOrEmpty(strBankId)) ? strBankId : "0";

            ListItem SelectBankAccItem = new ListItem();
            SelectBankAccItem.Value = "0";
            SelectBankAccItem.Text = "Select Bank Account No";
            ddlBankacct.Items.Clear();
            // The account list holds only its placeholder until FillBankAcct fills it for the
            // selected bank.
            ddlBankacct.Items.Insert(0, SelectBankAccItem);

            ddlBankacct.SelectedIndex = 0;

            // CheckDefaultBank may change the selected bank and load its accounts, so FillBankAcct
            // runs after it and reads the selection that results.
            this.CheckDefaultBank(strProduct);
            this.FillBankAcct(cmbBankSelection.SelectedValue);
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "FillBankDropDown", exc.ToString(), "PG");
        }
    }



    /// <summary>
    /// Returns true only when the user's ManagerVersion is a key in the configured
    /// integrated-manager list and the INTEGRATED_MANAGER_B2 setting equals "ON" exactly
    /// (case-sensitive).
    /// </summary>
    private bool CheckForIntegratedManager(User objUsr)
    {
        bool bChkForIntegratedManager = false;
        try
        {
            if (GenericBLConfigManager.MANAGER_VERSION_INTEGRATED_10X_LIST.ContainsKey(objUsr.ManagerVersion) && ( ConfigManager.INTEGRATED_MANAGER_B2=="ON"))
            {
                bChkForIntegratedManager = true;
            }
        }
        catch (Exception expException)
        {
            throw expException;
        }
        return bChkForIntegratedManager;
    }


    private void CreateFundAllocationRequest(bool bCreateFundAllocTable)
    {
        try
        {
            // The logged-in user is loaded from SessionManager the first time it is needed and
            // reused afterwards.
            if (objUser == null)
                objUser = SessionManager.GetLoggedinUser;

       
            // Sends a report request through one of two TradingBL calls, chosen by
            // CheckForIntegratedManager. The reply is a status letter: "N", "E" or "Y". strMsg
            // starts as "N", so a request that never returns a status reads as "no data".
            string strMsg = "N";
            if (CheckForIntegratedManager(objUser))
            {
                int nOrderBook = 2;
                int nMSBasedonManagerVersion = 0;
                long nMarketPeriodicity = FT.iNetNet.CommonMethods.GetAllExchangeCombinedPeriodicity(hUserId.Value.Trim(), objUser.ManagerVersion);
                DataView dvMarketSegments = FT.TradingBL.Reports.GetSegmentForMarginReport(objUser.UserInfo.OMConString, hUserId.Value.Trim(), hGroupId.Value.Trim()).DefaultView;
                // Keeps only the market segments whose nPeriodicity equals the user's combined
                // periodicity. The first such segment's id is used, or 0 when none match.
                dvMarketSegments.RowFilter = "nPeriodicity = " + nMarketPeriodicity;
                DataTable dtMarketSegments = dvMarketSegments.ToTable();
                if (dtMarketSegments != null && dtMarketSegments.Rows.Count > 0)
                {
                    nMSBasedonManagerVersion = Convert.ToInt32(dtMarketSegments.Rows[0]["nMarketSegmentId"]);
                }
                strMsg = FT.TradingBL.Reports.GenerateRMSQSReqForMarginReport(
                        objUser.UserInfo.OMConString, hUserId.Value.Trim(), hGroupId.Value.Trim(), hDealerCode.Value.Trim(), hGroupCode.Value.Trim(),
                        objUser.UserInfo.RMSMsmqpath, objUser.ManagerVersion,
                        nOrderBook, 7, nMSBasedonManagerVersion, 0);
            }
            else
            {
                int nReportId = 7;

                strMsg = FT.TradingBL.Reports.GenerateRMSQSRequest(objUser.UserInfo.OMConString, hUserId.Value.Trim(), hGroupId.Value.Trim(), hDealerCode.Value.Trim(), hGroupCode.Value.Trim(), nReportId, objUser.UserInfo.RMSMsmqpath, objUser.ManagerVersion,"");
            }
            // With the flag false, the request is only sent; the page is left unchanged. Any
            // status other than N, E or Y also leaves the label and grid as they are.
            if (bCreateFundAllocTable)
            {
                if (strMsg == "N")
                {
                    lblText.InnerText = "No data found";
                }
                else if (strMsg == "E")
                {
                    lblText.InnerText = "Error occurred while processing the request";
                }
                else if (strMsg == "Y")
                {
                    CreateFundAllocationTable();
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("FundAllocation.aspx","CreateFundAllocationRequest",exc.ToString().Trim(),"PG");
        }
    }

    /// <summary>
    /// Fetches the client funds view for the user and group from the database at OMConString, and
    /// binds it to gvFundAllocation only when the call reports error code 0. Binding fires
    /// gvFundAllocation_RowDataBound for each row, and that handler writes balances back through
    /// UpdateTradingBalance. So binding this grid also updates stored balances.
    /// </summary>
    protected void CreateFundAllocationTable()
    {
        try
        {
            if (objUser == null)
                objUser = SessionManager.GetLoggedinUser;
            DataFetcher dfSQLDB = new DataFetcher(objUser.UserInfo.OMConString);
            DataTable dtFundAllocation = new DataTable();

            int ierrorCode = 0;
            string sErrorMessage = "";
            string strCommand = " Exec stp_GenerateClientFundsView @sClientId = '" + hUserId.Value.Trim().Replace("'", "''") + "', @sGroupId = '" + hGroupId.Value.Trim().Replace("'", "''") + "'";
            DataSet dsData = dfSQLDB.ExecuteDataSet(strCommand, ref ierrorCode, ref sErrorMessage);
            // With two result tables the second holds the funds view; with one table, that table
            // is used. Any other count leaves an empty table bound.
            if (dsData.Tables.Count == 1)
            {
                dtFundAllocation = dsData.Tables[0];
            }
            else if (dsData.Tables.Count == 2)
            {
                dtFundAllocation = dsData.Tables[1];
            }

            if(ierrorCode == 0)
            {
                gvFundAllocation.DataSource = dtFundAllocation;
                gvFundAllocation.DataBind();
                // The table is disposed right after DataBind, because DataBind has already read
                // all rows into the grid.
                dtFundAllocation.Dispose();
            }
            else
            {
                LogWriter.WriteLog("FundAllocation.aspx","CreateFundAllocationTable",sErrorMessage.Trim(),"PG");
            }
        }
        catch(Exception exc)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "CreateFundAllocationTable", exc.ToString(), "PG");
        }
    }

    protected void CreateFundAllocationTable(long nPeriodicity)
    {
        try
        {
            if (objUser == null)
                objUser = SessionManager.GetLoggedinUser;
            DataFetcher dfSQLDB = new DataFetcher(objUser.UserInfo.OMConString);
            DataTable dtFundAllocation = new DataTable();

            int ierrorCode = 0;
            string sErrorMessage = "";
            string strCommand = " Exec stp_GenerateClientFundsView @sClientId = '" + hUserId.Value.Trim().Replace("'", "''") + "', @sGroupId = '" + hGroupId.Value.Trim().Replace("'", "''") + "',@nSQLService = 0, @nPeriodicity = " + nPeriodicity;
            DataSet dsData = dfSQLDB.ExecuteDataSet(strCommand, ref ierrorCode, ref sErrorMessage);
            if (dsData.Tables.Count == 1)
            {
                dtFundAllocation = dsData.Tables[0];
            }
            else if (dsData.Tables.Count == 2)
            {
                dtFundAllocation = dsData.Tables[1];
            }
            if (ierrorCode == 0)
            {
                gvFundAllocation.DataSource = dtFundAllocation;
                gvFundAllocation.DataBind();
                dtFundAllocation.Dispose();
            }
            else
            {
                LogWriter.WriteLog("FundAllocation.aspx", "CreateFundAllocationTable", sErrorMessage.Trim(), "PG");
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "CreateFundAllocationTable", exc.ToString(), "PG");
        }
    }


    protected void gvFundAllocation_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            
            // Header texts are replaced by their culture-specific names.
            if (e.Row.RowType == DataControlRowType.Header)
            {
                for (int i = 0; i < e.Row.Cells.Count; i++)
                {
                    e.Row.Cells[i].Text = ResourceManager.GetCultureSpecificNames(e.Row.Cells[i].Text);
                }
            }

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // dblBalAmt has no initial value; each branch below sets it before using it.
                double dblBalAmt, dblIPOBalAmt = 0;

                e.Row.Cells[0].Style.Add("font-weight", "bold");
                e.Row.Cells[1].Style.Add("font-weight", "bold");
                e.Row.Cells[2].Style.Add("font-weight", "bold");


                // Cell 1 holds the row label. In the "For Trading" row, cell 4 is sent as the
                // MutualFund balance and cell 3 as the IPO balance.
                if (e.Row.Cells[1].Text.Trim() == "For Trading")
                {
                    dblBalAmt = 0;
                    dblIPOBalAmt = 0;
                    // GridView renders empty or null values as "&nbsp;", so both blank forms count
                    // as zero.
                    if (e.Row.Cells[4].Text.Trim() != "" && e.Row.Cells[4].Text.Trim() != "&nbsp;")
                    {
                        dblBalAmt = Convert.ToDouble(e.Row.Cells[4].Text.Trim());
                    }
                    // The amount is sent in hundredths of the displayed value; for example,
                    // 1234.56 becomes 123456.
                    dblBalAmt = dblBalAmt * 100;
                    if (!UpdateTradingBalance(dblBalAmt, (Int32)enumFundAndProductCodes.MutualFund))
                    {
                        // On failure the controls are switched with 'P' and a red message is
                        // shown; on success the message is cleared and 'E' is passed. Each update
                        // on a row sets both the message and the controls, so the last update
                        // decides what is shown.
                        EnableDisableControls('P');
                        lblMessage.Style.Add("color", "red");
                        lblMessage.Text = "Error updating MutualFund Balance";
                    }
                    else
                    {
                        lblMessage.Text = "";
                        EnableDisableControls('E');
                    }

                    if (e.Row.Cells[3].Text.Trim() != "" && e.Row.Cells[3].Text.Trim() != "&nbsp;")
                    {
                        dblIPOBalAmt = Convert.ToDouble(e.Row.Cells[3].Text.Trim());
                    }
                    dblIPOBalAmt = dblIPOBalAmt * 100;
                    if (!UpdateTradingBalance(dblIPOBalAmt, (Int32)enumFundAndProductCodes.IPO))
                    {
                        EnableDisableControls('P');
                        lblMessage.Style.Add("color", "red");
                        lblMessage.Text = "Error updating IPO Balance";
                    }
                    else
                    {
                        lblMessage.Text = "";
                        EnableDisableControls('E');
                    }

                }

                if (e.Row.Cells[1].Text.Trim() == "For Transfer to MF/IPO/Withdrawal")
                {
                    dblBalAmt = 0;

                    if (e.Row.Cells[2].Text.Trim() != "" && e.Row.Cells[2].Text.Trim() != "&nbsp;")
                    {
                        dblBalAmt = Convert.ToDouble(e.Row.Cells[2].Text.Trim());
                    }

                    // The reserve is deducted from cell 2 before display. For example, with a 10
                    // percent reserve setting, an absolute setting of 500 and a balance of 8000,
                    // the reserve is 800, so "7200.00" is shown in cells 2 and 5. The value 720000
                    // is then sent as the Trading balance.
                    double dblAvailableBalance = GetTradingReserveBalaceAmount(dblBalAmt);
                    e.Row.Cells[2].Text = dblAvailableBalance.ToString("0.00");
                    e.Row.Cells[5].Text = dblAvailableBalance.ToString("0.00");

                    dblAvailableBalance = dblAvailableBalance * 100;
                    // The hundredths value is passed through
                    // FT.TradingBL.CommonMethods.FormatNumber with 2 and converted back to double
                    // before it is sent.
                    dblAvailableBalance = Convert.ToDouble( FT.TradingBL.CommonMethods.FormatNumber(dblAvailableBalance,2) );
                    
                    if (!UpdateTradingBalance(dblAvailableBalance, (Int32)enumFundAndProductCodes.Trading))
                    {
                        EnableDisableControls('P');
                        lblMessage.Style.Add("color", "red");
                        lblMessage.Text = "Error updating Trading Balance";
                    }
                    else
                    {
                        lblMessage.Text = "";
                        EnableDisableControls('E');
                    }

                }
                else if ((e.Row.Cells[1].Text.Trim() == "Available Balance") || (e.Row.Cells[1].Text.Trim() == "For Trading"))
                {
                    //Do nothing
                }
                else if (e.Row.Cells[1].Text.Trim() == "Deposit")
                {
                    // In a Deposit row, cell 0 is blanked and cells 1 to 5 take the add color.
                    e.Row.Cells[0].Text = "&nbsp;";
                    e.Row.Cells[1].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[2].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[3].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[4].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[5].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                }
                else if(e.Row.Cells[0].Text.Trim() == "ADD")
                {
                    // Rows whose first cell reads "ADD" take the add color. Every row not matched
                    // above falls through to the less color.
                    e.Row.Cells[0].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[1].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[2].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[3].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[4].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                    e.Row.Cells[5].Style.Add("color", PGConfigManager.FUNDSVIEW_ADD_COLOR);
                }
                else
                {
                    e.Row.Cells[0].Style.Add("color", PGConfigManager.FUNDSVIEW_LESS_COLOR);
                    e.Row.Cells[1].Style.Add("color", PGConfigManager.FUNDSVIEW_LESS_COLOR);
                    e.Row.Cells[2].Style.Add("color", PGConfigManager.FUNDSVIEW_LESS_COLOR);
                    e.Row.Cells[3].Style.Add("color", PGConfigManager.FUNDSVIEW_LESS_COLOR);
                    e.Row.Cells[4].Style.Add("color", PGConfigManager.FUNDSVIEW_LESS_COLOR);
                    e.Row.Cells[5].Style.Add("color", PGConfigManager.FUNDSVIEW_LESS_COLOR);
                }

                if (e.Row.Cells[1].Text.Trim() == "Adhoc Deposit")
                {
                    // For these rows, columns 3 and 4 do not apply, so they show "NA".
                    e.Row.Cells[3].Text = "NA";
                    e.Row.Cells[4].Text = "NA";
                }

                if (e.Row.Cells[1].Text.Trim() == "Collateral Deposit")
                {
                    e.Row.Cells[3].Text = "NA";
                    e.Row.Cells[4].Text = "NA";
                }

                if (e.Row.Cells[1].Text.Trim() == "Credit For Sale Deposit")
                {
                    e.Row.Cells[3].Text = "NA";
                    e.Row.Cells[4].Text = "NA";
                }

                if (e.Row.Cells[1].Text.Trim() == "Margin")
                {
                    e.Row.Cells[3].Text = "NA";
                    e.Row.Cells[4].Text = "NA";
                }

                if (e.Row.Cells[1].Text.Trim() == "Booked Profit/Loss")
                {
                    e.Row.Cells[3].Text = "NA";
                    e.Row.Cells[4].Text = "NA";
                }

                if (e.Row.Cells[1].Text.Trim() == "Mark to Market Profit/Loss")
                {
                    e.Row.Cells[3].Text = "NA";
                    e.Row.Cells[4].Text = "NA";
                }

                if (e.Row.Cells[1].Text.Trim() == "Available Balance")
                {
                    // The Available Balance row shows only its labels; every amount cell is
                    // blanked.
                    e.Row.Cells[2].Text = "";
                    e.Row.Cells[3].Text = "";
                    e.Row.Cells[4].Text = "";
                    e.Row.Cells[5].Text = "";
                }

                if (e.Row.Cells[1].Text.Trim() == "Total Utilization")
                {
                    e.Row.Cells[3].Text = "NA";
                    e.Row.Cells[4].Text = "NA";
                }

                if (e.Row.Cells[1].Text.Trim() == "For Transfer to MF/IPO/Withdrawal")
                {
                    // The transfer row's cells 3 and 4 are replaced after cells 2 and 5 received
                    // the available amount, so that row shows the amount only in cells 2 and 5.
                    e.Row.Cells[3].Text = "NA";
                    e.Row.Cells[4].Text = "NA";
                }

                // Translation runs last, so it also sees the "NA" and formatted texts set above.
                for (int c = 0; c < e.Row.Cells.Count; c++)
                {
                    e.Row.Cells[c].Text = ResourceManager.GetCultureSpecificNames(e.Row.Cells[c].Text);
                }

            }
        }
        catch(Exception exc)
        {
            // An exception is caught inside the handler for that one row, so the grid still binds
            // the rows that follow.
            LogWriter.WriteLog("FundAllocation.aspx","gvFundAllocation_RowDataBound",exc.ToString(),"PG");
        }
    }

    /// <summary>
    /// To deduct the reserve block amount from the available amount
    /// </summary>
    private double GetTradingReserveBalaceAmount(double dblTradingBalanceAmt)
    {
        // Deducts the larger of two reserves, floored at zero: a percentage of the balance and a
        // fixed absolute amount. An empty setting counts as 0. For example, a balance of 2000 with
        // 10 percent and 500 gives 200 versus 500, so the result is 1500. A balance of 300 with
        // 500 gives -200, which becomes 0.
        string strReserveFromAllocationFundPercentage = ConfigManager.RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_PERCENTAGE.Trim();
        string strReserveFromAllocationFundAbsolute = ConfigManager.RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_ABSOLUTE.Trim();
        double dblReservePer = 0;
        Int32 nReserveBlockAbsolute = 0;
        double dblReservePerAmt = 0;
        double dblAvailableBalance = dblTradingBalanceAmt;

        if (strReserveFromAllocationFundPercentage.Length != 0)
        {
            dblReservePer = Convert.ToDouble(strReserveFromAllocationFundPercentage);
            dblReservePerAmt = ((dblReservePer * dblAvailableBalance) / 100);
        }
        if (strReserveFromAllocationFundAbsolute.Length != 0)
        {
            // The absolute setting must be a whole number; a value such as "750.5" makes
            // Convert.ToInt32 throw. No try block here, so the caller's handler catches it.
            nReserveBlockAbsolute = Convert.ToInt32(strReserveFromAllocationFundAbsolute);
        }

        // A negative balance gives a negative percentage reserve, so the absolute amount is
        // deducted instead, and the floor below then applies.
        if (dblReservePerAmt > nReserveBlockAbsolute)
        {
            dblAvailableBalance -= dblReservePerAmt;
        }
        else
        {
            dblAvailableBalance -= nReserveBlockAbsolute;
        }

        if (dblAvailableBalance < 0)
        {
            dblAvailableBalance = 0;
        }

        return dblAvailableBalance;
    }

    protected bool UpdateTradingBalance(double dblBalanceAmt, Int32 iProductCode)
    {
        bool bUpdateTradingBalance = false;
        try
        {
            Int32 iErrorCode = 0;
            string sErrorMessage = "";
            // The product code, user id, amount and group id are embedded in one Exec string, with
            // quotes doubled in the two ids.
            string strCommand = "Exec stp_PGUpdateTradingBalance " + iProductCode + ",'" + hUserId.Value.Trim().Replace("'", "''") + "', " + dblBalanceAmt + ", '" + hGroupId.Value.Trim().Replace("'", "''") + "'";
            if (objUser == null)
                objUser = SessionManager.GetLoggedinUser;
            DataFetcher dfSQLDB = new DataFetcher(objUser.UserInfo.PGWDBConString);
            dfSQLDB.ExecuteQuery(strCommand, ref iErrorCode, ref sErrorMessage);
            // The first connection is closed before a second DataFetcher may replace it.
            dfSQLDB.CloseConnection();
            if (iErrorCode == 0)
            {
                bUpdateTradingBalance = true;
            }
            else
            {
                bUpdateTradingBalance = false;
                LogWriter.WriteLog("FundAllocation.aspx", "UpdateTradingBalance", sErrorMessage.Trim(), "PG");
            }
            // When objUser.OdinUser is set, the same command is also run on the OMConString
            // database, even if the first update failed. The result is true only when every update
            // that ran reported error code 0.
            if (objUser.OdinUser)
            {
                dfSQLDB = new DataFetcher(objUser.UserInfo.OMConString);
                dfSQLDB.ExecuteQuery(strCommand, ref iErrorCode, ref sErrorMessage);
                dfSQLDB.CloseConnection();
                if (iErrorCode != 0)
                {
                    bUpdateTradingBalance = false;
                    LogWriter.WriteLog("FundAllocation.aspx", "UpdateTradingBalance", sErrorMessage.Trim(), "PG");
                }
            }
        }
        catch (Exception exc)
        {

            // Any exception yields false and is logged, so callers see a failed update instead of
            // an exception.
            bUpdateTradingBalance = false;
            LogWriter.WriteLog("FundAllocation.aspx", "UpdateTradingBalance", exc.ToString(), "PG");
        }
        return bUpdateTradingBalance;
    }
}
