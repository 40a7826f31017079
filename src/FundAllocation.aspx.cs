/*
 * Drives a web page where a logged-in user withdraws funds from one product, picks a bank account,
 * and views balances and allocation requests per periodicity. Page_Load fills hidden fields,
 * session tables and dropdowns on the first request; later postbacks read the user again from the
 * session and rely on those hidden fields. The submit handler checks the amount, the cut-off time
 * and the manager status, then writes the request in one transaction on the gateway database and,
 * for Odin users, in a second transaction on the manager database, committing both together. After
 * a successful write it updates statuses, may poll for a back-office answer, and sends
 * notifications. The balance table in Session["ProductBalance"] is shared by the cut-off check,
 * GetBalanceAmount and the refresh after a refused request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using FT;
using FT.GenericBL;
using FT.iNetNet;
using FT.PGBL;
using PGRMS;

public partial class PaymentGateway_FundAllocation : FT.PaymentGateway.BasePage, IRequiresSessionState
{
    protected void btnWDSubmit_Click(object sender, EventArgs e)
    {
        try
        {
            // lblWDBalance holds the balance that ddlWDFrom_SelectedIndexChanged formatted, and
            // txtWDAmount holds the requested amount in the same unit; both are parsed here before
            // any other check.
            double dbAvailBalance = Convert.ToDouble(lblWDBalance.Text);
            double dbWDAmount = Convert.ToDouble(txtWDAmount.Text);
            
            // Zero and negative amounts are refused. The next check rejects only a strictly larger
            // amount, so with a balance of 100.00 a request of 100.00 passes and 100.01 fails.
            if (dbWDAmount <= 0)
            {
                lblMessage.Style.Add("color", "red");
                lblMessage.Text = "Please enter Amount greater than 0";
                return;
            }

            if (dbWDAmount > dbAvailBalance)
            {
                lblMessage.Style.Add("color", "red");
                lblMessage.Text = MsgManager.GetMsgCodeValue("PG12");
                txtAllocAmount.Focus();
                return;
            }


            #region "-- Added to check product cut off time validation --"
            // With the switch ON, the selected product's row in the session balance table supplies
            // its cut-off time. When there is no row, or the time can't be parsed, the request
            // continues. A missing session table throws into the outer catch. The filter stays on
            // the session table's DefaultView, while GetBalanceAmount reads with Select, which
            // ignores that filter.
            if (PGConfigManager.PRODUCTWISE_FUND_WITHDRAWAL_CUTOFF == "ON")
            {
                DataView dv = ((DataTable)Session["ProductBalance"]).DefaultView;
                dv.RowFilter = "ProductId in ('" + ddlWDFrom.SelectedValue + "')";
                if (dv != null && dv.ToTable().Rows.Count > 0)
                {

                    string _cutOffTime = Convert.ToString(dv.ToTable().Rows[0]["CutOffTime"]);

                    // ValidateCutOffTime returns true once the time of day is past the cut-off, so
                    // true here means the request is too late. With "15:30", a submit at 15:45 is
                    // refused and the time is inserted into the PG09 message.
                    if (ValidateCutOffTime(_cutOffTime))
                    {
                        lblMessage.Style.Add("color", "red");
                        lblMessage.Text = string.Format(MsgManager.GetMsgCodeValue("PG09"), _cutOffTime);
                        return;
                    }
                }
            }
            #endregion


            // A new page object is created for each request, so fields are not kept between
            // postbacks. The helper object is therefore rebuilt, and the user reloaded from the
            // session, in every handler that needs them.
            OMSFundAllocation = new clsPGFundAllocation();

            if (objUser == null)
            {
                objUser = SessionManager.GetLoggedinUser;
            }

            // When withdrawal through Odin is allowed (setting missing or OFF), the manager at
            // hManagerIP must report status "0". Any other answer stops the request and resets the
            // product dropdown to its placeholder.
            if ((ConfigManager.DISALLOW_WITHDRAWAL_FROM_ODIN == null) || (ConfigManager.DISALLOW_WITHDRAWAL_FROM_ODIN == "OFF"))
            {
                if (OMSFundAllocation.GetManagerStatus(objUser.UserInfo.WEBADMINConString, hManagerIP.Value.Trim()) != "0")
                {
                    lblMessage.Style.Add("color", "red");
                    lblMessage.Text = "NetNet Service is not running. Please contact administrator";
                    ddlWDFrom.SelectedIndex = 0;
                    return;
                }

            }

            if (dbWDAmount > dbAvailBalance)
            {
                FundWithdrawalReqPriorityWise();
                ddlWDFrom.SelectedIndex = 0;
                return;
            }

            string strQuery = "";
            int intProductCode = 12;


            if (objUser == null)
            { objUser = SessionManager.GetLoggedinUser; }


            // The manager-database connection is opened and given a transaction only for Odin
            // users. For other users it stays closed and myTransaction stays null, and each write
            // or commit on it below is guarded by the same OdinUser test.
            SqlConnection myConnection = new SqlConnection();
            SqlCommand myCommand = new SqlCommand();
            SqlTransaction myTransaction = null;

            if (objUser.OdinUser)
            {
                myConnection.ConnectionString = objUser.UserInfo.OMConString;
                myConnection.Open();
                myTransaction = myConnection.BeginTransaction();
                myCommand.Connection = myConnection;
                myCommand.CommandTimeout = 0;
                myCommand.Transaction = myTransaction;
            }

            // The gateway-database connection always opens with its own transaction. Every insert
            // below runs on myCommandPG first and then, for Odin users, repeats the same text on
            // myCommand, so both databases receive identical statements.
            SqlConnection myConnectionPG = new SqlConnection();
            SqlCommand myCommandPG = new SqlCommand();

            myConnectionPG.ConnectionString = objUser.UserInfo.PGWDBConString;
            myConnectionPG.Open();
            SqlTransaction myTransactionPG = myConnectionPG.BeginTransaction();
            myCommandPG.Connection = myConnectionPG;
            myCommandPG.CommandTimeout = 0;
            myCommandPG.Transaction = myTransactionPG;


            try
            {
                int intRecordAffected = 0;
                string strErrorDesc = "";

                // The unique id is taken inside the gateway transaction. It is reused as the
                // client reference number, as the base of each gateway reference, as the reference
                // number shown to the user, and as the key for the later status updates and
                // polling.
                strQuery = "Exec stp_GetUniqueID " + intProductCode + " ";
                myCommandPG.CommandType = CommandType.Text;
                myCommandPG.CommandText = strQuery;
                string Uniqueid = myCommandPG.ExecuteScalar().ToString();

                // The dealer id is read from the web-admin database through its own DataFetcher,
                // outside both transactions, and that connection is closed at once.
                strQuery = "Exec stp_GetManagerDealerID '" + EscapeSqlLiteral(hManagerIP.Value) + "' ";
                GenericDBManipulation.DataFetcher df = new GenericDBManipulation.DataFetcher(objUser.UserInfo.WEBADMINConString);
                string DealerId = Convert.ToString(df.ExecuteScalar(strQuery, ref intRecordAffected, ref strErrorDesc));
                df.CloseConnection();

                int ddlWDFromInt = Convert.ToInt32(ddlWDFrom.SelectedValue);
                // From here on, amounts are in hundredths and a withdrawal is sent as a negative
                // value: 250.50 becomes 25050, and fundWDAmount becomes -25050.
                dbWDAmount = dbWDAmount * 100;
                double fundWDAmount = -1 * dbWDAmount;
                bool blnResponse = false;


                #region Product Wise Periodicity - Fund Allocation and Withdrawal
                //**Fund Deallocation
                GenericDBManipulation.DataFetcher dfgwdb = new GenericDBManipulation.DataFetcher(GenericConfigManager.PG_CONN_STRING);
                // Returns the periodicities mapped to the selected product for the user's manager
                // version; each row's nPGPeriodicityId drives one pass of the loop below.
                strQuery = "Exec stp_GetMappedPeriodicity " + Convert.ToInt32(ddlWDFrom.SelectedValue) + " , '" + objUser.ManagerVersion.Trim() + "'";
                DataSet dsGW = dfgwdb.ExecuteDataSet(strQuery, ref intRecordAffected, ref strErrorDesc);

                // Product values "7" and "8" skip the per-periodicity loop and take the else
                // branch, which inserts one request and then moves the funds with stp_PGMoveFunds.
                if (ddlWDFrom.SelectedValue != "7" && ddlWDFrom.SelectedValue != "8")
                {
                    // When the dataset is null the loop is skipped and both transactions are
                    // committed with nothing inserted. blnResponse then stays false, so the user
                    // sees the error message.
                    if (dsGW != null)
                    {
                        // The balance is read again from the database (bRefresh true), which also
                        // rebuilds Session["ProductBalance"], and is scaled to hundredths to
                        // compare with dbWDAmount. A fresh balance of 200.00 gives 20000, so a
                        // 250.50 request (25050) is refused.
                        double dBalanceamount = GetBalanceAmount(Convert.ToInt32(ddlWDFrom.SelectedValue), true);
                        dBalanceamount = dBalanceamount * 100;
                        if (dbWDAmount > dBalanceamount)
                        {
                            lblMessage.Style.Add("color", "red");
                            lblMessage.Text = MsgManager.GetMsgCodeValue("PG10");
                            txtWDAmount.Focus();
                            // On refusal the fresh balance is scaled back and written to the label
                            // in the configured format, so the user sees the current figure.
                            dBalanceamount = dBalanceamount / 100;
                            if (strFormat == "INDIAN")
                            {
                                strAvailWDBalance = dBalanceamount.ToString(strFormatter, info);
                                lblWDBalance.Text = strAvailWDBalance;
                            }
                            else
                            {
                                strAvailWDBalance = dBalanceamount.ToString(strFormatter);
                                lblWDBalance.Text = strAvailWDBalance;
                            }
                            ddlWDFrom.Focus();
                            CreateProductBalanceTable(2);

                            // Both transactions are committed before returning so that neither is
                            // left open; the finally below then closes the connections.
                            myTransactionPG.Commit();
                            if (objUser.OdinUser)
                            {
                                myTransaction.Commit();
                            }
                            return;
                        }

                        // Runs one pass per mapped periodicity. Each pass sends the same negative
                        // amount to the manager under its own periodicity.
                        for (int k = 0; k < dsGW.Tables[0].Rows.Count; k++)
                        {
                            //**Fund Deallocation in Exch for dealer
                            OMSFundAllocation.DealerId = hUserId.Value.Trim();
                            OMSFundAllocation.GroupId = hGroupId.Value.Trim();
                            OMSFundAllocation.ClientRmsNo = Uniqueid;
                            // Each pass gets its own gateway reference built from the dealer id,
                            // the unique id and the pass index. Dealer "D1" with unique id "500"
                            // gives "D1_500_0", then "D1_500_1".
                            OMSFundAllocation.GWRmsNo = DealerId.Trim() + "_" + Uniqueid + "_" + k.ToString();
                            OMSFundAllocation.Amount = fundWDAmount;
                            OMSFundAllocation.UtilizedAmount = 0;
                            OMSFundAllocation.Periodicity = Convert.ToInt64(dsGW.Tables[0].Rows[k]["nPGPeriodicityId"].ToString());
                            OMSFundAllocation.ManagerId = hManagerIP.Value.Trim();
                            OMSFundAllocation.DealerCode = "";
                            OMSFundAllocation.ErrMessage = "";

                            /*Code Added to Maintain Logs for allocation*/
                            string strTmp = "DealerId-" + hUserId.Value.Trim() + " :: GroupId-" + hGroupId.Value.Trim() + " :: ";
                            strTmp += "ClientRmsNo-" + Uniqueid.Trim() + " :: GWRmsNo-" + DealerId.Trim() + "_" + Uniqueid + "_" + k.ToString() + " :: ";
                            strTmp += "Amount-" + fundWDAmount.ToString() + " :: UtilizedAmount-0 :: Periodicity-" + OMSFundAllocation.Periodicity + " :: ";
                            strTmp += "ManagerId-" + hManagerIP.Value.Trim() + " :: DealerCode- :: ErrMessage- ";

                            // Every pass writes its request fields to the PG log before the insert
                            // and the send.
                            LogWriter.WriteLog("FundAllocation.aspx", "Fund Withdrawal Message", strTmp, "PG");
                            /*Code Ended to Maintain Logs for allocation*/

                            string BankCodeForDataBase = string.Empty;
                            string LogOnIDKey = string.Empty;


                            // With dynamic bank selection ON, the chosen bank's value and the text
                            // of the chosen account item (the account number) are stored with the
                            // request; otherwise both are empty strings.
                            if (PGConfigManager.PG_DynamicBankSelectionKeyForFundWithdrawal == "ON")
                            {
                                BankCodeForDataBase = cmbBankSelection.SelectedValue;
                                LogOnIDKey = ddlBankacct.SelectedItem.ToString();
                            }
                            else
                            {
                                BankCodeForDataBase = string.Empty;
                                LogOnIDKey = string.Empty;
                            }

                            // Only the first pass inserts the withdrawal request, so each submit
                            // creates one request row however many periodicities there are. The
                            // trailing flags are 1 when Odin withdrawal is allowed, 1 when the
                            // user logged in through Odin and is an Odin user, and 1 for product
                            // "BO". They are followed by the manager version, the bank code and
                            // the logon key.
                            if (k == 0)
                            {
                                strQuery = "Exec stp_PGInsertFundWithdrawalRequest " + ddlWDFromInt + ", " + ddlWDFromInt + ", ";
                                strQuery += "'" + EscapeSqlLiteral(hUserId.Value.Trim()) + "', " + fundWDAmount + ", '" + Uniqueid + "', ";
                                strQuery += "'" + EscapeSqlLiteral(hUserId.Value.Trim()) + "', '" + EscapeSqlLiteral(hGroupId.Value.Trim()) + "', '', ''";
                                if ((ConfigManager.DISALLOW_WITHDRAWAL_FROM_ODIN == null) || (ConfigManager.DISALLOW_WITHDRAWAL_FROM_ODIN == "OFF"))
                                { strQuery += ", 1"; }
                                else
                                { strQuery += ", 0"; }

                                if (objUser.LoginThroughOdin && objUser.OdinUser)
                                {
                                    strQuery += ", 1";
                                }
                                else
                                {
                                    strQuery += ", 0";
                                }

                                if (hProduct.Value == "BO")
                                {
                                    strQuery += ", 1";
                                }
                                else
                                {
                                    strQuery += ", 0";
                                }

                                strQuery += ", '" + objUser.ManagerVersion + "'";


                                strQuery += ",'" + EscapeSqlLiteral(BankCodeForDataBase) + "','" + EscapeSqlLiteral(LogOnIDKey) + "'";


                                myCommandPG.CommandText = strQuery;
                                myCommandPG.ExecuteNonQuery();
                                if (objUser.OdinUser)
                                {
                                    myCommand.CommandText = strQuery;
                                    myCommand.ExecuteNonQuery();
                                }
                            }

                            // SendDataToOMS is the left operand, so it runs on every pass, while
                            // the right operand carries the earlier results forward. blnResponse
                            // is therefore true only if every pass succeeded: two passes returning
                            // true and then false leave it false.
                            if ((ConfigManager.DISALLOW_WITHDRAWAL_FROM_ODIN == null) || (ConfigManager.DISALLOW_WITHDRAWAL_FROM_ODIN == "OFF"))
                            {
                                blnResponse = OMSFundAllocation.SendDataToOMS(objUser.ManagerVersion) && (k == 0 || blnResponse);
                            }
                            else
                            {
                                // With Odin withdrawal disallowed nothing is sent to the manager.
                                // Instead, one allocation request of type 'FA' is inserted per
                                // periodicity, and the pass counts as a success.
                                blnResponse = true;
                                strQuery = "Exec stp_PGInsertFundAllocationRequest " + ddlWDFromInt + ", '" + EscapeSqlLiteral(hUserId.Value.Trim()) + "', ";
                                strQuery += fundWDAmount + ", '" + Uniqueid + "', 'FA', ";
                                strQuery += "'" + EscapeSqlLiteral(hUserId.Value.Trim()) + "', '" + EscapeSqlLiteral(hGroupId.Value.Trim()) + "', " + OMSFundAllocation.Periodicity + ", 0";


                                myCommandPG.CommandText = strQuery;
                                myCommandPG.ExecuteNonQuery();
                                if (objUser.OdinUser)
                                {
                                    myCommand.CommandText = strQuery;
                                    myCommand.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // Commits the manager transaction first and the gateway transaction second.
                    // SqlTransaction.Connection becomes null after a commit, and the catch below
                    // relies on that to skip rolling back committed work.
                    if (objUser.OdinUser)
                    {
                        myTransaction.Commit();
                    }
                    myTransactionPG.Commit();
                }
                else
                {

                    #region ** Insert To netENet DB **
                    // Same insert as the first loop pass, except that the Odin-withdrawal flag is
                    // always 1 and no bank code or logon key is appended.
                    strQuery = "Exec stp_PGInsertFundWithdrawalRequest " + ddlWDFromInt + ", " + ddlWDFromInt + ", ";
                    strQuery += "'" + EscapeSqlLiteral(hUserId.Value.Trim()) + "', " + fundWDAmount + ", '" + Uniqueid + "', ";
                    strQuery += "'" + EscapeSqlLiteral(hUserId.Value.Trim()) + "', '" + EscapeSqlLiteral(hGroupId.Value.Trim()) + "', '', '', 1";


                    if (objUser.LoginThroughOdin && objUser.OdinUser)
                    {
                        strQuery += ", 1";
                    }
                    else
                    {
                        strQuery += ", 0";
                    }

                    if (hProduct.Value == "BO")
                    {
                        strQuery += ", 1";
                    }
                    else
                    {
                        strQuery += ", 0";
                    }

                    strQuery += ", '" + objUser.ManagerVersion + "'";


                    myCommandPG.CommandText = strQuery;
                    myCommandPG.ExecuteNonQuery();
                    if (objUser.OdinUser)
                    {
                        myCommand.CommandText = strQuery;
                        myCommand.ExecuteNonQuery();
                    }
                    #endregion

                    #region ** Send Details to MANAGER **

                    // Moves the funds with type 'FA', using the selected product as both source
                    // and target, inside the same transactions as the insert above.
                    strQuery = "Exec stp_PGMoveFunds " + ddlWDFromInt + ", " + ddlWDFromInt + ", ";
                    strQuery += "'" + EscapeSqlLiteral(hUserId.Value.Trim()) + "', " + fundWDAmount + ", '" + Uniqueid + "', ";
                    strQuery += "'FA', '" + EscapeSqlLiteral(hUserId.Value.Trim()) + "', '" + EscapeSqlLiteral(hGroupId.Value.Trim()) + "'";

                    myCommandPG.CommandText = strQuery;
                    myCommandPG.ExecuteNonQuery();
                    if (objUser.OdinUser)
                    {
                        myCommand.CommandText = strQuery;
                        myCommand.ExecuteNonQuery();
                    }

                    #endregion
                    if (objUser.OdinUser)
                    {
                        myTransaction.Commit();
                    }
                    myTransactionPG.Commit();

                    // This branch reports success as soon as both commits finish; there is no
                    // manager call whose answer must be checked.
                    blnResponse = true;
                }
                #endregion

                // The database writes are already committed at this point, so a failure in the
                // status updates, the polling or the notifications does not undo them.
                if (blnResponse)
                {
                    lblMessage.Style.Add("color", "green");
                    lblMessage.Text = "<Br/> Request for Withdraw Funds has been successfully sent.";
                    lblMessage.Text += " Click on ";

                    // When the refresh button has no text, the message carries a clickable link
                    // that calls OnRefresh(1); otherwise it shows the plain word.
                    if (btnWDRefresh.Text == "")
                        lblMessage.Text += "<a href='#' onclick='javascript:OnRefresh(1);'>Refresh</a> link";
                    else
                        lblMessage.Text += "Refresh";

                    lblMessage.Text += " to view updated Funds View";
                    lblMessage.Text += "<Br/>Transaction Reference No: " + Uniqueid;

                    // Requests with the TECHEXCEL back office are marked "A" at once, and all
                    // others "P". The manager copy is updated only when the gateway update returns
                    // true.
                    string strStatus = GenericConfigManager.BACKOFFICE_VENDOR_ID == "TECHEXCEL" ? "A" : "P";

                    if (OMSFundAllocation.UpdateFundWithdrawalStatus(objUser.UserInfo.PGWDBConString, objUser.UserId, Uniqueid.Trim(), strStatus, 0))
                    {
                        OMSFundAllocation.UpdateFundWithdrawalStatusInManager(objUser.UserInfo.OMConString, objUser.UserId, Uniqueid.Trim(), strStatus, 0);
                    }

                    // For TECHEXCEL, intTranStatus starts at 0 and the allocation data is polled
                    // up to PG_FUNDTRANSFER_LOOPS times, sleeping between polls. Rows in the first
                    // table mean success (status 1). With 3 loops and no rows at all, the status
                    // stays 0. For other vendors it stays 1 without any polling.
                    int intFundTransferLoop = ConfigManager.PG_FUNDTRANSFER_LOOPS;
                    int intTranStatus = 1;
                    try
                    {
                        if (GenericConfigManager.BACKOFFICE_VENDOR_ID != null && GenericConfigManager.BACKOFFICE_VENDOR_ID == "TECHEXCEL")
                        {
                            intTranStatus = 0;
                            Microsoft.Practices.EnterpriseLibrary.Data.Database dbBGateway = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);

                            for (int i = 1; i <= intFundTransferLoop; i++)
                            {
                                DataSet dsFundAllocationData = dbBGateway.ExecuteDataSet("stp_GetFundAllocationData", objUser.UserId, Uniqueid);
                                if (dsFundAllocationData.Tables.Count > 0 && dsFundAllocationData.Tables[0].Rows.Count > 0)
                                {
                                    intTranStatus = 1;
                                    break;
                                }
                                // Rows in the second table carry an error description. Its first
                                // row is logged and polling stops, with intTranStatus left at 0.
                                if (dsFundAllocationData.Tables.Count > 0 && dsFundAllocationData.Tables[1].Rows.Count > 0)
                                {
                                    LogWriter.WriteLog("FundAllocation.aspx", "Fund Withdrawal Message", " ErrorDesc " + Convert.ToString(dsFundAllocationData.Tables[1].Rows[0]["sErrorDesc"]), "PG");
                                    break;
                                }
                                System.Threading.Thread.Sleep(ConfigManager.PG_FUNDTRANSFER_RESPONSE_SLEEP_INTERVAL);
                            }

                            LogWriter.WriteLog("FundAllocation.aspx", "SubmitFundWithdrawalRequest **Response ", " intTranStatus " + intTranStatus, "PG");
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure while polling shows an error message but doesn't stop the
                        // steps below, which run with intTranStatus as it stood.
                        lblMessage.Style.Add("color", "red");
                        lblMessage.Text = "Error occurred, while Withdrawing funds";
                        LogWriter.WriteLog("FundAllocation.aspx", "SubmitFundWithdrawal Response check", ex.ToString(), "PG");
                    }

                    string strUserid = hUserId.Value.Trim();
                    // Turns the stored amount back into a positive figure: -25050 * -1 / 100 gives
                    // "250.5".
                    string strAmount = Convert.ToString((fundWDAmount * -1) / 100);
                    string _eventStatus = strStatus == "A" ? "ACCEPTED" : "Initiated";
                    string currentTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                    string _productName = CommonMethods.GetProductName(Convert.ToString(ddlWDFromInt), "");

                    #region NewlyAdd
                    // The notification is sent for every successful request, whatever
                    // intTranStatus is, with "ACCEPTED" for status "A" and "Initiated" otherwise.
                    eBuzzBL.Message.SendFundWithdraw(strUserid, hGroupId.Value.Trim(), _productName, strAmount, currentTime, _eventStatus, Uniqueid);
                    #endregion

                    // Fund intimation runs only when it is switched ON and intTranStatus is 1.
                    // TECHEXCEL goes to the back-office gateway with request type 2 and the
                    // negative amount in hundredths, or is only logged when no gateway URL is set.
                    // Other vendors post a response of type "FW".
                    if (PGConfigManager.PG_ODIN_FUNDINTIMATION_ALLOWED == "ON" && intTranStatus == 1)
                    {
                        if (GenericConfigManager.BACKOFFICE_VENDOR_ID != null && GenericConfigManager.BACKOFFICE_VENDOR_ID == "TECHEXCEL")
                        {
                            if (GenericConfigManager.BACKOFFICE_GATEWAY_URL != null && GenericConfigManager.BACKOFFICE_GATEWAY_URL.Length > 0)
                            {
                                //Fund Withdrawal BackOffice Gateway Call
                                PGCommonMethods.ProcessBackOfficeGatewayRequest(2, strUserid, fundWDAmount);
                            }
                            else
                            {
                                LogWriter.WriteLog("FundAllocation.aspx", "btnWDSubmit_Click", "Kindly configure BackOffice Gateway URL", "PG");
                            }
                        }
                        else
                        {
                            currentTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                            string BankcodeForDataBase = string.Empty;
                            string LogOnIDKey = string.Empty;

                            if (PGConfigManager.PG_DynamicBankSelectionKeyForFundWithdrawal == "ON")
                            {
                                BankcodeForDataBase = cmbBankSelection.SelectedValue;
                                LogOnIDKey = ddlBankacct.SelectedItem.ToString();
                            }

                            // ExchangePeriodictiy carries the periodicity set by the last loop
                            // pass; on the "7"/"8" path the loop never set it. FromAccNo and
                            // BankId follow the same dynamic-bank rule as the insert.
                            GenericMethods.PostFundTransferResponse(new Dictionary<string, string>()
                            {
                                { "ExchangePeriodictiy", Convert.ToString(OMSFundAllocation.Periodicity) },
                                { "ProductName", _productName },
                                { "ClientId", OMSFundAllocation.DealerId },
                                { "GroupId", OMSFundAllocation.GroupId },
                                { "DateTime", currentTime },
                                { "Amount", strAmount },
                                { "TransactionRefNo", Uniqueid },
                                { "Status", "SUCCESS" },
                                { "FromAccNo", LogOnIDKey },
                                { "RequestType", "FW" },
                                { "BankId", BankcodeForDataBase },
                                { "Reserved1", "" },
                                { "Reserved2", "" }
                            }, "FW");
                        }
                    }
                }
                else
                {
                    lblMessage.Style.Add("color", "red");
                    lblMessage.Text = "Error occurred, while Withdrawing Funds";
                }

                // The amount box is emptied whether the request succeeded or not, while the
                // validation returns above leave it as entered.
                txtWDAmount.Text = "";

            }
            catch (Exception ex)
            {
                // A transaction is rolled back only while its Connection is still set, that is,
                // before its commit, and the && keeps a null myTransaction of a non-Odin user from
                // being read. The error message is set only when the gateway transaction was still
                // open, so an exception after the commits is only logged and the success text
                // stays.
                if (objUser.OdinUser && myTransaction.Connection != null)
                {
                    myTransaction.Rollback();
                }
                if (myTransactionPG.Connection != null)
                {
                    myTransactionPG.Rollback();
                    lblMessage.Style.Add("color", "red");
                    lblMessage.Text = "Error occurred, while Withdrawing Funds";
                }
                LogWriter.WriteLog("FundAllocation.aspx", "btnWDSubmit_Click", ex.ToString(), "PG");
            }
            finally
            {
                // Both connections are closed and disposed here on every exit after their
                // creation, including the early return after a refused balance. A non-Odin user's
                // manager connection was never opened and is only disposed.
                myCommand.Dispose();
                if (myConnection.State != ConnectionState.Closed)
                {
                    myConnection.Close();
                }
                myConnection.Dispose();
                myCommandPG.Dispose();
                if (myConnectionPG.State != ConnectionState.Closed)
                {
                    myConnectionPG.Close();
                }
                myConnectionPG.Dispose();
            }

        }
        catch (Exception ex)
        {
            // Catches failures before the connections exist, such as an unparseable amount or a
            // missing session table in the cut-off check.
            lblMessage.Style.Add("color", "red");
            lblMessage.Text = "Error occurred, while Withdrawing funds";
            LogWriter.WriteLog("FundAllocation.aspx", "btnWDSubmit_Click", ex.ToString(), "PG");
        }
        finally
        {
            // Re-enables the submit button after every outcome, validation returns included.
            btnWDSubmit.Disabled = false;
        }
    }
    /// <summary>
    /// Tries to cover a request larger than the selected product's balance by also withdrawing from
    /// other products in the user's priority order. Balance comes from hdbalance, and Difference is
    /// the balance minus the request: a balance of 100 and a request of 150 give -50. When
    /// Difference is zero or more, nothing happens. At most two other products are used.
    /// </summary>
    protected void FundWithdrawalReqPriorityWise()
    {
        try
        {
            OMSFundAllocation = new clsPGFundAllocation();

            if (objUser == null)
            {
                objUser = SessionManager.GetLoggedinUser;
            }
            string strConnectionStringPG = objUser.UserInfo.PGWDBConString;
            string strConnectionString = objUser.UserInfo.OMConString;
            string strConnectionStringWebAdmin = objUser.UserInfo.WEBADMINConString;
            string currentUser = hUserId.Value.Trim();
            string currentGroup = hGroupId.Value.Trim();
            int ddlWDFromInt = Convert.ToInt32(ddlWDFrom.SelectedValue);
            double fundAmount = 0;
            double Balance = 0;

            if (objUser == null)
            { objUser = SessionManager.GetLoggedinUser; }
            Balance = Convert.ToDouble(hdbalance.Value);
            double Difference = Balance - Convert.ToDouble(txtWDAmount.Text.Trim());
            double PriorityRemainder = 0;
            double NextPriorityRemainder = 0;
            if (Difference < 0)// if Fund amount is more than total balance then priority is checked
            {
                // The priority settings are read for the current user and group, with "Y" for Odin
                // users and "N" otherwise.
                string blnPage = "Y";
                if(objUser.OdinUser == false)
                { blnPage = "N"; }
                DataTable dtPriority = OMSFundAllocation.PGPrioritySettings(strConnectionStringPG, currentUser, blnPage, currentGroup);

                if (dtPriority.Rows.Count > 0)
                {
                    for (int i = 0; i < dtPriority.Rows.Count; i++)
                    {
                        // The selected product is skipped. Each other product's balance arrives in
                        // hundredths, is scaled down and is added to the shortfall: a balance of
                        // 80 against -50 leaves 30, so this one product covers the rest.
                        if (ddlWDFrom.SelectedValue != dtPriority.Rows[i]["nProductCode"].ToString().Trim())
                        {
                            int intProductCode = Convert.ToInt32(dtPriority.Rows[i]["nProductCode"]);
                            double PriorityBalance = OMSFundAllocation.ProductBalance(strConnectionString, currentUser, intProductCode, currentGroup);
                            PriorityBalance = PriorityBalance / 100;
                            PriorityRemainder = PriorityBalance + Difference;
                            if (PriorityRemainder >= 0)
                            {
                                //if selected product is exchange then only one entry in exchange is done
                                if (intProductCode == 1 || ddlWDFromInt == 1)
                                {
                                    #region Product Wise Periodicity - Fund Allocation and Withdrawal
                                    double fundAmount1; double fundAmount2; string ddlPeriodValue;
                                    // Product 1 is always handled first, and its deallocation must
                                    // be confirmed by CheckResponse before the second call. If the
                                    // selected product is 1, its whole balance comes out of
                                    // product 1 and the shortfall from the priority product.
                                    // Otherwise the shortfall comes out of product 1 and the whole
                                    // selected balance from the selected product. Example:
                                    // selected product 1 holding 100, request 150 gives -100 from
                                    // product 1, then -50 from the other product.
                                    if (ddlWDFromInt == 1)
                                    {
                                        fundAmount1 = -1 * Balance;
                                        fundAmount2 = Difference;
                                        ddlPeriodValue = Convert.ToString(intProductCode);
                                    }
                                    else
                                    {
                                        fundAmount1 = Difference;
                                        fundAmount2 = -1 * Balance;
                                        ddlPeriodValue = ddlWDFrom.SelectedValue;
                                    }

                                    string uniqueidPeriod1 = OMSFundAllocation.UniqueRefrenceNo(strConnectionStringPG);
                                    string respPeriod1 = OMSFundAllocation.FundWithdrawal(uniqueidPeriod1, hManagerIP.Value, strConnectionString, strConnectionStringPG,
                                        strConnectionStringWebAdmin, currentUser, hGroupId.Value, "1", "1", fundAmount1, objUser.OdinUser, objUser.ManagerVersion);

                                    // A first call that doesn't return "Y" ends the loop with
                                    // break, and no message is set.
                                    if (respPeriod1 == "Y")
                                    {
                                        if (OMSFundAllocation.CheckResponse(uniqueidPeriod1, strConnectionString, strConnectionStringPG) == "Y") /*checks the response status of fund deallocation from OMS*/
                                        {
                                            string uniqueidPeriod2 = OMSFundAllocation.UniqueRefrenceNo(strConnectionStringPG);
                                            Balance = -1 * Balance;
                                            string respPeriod2 = OMSFundAllocation.FundWithdrawal(uniqueidPeriod2, hManagerIP.Value, strConnectionString, strConnectionStringPG,
                                            strConnectionStringWebAdmin, currentUser, hGroupId.Value, ddlPeriodValue, ddlPeriodValue, fundAmount2, objUser.OdinUser, objUser.ManagerVersion);

                                            // Any answer other than "N" from the second call
                                            // counts as success.
                                            if (respPeriod2 == "N")
                                            {
                                                lblMessage.Style.Add("color", "red");
                                                lblMessage.Text = "An Error occurred while inserting transaction.";
                                                return;
                                            }
                                            else
                                            {
                                                lblMessage.Style.Add("color", "green");
                                                lblMessage.Text = "Request for Withdraw Funds has been successfully sent, click on Refresh to view updated Funds View";
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            lblMessage.Style.Add("color", "red");
                                            lblMessage.Text = "An Error occurred while inserting transaction.";
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region Product Wise Periodicity - Fund Allocation and Withdrawal
                                    // When neither product is 1, the shortfall is taken from the
                                    // priority product first. The selected product's whole
                                    // balance, negated on the next lines, then comes out of the
                                    // selected product, with no CheckResponse between the two
                                    // calls. With a selected balance of 100, a request of 150 and
                                    // a priority product holding 80, the calls are -50 from the
                                    // priority product and then -100 from the selected one.
                                    string uniqueidPeriod1 = OMSFundAllocation.UniqueRefrenceNo(strConnectionStringPG);
                                    string respPeriod1 = OMSFundAllocation.FundWithdrawal(uniqueidPeriod1, hManagerIP.Value, strConnectionString, strConnectionStringPG,
                                        strConnectionStringWebAdmin, currentUser, hGroupId.Value, intProductCode.ToString(), intProductCode.ToString(), Difference, objUser.OdinUser, objUser.ManagerVersion);

                                    if (respPeriod1 == "Y")
                                    {
                                        string uniqueidPeriod2 = OMSFundAllocation.UniqueRefrenceNo(strConnectionStringPG);
                                        Balance = -1 * Balance;
                                        string respPeriod2 = OMSFundAllocation.FundWithdrawal(uniqueidPeriod2, hManagerIP.Value, strConnectionString, strConnectionStringPG,
                                        strConnectionStringWebAdmin, currentUser, hGroupId.Value, ddlWDFrom.SelectedValue, ddlWDFrom.SelectedValue, Balance, objUser.OdinUser, objUser.ManagerVersion);

                                        if (respPeriod2 == "N")
                                        {
                                            lblMessage.Style.Add("color", "red");
                                            lblMessage.Text = "An Error occurred while inserting transaction.";
                                            return;
                                        }
                                        else
                                        {
                                            lblMessage.Style.Add("color", "green");
                                            lblMessage.Text = "Request for Withdraw Funds has been successfully sent, click on Refresh to view updated Funds View";
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // A failed first call here shows an error message, whereas
                                        // the product-1 branch above breaks out of the loop
                                        // without one.
                                        lblMessage.Style.Add("color", "red");
                                        lblMessage.Text = "An Error occurred while inserting transaction.";
                                        return;
                                    }
                                    #endregion
                                }
                            }
                            else
                            {
                                // The priority product alone can't cover the shortfall, so the
                                // next row is used as well, skipping one more row when that next
                                // row is the selected product. Example: balance 100, request 150
                                // (Difference -50); a first priority balance of 20 leaves -30, and
                                // a next balance of 40 gives 10, so the two products together
                                // cover it.
                                if (ddlWDFrom.SelectedValue == dtPriority.Rows[i + 1]["nProductCode"].ToString()) //This if current  balance is 0
                                    i++;

                                // intNextProductCode is used only to read the second balance; the
                                // calls below pick their products by fixed code.
                                int intNextProductCode = Convert.ToInt32(dtPriority.Rows[i + 1]["nProductCode"].ToString());
                                double NextPriorityBalance = OMSFundAllocation.ProductBalance(strConnectionString, currentUser, intNextProductCode, currentGroup);
                                NextPriorityBalance = NextPriorityBalance / 100;
                                NextPriorityRemainder = NextPriorityBalance + PriorityRemainder;
                                if (NextPriorityRemainder >= 0)
                                {
                                    // Three calls follow, on product codes 1, 2 and 3 in that
                                    // order: fundAmount1 goes to product 1, fundAmount2 to product
                                    // 2 and fundAmount to product 3. Whichever of the selected and
                                    // priority products holds a code gets its whole balance
                                    // negated, and the remaining code gets PriorityRemainder, the
                                    // shortfall still open. With selected product 1 (100),
                                    // priority product 2 (20) and -30 left over, the calls are
                                    // -100, -20 and -30.
                                    double fundAmount1;
                                    double fundAmount2;
                                    if (ddlWDFromInt == 1)
                                    {
                                        fundAmount1 = -1 * Balance;
                                        if (intProductCode == 2)
                                        {
                                            fundAmount2 = -1 * PriorityBalance;
                                            fundAmount = PriorityRemainder;
                                        }
                                        else
                                        {
                                            fundAmount2 = PriorityRemainder;
                                            fundAmount = -1 * PriorityBalance;
                                        }
                                    }
                                    else if (intProductCode == 1)
                                    {
                                        fundAmount1 = -1 * PriorityBalance;
                                        if (ddlWDFromInt == 2)
                                        {
                                            fundAmount2 = -1 * Balance;
                                            fundAmount = PriorityRemainder;
                                        }
                                        else
                                        {
                                            fundAmount2 = PriorityRemainder;
                                            fundAmount = -1 * Balance;
                                        }
                                    }
                                    else
                                    {
                                        fundAmount1 = PriorityRemainder;
                                        if (ddlWDFromInt == 2)
                                        {
                                            fundAmount2 = -1 * Balance;
                                            fundAmount = -1 * PriorityBalance;
                                        }
                                        else
                                        {
                                            fundAmount2 = -1 * PriorityBalance;
                                            fundAmount = -1 * Balance;
                                        }
                                    }

                                    string uniqueidPeriod1 = OMSFundAllocation.UniqueRefrenceNo(strConnectionStringPG);
                                    string respPeriod1 = OMSFundAllocation.FundWithdrawal(uniqueidPeriod1, hManagerIP.Value, strConnectionString, strConnectionStringPG,
                                        strConnectionStringWebAdmin, currentUser, hGroupId.Value, "1", "1", fundAmount1, objUser.OdinUser, objUser.ManagerVersion);

                                    if (respPeriod1 == "Y")
                                    {
                                        // Products 2 and 3 are called only after CheckResponse
                                        // confirms product 1's deallocation; an "N" from either of
                                        // them stops the sequence with an error message.
                                        if (OMSFundAllocation.CheckResponse(uniqueidPeriod1, strConnectionString, strConnectionStringPG) == "Y") /*checks the response status of fund deallocation from OMS*/
                                        {
                                            string uniqueidPeriod2 = OMSFundAllocation.UniqueRefrenceNo(strConnectionStringPG);
                                            string respPeriod2 = OMSFundAllocation.FundWithdrawal(uniqueidPeriod2, hManagerIP.Value, strConnectionString, strConnectionStringPG,
                                            strConnectionStringWebAdmin, currentUser, hGroupId.Value, "2", "2", fundAmount2, objUser.OdinUser, objUser.ManagerVersion);

                                            if (respPeriod2 == "N")
                                            {
                                                lblMessage.Style.Add("color", "red");
                                                lblMessage.Text = "An Error occurred while inserting transaction.";
                                                return;
                                            }
                                            else
                                            {
                                                string uniqueidPeriod3 = OMSFundAllocation.UniqueRefrenceNo(strConnectionStringPG);
                                                string respPeriod3 = OMSFundAllocation.FundWithdrawal(uniqueidPeriod3, hManagerIP.Value, strConnectionString, strConnectionStringPG,
                                                    strConnectionStringWebAdmin, currentUser, hGroupId.Value, "3", "3", fundAmount, objUser.OdinUser, objUser.ManagerVersion);

                                                if (respPeriod3 == "N")
                                                {
                                                    lblMessage.Style.Add("color", "red");
                                                    lblMessage.Text = "An Error occurred while inserting transaction.";
                                                    return;
                                                }
                                                else
                                                {
                                                    lblMessage.Style.Add("color", "green");
                                                    lblMessage.Text = "Request for Withdraw Funds has been successfully sent, click on Refresh to view updated Funds View";
                                                    return;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            lblMessage.Style.Add("color", "red");
                                            lblMessage.Text = "An Error occurred while inserting transaction.";
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    // When even two other products together fall short, the user
                                    // gets the insufficient-funds message and no withdrawal call
                                    // is made.
                                    lblMessage.Style.Add("color", "red");
                                    lblMessage.Text = "Insufficient Funds in all available Products";
                                    return;
                                }
                            }
                        }
                    }
                }


            }
        }
        catch (Exception ex)
        {
            // Exceptions, such as a non-numeric hdbalance or amount, show a generic error and are
            // logged.
            lblMessage.Style.Add("color", "red");
            lblMessage.Text = "An Error occurred while inserting transaction.";
            LogWriter.WriteLog("FundAllocation.aspx", "FundWithdrawalReqPriorityWise", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// Resets the withdrawal form: clears the messages, the amount and the balance, and returns the
    /// product dropdown to its placeholder. Both bank lists are left holding only a placeholder
    /// item with value "0".
    /// </summary>
    protected void btnWDClear_Click(object sender, EventArgs e)
    {
        try
        {
            lblText.InnerText = "";
            lblMessage.Text = "";
            ddlWDFrom.SelectedIndex = 0;
            lblWDBalance.Text = "";
            strAvailWDBalance = "0.00";
            txtWDAmount.Text = "";

            cmbBankSelection.Items.Clear();     

            ddlBankacct.Items.Clear();         

            ListItem oItem = new ListItem();
            oItem.Value = "0";
            oItem.Text = "Select Bank";
            cmbBankSelection.Items.Insert(0, oItem);                    

            ListItem oItem1 = new ListItem();
            oItem1.Value = "0";
            oItem1.Text = "Select Bank Account No";
            ddlBankacct.Items.Insert(0, oItem1);
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "btnWDClear_Click", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// The clicked item's value is the nPGPeriodicityId it was created with in Page_Load. A
    /// non-numeric value throws in Convert.ToInt32 and is only logged.
    /// </summary>
    protected void mnuProdPeriod_MenuItemClick(object sender, MenuEventArgs e)
    {
        try
        {
            MenuClick(Convert.ToInt32(e.Item.Value));
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "mnuProdPeriod_MenuItemClick", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// Per-request state. These fields start fresh on each postback, so handlers reload objUser
    /// from the session when it is null.
    /// </summary>
    private User objUser;
    private clsPGFundAllocation OMSFundAllocation;
    private string strFormat = PGConfigManager.AMOUNT_FORMAT;
    private string strFormatter = "#,##0.00";
    /// <summary>
    /// Group sizes {3, 2} put three digits in the first group and two in each group after it. With
    /// the INDIAN format, 1234567.5 therefore prints as "12,34,567.50" rather than "1,234,567.50".
    /// </summary>
    private System.Globalization.NumberFormatInfo info = new System.Globalization.NumberFormatInfo() { NumberGroupSizes = new int[] { 3, 2 } };
    /// <summary>
    /// Last formatted withdrawal balance; the clear button resets it to "0.00".
    /// </summary>
    private string strAvailWDBalance = "0.00";

    /// <summary>
    /// Runs its setup only on the first request. The user's ids, group and manager address go into
    /// hidden fields, which survive postbacks and are what the handlers read later. The product
    /// master is stored in the session and bound to the product dropdown behind a "0" placeholder,
    /// and each periodicity becomes a menu item valued by its id. The balance table has to be built
    /// after the hidden fields are set, because its query reads them. Any failure is only logged,
    /// which can leave the page partly filled.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                objUser = SessionManager.GetLoggedinUser;
                hUserId.Value = objUser.UserId;
                hGroupId.Value = objUser.GroupId;
                hManagerIP.Value = objUser.ManagerIP;
                hDealerCode.Value = objUser.DealerCode;
                hGroupCode.Value = objUser.GroupCode;

                Microsoft.Practices.EnterpriseLibrary.Data.Database dbPG = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(objUser.UserInfo.PGWDBConString, true);
                DataTable dtProductMaster = dbPG.ExecuteDataSet("stp_PGGetProductMaster").Tables[0];
                Session["ProductMaster"] = dtProductMaster;
                ddlWDFrom.DataSource = dtProductMaster;
                ddlWDFrom.DataTextField = "sProductName";
                ddlWDFrom.DataValueField = "nFromProductId";
                ddlWDFrom.DataBind();
                ddlWDFrom.Items.Insert(0, new ListItem("Select Product", "0"));

                foreach (DataRow drPeriodicity in dbPG.ExecuteDataSet("stp_PGGetPeriodicity").Tables[0].Rows)
                {
                    mnuProdPeriod.Items.Add(new MenuItem(Convert.ToString(drPeriodicity["sPeriodicityName"]), Convert.ToString(drPeriodicity["nPGPeriodicityId"])));
                }

                FillBankProductMapping();
                CreateProductBalanceTable(2);
                FillBankDropDown();
                CreateFundAllocationRequest(true);
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "Page_Load", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// Refreshes the balance of the newly chosen product, which is 0 for the placeholder or an
    /// unknown product. It shows the balance formatted in lblWDBalance and keeps the raw value in
    /// hdbalance, which FundWithdrawalReqPriorityWise reads. The bank list is then filled again.
    /// </summary>
    protected void ddlWDFrom_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            lblMessage.Text = "";
            double dblBalance = GetBalanceAmount(Convert.ToInt32(ddlWDFrom.SelectedValue), true);
            if (strFormat == "INDIAN")
            {
                strAvailWDBalance = dblBalance.ToString(strFormatter, info);
            }
            else
            {
                strAvailWDBalance = dblBalance.ToString(strFormatter);
            }
            lblWDBalance.Text = strAvailWDBalance;
            hdbalance.Value = dblBalance.ToString();
            FillBankDropDown();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "ddlWDFrom_SelectedIndexChanged", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// Switching between allocate and withdraw refills the bank dropdown; errors are only logged.
    /// </summary>
    protected void radAllocateWithdraw_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            FillBankDropDown();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "radAllocateWithdraw_SelectedIndexChanged", ex.ToString(), "PG");
        }
    }
    protected void cmbBankSelection_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Passes the selected bank's value; the placeholder "0" leaves only the placeholder
            // account item.
            FillBankAcct(cmbBankSelection.SelectedValue);
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "cmbBankSelection_SelectedIndexChanged", ex.ToString(), "PG");
        }
    }
    protected void btnWDRefresh_Click(object sender, EventArgs e)
    {
        try
        {
            // Rebuilds the allocation request view with the same argument that Page_Load uses.
            CreateFundAllocationRequest(true);
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "btnWDRefresh_Click", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// Fills the accounts of a bank, an account's value being "account#^#customer id"; the default account is selected.
    /// </summary>
    private void FillBankAcct(string strBankId)
    {
        // The list is cleared first and the placeholder is inserted after the loop, so the
        // placeholder ends up at index 0 whatever the query returns. The session default account
        // is selected only when an item with exactly that value exists; a default that matches no
        // item leaves the placeholder selected.
        try
        {
            ddlBankacct.Items.Clear();
            if (strBankId != "0")
            {
                DataSet dsAccounts = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true)
                    .ExecuteDataSet("stp_GetUserBankDetailsForPG", hUserId.Value, strBankId, hGroupId.Value);
                foreach (DataRow drAccount in dsAccounts.Tables[0].Rows)
                {
                    ddlBankacct.Items.Add(new ListItem(Convert.ToString(drAccount["sAccountNo"]), Convert.ToString(drAccount["sAccountNo"]) + "#^#" + Convert.ToString(drAccount["sCustomerId"])));
                }
            }
            ddlBankacct.Items.Insert(0, new ListItem("Select Bank Account No", "0"));
            if (ddlBankacct.Items.FindByValue(Convert.ToString(Session["PG_DEFAULT_ACCNO"])) != null)
            {
                ddlBankacct.SelectedValue = Convert.ToString(Session["PG_DEFAULT_ACCNO"]);
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "FillBankAcct", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// Session["ProductBalance"]: each product's balance in rupees, rounded to nDecimals, and its cut-off time.
    /// </summary>
    private void CreateProductBalanceTable(int nDecimals)
    {
        try
        {
            // Called by Page_Load, the submit handler and GetBalanceAmount. On failure the error
            // is logged and any earlier session table stays in place.
            if (objUser == null)
            {
                objUser = SessionManager.GetLoggedinUser;
            }
            Session["ProductBalance"] = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(objUser.UserInfo.PGWDBConString, true)
                .ExecuteDataSet("stp_PGGetProductBalance", hUserId.Value.Trim(), hGroupId.Value.Trim(), nDecimals).Tables[0];
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "CreateProductBalanceTable", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// A product's balance in rupees, read again from the gateway DB when bRefresh.
    /// </summary>
    private double GetBalanceAmount(int nProductId, bool bRefresh)
    {
        // Returns 0 when no row matches the product or any step throws, so an unknown product or a
        // missing session table looks like an empty balance, and the submit handler then refuses
        // any positive amount. Only the first matching row is read.
        double dblBalance = 0;
        try
        {
            if (bRefresh)
            {
                CreateProductBalanceTable(2);
            }
            DataRow[] drBalance = ((DataTable)Session["ProductBalance"]).Select("ProductId = " + nProductId);
            if (drBalance.Length > 0)
            {
                dblBalance = Convert.ToDouble(drBalance[0]["Balance"]);
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "GetBalanceAmount", ex.ToString(), "PG");
        }
        return dblBalance;
    }
    /// <summary>
    /// True when the time of day is past the cut-off time (none when empty).
    /// </summary>
    private bool ValidateCutOffTime(string strCutOffTime)
    {
        // TryParse accepts forms such as "15:30" or "15:30:00". With "15:30", a check at 15:29
        // returns false and one at 15:31 returns true. An empty or unparseable string returns
        // false, so the cut-off check doesn't block the request.
        TimeSpan tsCutOffTime;
        return TimeSpan.TryParse(strCutOffTime, out tsCutOffTime) && DateTime.Now.TimeOfDay > tsCutOffTime;
    }
    private void MenuClick(int nPeriodicity)
    {
        try
        {
            // Hands the periodicity id straight to CreateFundAllocationTable; errors are only
            // logged.
            CreateFundAllocationTable(nPeriodicity);
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("FundAllocation.aspx", "MenuClick", ex.ToString(), "PG");
        }
    }
    /// <summary>
    /// 'P' disables the withdrawal controls, 'E' enables them.
    /// </summary>
    private void EnableDisableControls(char chMode)
    {
        // Any mode other than 'E' disables the controls, not just 'P'. The submit button is
        // toggled through its Disabled property, which runs opposite to the Enabled flags above.
        bool bEnable = chMode == 'E';
        ddlWDFrom.Enabled = bEnable;
        cmbBankSelection.Enabled = bEnable;
        ddlBankacct.Enabled = bEnable;
        txtWDAmount.Enabled = bEnable;
        btnWDSubmit.Disabled = !bEnable;
    }
    private static string EscapeSqlLiteral(string value)
    {
        // Doubles each single quote so the value stays inside the quoted SQL literal it is pasted
        // into: a'b becomes a''b. A null value passes through as null.
        return value == null ? null : value.Replace("'", "''");
    }
}
