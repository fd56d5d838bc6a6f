/*
 * Code-behind for a page where a user picks a receiving bank account from a list and submits a
 * transfer record with a reference number, amount and remarks. Page_Load first builds nvQS from
 * one of several sources: a Base64 query (type 1), a TDES-encrypted query (type 2), the plain
 * query string, or the posted form when there is no query string. From nvQS it sets the user
 * fields and stylesheets, and it keeps the user id and product in hidden fields and ViewState for
 * the save postback. On the first request BindDDLNEFTTransactions fills the dropdown with
 * pipe-joined account details, which the selection handler and btnSave_Click split again by
 * position. The static dbWebAdmin is one object shared by every page instance in the application
 * domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Specialized;
using System.Text;
using FT.GenericBL;
using FT.TradingBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;


    public partial class PaymentGateway_NEFTTransactions : FT.BasePageUI
            {
                /// <summary>
                /// Parameters Page_Load works from. It starts empty, and Page_Load replaces it with
                /// a decoded query, the raw query string or the form. If a query string arrives
                /// whose type is neither 1 nor 2, it stays empty and no user fields are set.
                /// </summary>
                private NameValueCollection nvQS = new NameValueCollection();
                /// <summary>
                /// Static, so all requests share one instance. GetNEFTTransactions replaces it on
                /// every call, while SaveNEFTTransactions creates it only when it is still null.
                /// </summary>
                private static Database dbWebAdmin;

                #region  PROPERTIES
                /// <summary>
                /// Parsed from the first pipe-separated segment of the selected dropdown value.
                /// </summary>
                public Int32 BankID { get; set; }
                /// <summary>
                /// Set in Page_Load from the request, then set again in btnSave_Click from
                /// ViewState, because each request gets a new page instance and property values do
                /// not carry over to a postback.
                /// </summary>
                public string LoginUserId { get; set; }
                public string TxnReferenceNo { get; set; }
                public string Product { get; set; }
                public string GroupId { get; set; }
                public string SessionId { get; set; }
                public decimal Amount { get; set; }
                public string Remarks { get; set; }
                public string Theme { get; set; }
                #endregion  PROPERTIES

                #region  PAGE EVENTS

                /// <summary>
                /// Page Load event
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                protected void Page_Load(object sender, EventArgs e)
                {
                    try
                    {
                        // Any query string takes this branch. Only type 1 or 2 fills nvQS here.
                        // Form data is read only when the query string is empty.
                        if (Request.QueryString.Count > 0)
                        {
                            // GetLogText strips SessionId and enct before the query is written to
                            // the log.
                            ErrorLog.WriteLog("NEFTTransactions.aspx.cs", "Page_Load", GetLogText(Request.QueryString));
                            string reqType = Convert.ToString(Request.QueryString["type"]);
                            if (reqType == "1" || reqType == "2")
                            {
                                // Without enct, the query string itself is used as the parameter
                                // set.
                                if (Request.QueryString["enct"] != null)
                                {
                                    string encdata = Convert.ToString(Request.QueryString["enct"]);
                                    if (reqType == "1")
                                    {
                                        string decodedQuery = string.Empty;
                                        byte[] buffer = null;
                                        try
                                        {
                                            // Invalid Base64 is logged and not rethrown. buffer
                                            // then stays null, decodedQuery stays empty, and nvQS
                                            // ends up as an empty collection.
                                            buffer = Convert.FromBase64String(Convert.ToString(Request.QueryString["enct"]));
                                        }
                                        catch (Exception ex)
                                        {
                                            FT.LogWriter.WriteLog("NEFTTransactions.aspx", "Page_Load", ex.Message);
                                        }
                                        if (buffer != null)
                                        {
                                            // Encoding.ASCII turns any byte above 127 into '?'.
                                            decodedQuery = Encoding.ASCII.GetString(buffer);
                                        }
                                        // Turns HTML-encoded separators back into '&' so the parse
                                        // can split the pairs. For example,
                                        // "UserId=A&amp;Product=B" becomes "UserId=A&Product=B",
                                        // which gives two keys.
                                        decodedQuery = decodedQuery.Replace("&amp;", "&");
                                        nvQS = HttpUtility.ParseQueryString(decodedQuery);
                                     }
                                    else if (reqType == "2")
                                    {
                                        // Type 2 runs the enct text through
                                        // CommonMethods.DecryptTDES with the configured key, and
                                        // the result is parsed as a query string.
                                        nvQS = HttpUtility.ParseQueryString(CommonMethods.DecryptTDES(encdata, FT.GenericBL.ConfigManager.WAVE_API_KEY));
                                    }
                                }
                                else
                                {
                                    nvQS = Request.QueryString;
                                }
                            }
                        }
                        else
                        {
                            // Postbacks of this page arrive here as well. Unless the form holds a
                            // UserId or userId key, the block below is skipped, and the values
                            // stored in ViewState on the first load stay in place.
                            nvQS = Request.Form;
                        }
                        if (nvQS.AllKeys.Count() > 0)
                        {
                            // AllKeys.Contains compares with exact case, so only these two
                            // spellings enter the block. The reads that follow use the "UserId"
                            // key.
                            if (nvQS.AllKeys.Contains("UserId") || nvQS.AllKeys.Contains("userId"))
                            {
                                FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx.cs", "Page_Load", GetLogText(nvQS));
                                Product = Convert.ToString(nvQS["Product"].Trim());
                                LoginUserId = Convert.ToString(nvQS["UserId"]).Trim();
                                GroupId = Convert.ToString(nvQS["GroupId"]).Trim();
                                SessionId = Convert.ToString(nvQS["SessionId"]).Trim();
                                // Theme is optional and falls back to "L" when the parameter is
                                // absent.
                                Theme = nvQS["Theme"] != null ? Convert.ToString(nvQS["Theme"]).Trim() : "L";
                                // Picks the base stylesheet. The ToUpper comparison makes "wave2"
                                // and "WAVE2" match alike.
                                if (Product.ToUpper() == "WAVE2")
                                {
                                    cssPerProduct.Attributes.Add("href", "../CSS/styles_pledge_wave_2_0.css");
                                }
                                else
                                {
                                    cssPerProduct.Attributes.Add("href", "../CSS/styles_pledge.css");
                                }

                                // Picks the theme stylesheet. Only L and D, in either case, set an
                                // href. Any other Theme value leaves stylePerProduct without one.
                                if (Product.ToUpper() == "WAVE2")
                                {
                                    if (Theme.ToUpper() == "L")
                                    {
                                        stylePerProduct.Attributes.Add("href", "../CSS/wave2_styles_pledge_light.css");
                                    }
                                    if (Theme.ToUpper() == "D")
                                    {
                                        stylePerProduct.Attributes.Add("href", "../CSS/wave2_styles_pledge_dark.css");
                                    }
                                }
                                else
                                {
                                    if (Theme.ToUpper() == "L")
                                    {
                                        stylePerProduct.Attributes.Add("href", "../CSS/style_light_aero_vars.css");
                                    }
                                    if (Theme.ToUpper() == "D")
                                    {
                                        stylePerProduct.Attributes.Add("href", "../CSS/style_dark_aero_vars.css");
                                    }
                                }
                                // The hidden fields and ViewState keep the user and product for
                                // the save postback, which btnSave_Click reads back from
                                // ViewState.
                                hdflduid.Value = Convert.ToString(nvQS["UserId"]).Trim();
                                hdfldprd.Value = Convert.ToString(nvQS["Product"]).Trim();
                                ViewState["UserId"] = hdflduid.Value;
                                ViewState["Product"] = hdfldprd.Value;
                            }
                        }
                        // Binding runs only on the first request. Binding also sets SelectedIndex
                        // to 0, so doing it on a postback would reset the user's choice before
                        // btnSave_Click reads it.
                        if (!Page.IsPostBack)
                        {
                            BindDDLNEFTTransactions();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and swallowed, so the page still renders with
                        // whatever was set before the failure.
                        FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx", "Page_Load", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                    }
                }
                #endregion  PAGE EVENTS

                /// <summary>
                /// Request values as log text, without the session id and the encoded data
                /// </summary>
                private static string GetLogText(NameValueCollection values)
                {
                    // ParseQueryString on an empty string gives a collection whose ToString emits
                    // URL-encoded "key=value&..." text, not a type name. Copying into it leaves
                    // the caller's collection unchanged when keys are removed.
                    NameValueCollection logValues = HttpUtility.ParseQueryString(string.Empty);
                    logValues.Add(values);
                    // For example, "UserId=U1&SessionId=S9&Product=P" is logged as
                    // "UserId=U1&Product=P".
                    logValues.Remove("SessionId");
                    logValues.Remove("enct");
                    return logValues.ToString();
                }

                /// <summary>
                /// NEFT bank details display
                /// </summary>
                private void DisplayNEFTTransactions()
                {
                    try
                    {
                        if (ddlBankDisplayName.SelectedIndex > 0)
                        {
                            // Index 0 leaves BankID unchanged, and any later index sets it from
                            // the id segment.
                            BankID = Convert.ToInt32(ddlBankDisplayName.SelectedValue.Split('|')[0]);
                        }

                        DataSet dsCashIn = GetNEFTTransactions();
                        // Only the first row of the result fills the labels. The save button is
                        // enabled only when such a row exists.
                        if (dsCashIn != null && dsCashIn.Tables.Count > 0 && dsCashIn.Tables[0].Rows.Count > 0)
                        {
                            btnSave.Enabled = true;
                            DataRow dr = dsCashIn.Tables[0].Rows[0];
                            lblBankMessage.Text = Convert.ToString(dr["sBankName"]);
                            lblAccountNo.Text = GenericMethods.GetDataMaskValue(Convert.ToString(dr["sAccountNo"]),"A");
                            lblIFSCCode.Text = Convert.ToString(dr["sIFSC"]);
                            lblAccountType.Text = Convert.ToString(dr["sAccountType"]);
                        }
                        else
                        {
                            btnSave.Enabled = false;
                        }
                        lblMessage.Text = "";
                    }
                    catch (Exception ex)
                    {
                        FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx", "BindNEFTDetails", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                    }
                }

                private void ClearAll()
                {
                    // -1 clears the dropdown selection. The labels and inputs are then blanked so
                    // no earlier account details stay on screen.
                    ddlBankDisplayName.SelectedIndex = -1;
                    lblBankMessage.Text = string.Empty;
                    lblAccountNo.Text = string.Empty;
                    lblIFSCCode.Text = string.Empty;
                    lblAccountType.Text = string.Empty;
                    txttxnReference.Value=string.Empty;
                    txtAmount.Value = string.Empty;
                }
                private void BindDDLNEFTTransactions()
                {
                    try
                    {
                        // When the query fails, GetNEFTTransactions returns a DataSet with no
                        // tables. Tables[0] then throws, the catch below logs it, and the dropdown
                        // stays empty.
                        DataSet dsCashInDP = GetNEFTTransactions();
                        DataTable dtBanks = dsCashInDP.Tables[0];

                        if (dtBanks != null && dtBanks.Rows.Count > 0)
                        {
                            DataTable dtBankDisplay = new DataTable();
                            dtBankDisplay.Columns.Add(new System.Data.DataColumn("sNEFTDetails", typeof(string)));
                            dtBankDisplay.Columns.Add(new System.Data.DataColumn("nId", typeof(string)));
                            dtBankDisplay.Columns.Add(new System.Data.DataColumn("sBankDisplayName", typeof(string)));

                            DataRow drBankDisplay = null;
                            foreach (DataRow dr in dtBanks.Rows)
                            {
                                
                                drBankDisplay = dtBankDisplay.NewRow();
                                // Packs five fields, read back by position: 0 id, 1 bank name, 2
                                // account number, 3 IFSC, 4 account type. A '|' inside any field
                                // would shift the later positions.
                                drBankDisplay["sNEFTDetails"] = Convert.ToString(dr["nId"]) + "|" + Convert.ToString(dr["sBankName"]) + "|" + Convert.ToString(dr["sAccountNo"]) + "|" + Convert.ToString(dr["sIFSC"]) + "|" + Convert.ToString(dr["sAccountType"]);
                                drBankDisplay["sBankDisplayName"] = Convert.ToString(dr["sBankDisplayName"]);
                                dtBankDisplay.Rows.Add(drBankDisplay);
                            }
                                ddlBankDisplayName.DataSource = dtBankDisplay;
                                ddlBankDisplayName.DataTextField = "sBankDisplayName";
                                ddlBankDisplayName.DataValueField = "sNEFTDetails";
                                ddlBankDisplayName.DataBind();
                                // Selects the first account and shows its details straight away.
                                // Setting SelectedIndex in code does not raise
                                // SelectedIndexChanged, so the labels are filled here directly.
                                ddlBankDisplayName.SelectedIndex = 0;
                                lblBankMessage.Text = ddlBankDisplayName.SelectedValue.Split('|')[1];
                                // The account number is shown masked through GetDataMaskValue. The
                                // raw value stays in the item value.
                                lblAccountNo.Text = GenericMethods.GetDataMaskValue(ddlBankDisplayName.SelectedValue.Split('|')[2], "A");
                                lblIFSCCode.Text = ddlBankDisplayName.SelectedValue.Split('|')[3];
                                lblAccountType.Text=ddlBankDisplayName.SelectedValue.Split('|')[4];

                        }
                    }
                    catch (Exception ex)
                    {
                        FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx", "BindDDLNEFTTransactions", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                    }
                }

            private static DataSet GetNEFTTransactions()
            {
                DataSet ds = new DataSet();
                try
                {
                    // A new Database is created from the configured connection string on each call
                    // and stored in the shared static field.
                    dbWebAdmin = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                    // The stored procedure gets a single positional argument, 0.
                    ds = dbWebAdmin.ExecuteDataSet("stp_WAGetNEFTBankMaster", new object[] { 0 });

                }
                catch (Exception ex)
                {
                    FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx", "GetNEFTTransactionsGrid", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }
                // Returns the empty DataSet created above when the call fails, never null, so
                // callers must check the table count.
                return ds;
            }

        protected void btnSave_Click(object sender, EventArgs e)
            {
                try
                {
                    // Nothing is saved, and no message or script is produced, unless validation
                    // passes.
                    if (ValidateNEFTTransactions())
                    {
                        lblMessage.Text = "";
                        // Reuses the packed dropdown value. Only segment 0, the bank id, is needed
                        // for the save.
                        String[] strToArray = ddlBankDisplayName.SelectedValue.Split('|');
                        BankID = Convert.ToInt32(strToArray[0]);
                        TxnReferenceNo = txttxnReference.Value.ToUpper();
                        // Validation has already accepted this text as a positive price with at
                        // most two decimals, so the conversion runs on checked input.
                        Amount = Convert.ToDecimal(txtAmount.Value.ToUpper());
                        Remarks = txtRemarks.Text;
                        // Read from ViewState because this postback's page instance does not keep
                        // the values set in Page_Load.
                        LoginUserId = Convert.ToString(ViewState["UserId"]);
                        Product = Convert.ToString(ViewState["Product"]);
                        
                        // SaveNEFTTransactions rethrows its failures. On a failure the success
                        // text, the client script and the reset below are skipped, and the catch
                        // logs the error.
                        SaveNEFTTransactions();
                        lblMessage.Text = "Request submitted successfully";
                        // Uses the text stored under message code PG54 when there is one.
                        // Otherwise it falls back to the fixed text.
                        if (string.IsNullOrEmpty(MsgManager.GetMsgCodeValue("PG54")))
                            hdfldresponse.Value = "Request submitted successfully";
                        else
                            hdfldresponse.Value =MsgManager.GetMsgCodeValue("PG54");
                        
                        // Queues a call to the client-side sendResponse function for when the page
                        // loads. The key NEFTTxnResp means it is added only once per response.
                        ClientScript.RegisterStartupScript(this.GetType(), "NEFTTxnResp", "sendResponse();", true);
                        // Clears the inputs and shows the first account again for the next entry.
                        ResetFields();
                    }
                }
                catch (Exception ex)
                {
                    FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx.cs", "btnSave_Click", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }
            }

            /// <summary>
            /// Save NEFT transaction details
            /// </summary>
            private void SaveNEFTTransactions()
            {
                try
                {
                    // Reuses the shared Database when an earlier load already created it.
                    if (dbWebAdmin == null)
                    {
                        dbWebAdmin = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                    }


                   // The arguments are passed by position, so this order has to match the
                   // parameter order of stp_WASaveNEFTTransaction. The fixed 0 and 1 fill two of
                   // those positions.
                   object[] queryParams = {LoginUserId,BankID,TxnReferenceNo,Amount,0,Remarks,1,Product};

                    dbWebAdmin.ExecuteDataSet("stp_WASaveNEFTTransaction", queryParams);
                }
                catch (Exception ex)
                {
                    FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx.cs", "SaveNEFTTransactions", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                    // Rethrown after logging so btnSave_Click does not report success.
                    throw;
                }
            }

            /// <summary>
            ///  Validate NEFT transaction details
            /// </summary>
            /// <returns>true- if all validation is satisifed</returns>
            public bool ValidateNEFTTransactions()
            {
                // Starts false, so an exception inside the checks also counts as failed
                // validation.
                Boolean retVal = false;

                try
                {
                    lblErrorAmount.Text = "";
                    lblErrorTxnReference.Text = "";
                    lblMessage.Text = "";

                    String strAmount = "";
                    String strTxnReference = "";

                    // The amount checks run in order, and only the first one that fails gives a
                    // message. Because of the short-circuit ||, Convert.ToDecimal runs only after
                    // IsPrice has accepted the text.
                    if (txtAmount.Value == String.Empty)
                    {
                        strAmount = "Please enter amount";

                    }
                    else if (GenericMethods.IsPrice(txtAmount.Value, false) == false || Convert.ToDecimal(txtAmount.Value) <= 0)
                    {
                        strAmount += "Amount is not valid";
                    }
                    else if (!GenericMethods.IsDecimalDigits(Convert.ToDecimal(txtAmount.Value), 2))
                    {
                        strAmount += "Price should have max 2 decimals";
                    }

                        // The reference is checked separately from the amount, so both error
                        // labels can be shown in the same postback.
                        if (txttxnReference.Value == String.Empty)
                        {
                            strTxnReference += "Please Enter Transaction reference no";
                        }
                        else if (!GenericMethods.IsAlphaAndNumeric(txttxnReference.Value))
                        {
                            strTxnReference += "Transaction reference no should contain only Alphabets and numbers";

                        }


                    // Each error goes to its own label. A true result means both message strings
                    // stayed empty.
                    if (strAmount != String.Empty || strTxnReference != String.Empty)
                    {
                        if (strAmount != String.Empty)
                        {
                            lblErrorAmount.Text = strAmount;
                        }

                        if (strTxnReference != String.Empty)
                        {
                            lblErrorTxnReference.Text = strTxnReference;
                        }
                        
                        retVal = false;
                    }
                    else
                    {
                        lblMessage.Text = "";
                        retVal = true;
                    }
                }
                catch (Exception ex)
                {
                    FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx.cs", "ValidateNEFTTransactions", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }

                return retVal;
            }

            protected void ddlBankDisplayName_SelectedIndexChanged(object sender, EventArgs e)
            {
                try
                {
                    // Splits the selected value by the positions set in BindDDLNEFTTransactions.
                    // Here the bank name gets a leading space.
                    lblBankMessage.Text = " " + ddlBankDisplayName.SelectedValue.Split('|')[1];
                    lblAccountNo.Text = GenericMethods.GetDataMaskValue(ddlBankDisplayName.SelectedValue.Split('|')[2],"A");
                    lblIFSCCode.Text = ddlBankDisplayName.SelectedValue.Split('|')[3];
                    lblAccountType.Text = ddlBankDisplayName.SelectedValue.Split('|')[4];
                }
                catch (Exception ex)
                {
                    FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx", "ddlBankDisplayName_SelectedIndexChanged", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }
            }

            private void ResetFields()
            {
                try
                {
                    txttxnReference.Value = "";
                    txtAmount.Value = "";
                    txtRemarks.Text = "";
                    // Setting SelectedIndex in code raises no event, so the handler is called
                    // directly to refresh the labels for the first account.
                    ddlBankDisplayName.SelectedIndex = 0;
                    ddlBankDisplayName_SelectedIndexChanged(ddlBankDisplayName, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    FT.GenericBL.ErrorLog.WriteLog("NEFTTransactions.aspx.cs", "ResetFields", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }
            }
        }
