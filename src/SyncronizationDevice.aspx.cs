/*
 * Runs a web page where the user ticks terminals in a paged grid, loads the ticked ones into a
 * second grid and asks a remote device API to sync them. Ticked terminal keys are kept in
 * ViewState["SelectedRow"]. They are merged from the checkboxes on every load and page change, and
 * RowDataBound ticks them again when rows are rebound. Database reads go through DataFunction
 * stored procedures. A sync first fetches the API settings, then logs in for a session id, then
 * posts the reader IDs as JSON. Failures show as browser alerts and are written to the Windows
 * event log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;

namespace AutoSyncronization
{
    public partial class SyncronizationDevice : System.Web.UI.Page
    {
        /// <summary>
        /// This value is used both as the event source and as the name of the log that source is
        /// created under.
        /// </summary>
        const string EventsAttendanceSyncServicelog = "TCV2.9SyncAttendanceService";

        /// <summary>
        /// Built with each page instance, so the connection string is decrypted once per request.
        /// </summary>
        DataFunction objDatafunction = new DataFunction();
        EventFile Evnt = new EventFile();

        /// <summary>
        /// These are instance fields, so they start empty on every request; btnSyncDevice_onclick
        /// fills them before any API call in the same request.
        /// </summary>
        string APIURL = "";
        string SessionID = "";
        string Username = "";
        string Password = "";
        /// <summary>
        /// Static and shared by all requests. It starts with the raw configured value, and
        /// GetConnection overwrites it with the decrypted one.
        /// </summary>
        static string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Queried on every request, postbacks included, because the grid is rebound below.
            DataTable dtDevice = GetTerminalDetailsInTC_Sync();
            List<string> dt = new List<string>();
            if (ViewState["SelectedRow"] != null)
            {
                dt = (List<string>)ViewState["SelectedRow"];
            }
            // On postback, merges the posted checkbox state of the rows on the current page into
            // the selection. For example, with selection ["3"] and a page showing 3 and 5,
            // unticking 3 and ticking 5 gives ["5"]. Keys on other pages are left untouched.
            if (IsPostBack)
            {

                foreach (GridViewRow gridrow in gvTerminal.Rows)
                {
                    CheckBox chk = (CheckBox)gridrow.FindControl("CheckBox1");
                    string result = gvTerminal.DataKeys[gridrow.RowIndex].Value.ToString();
                    if (chk.Checked)
                    {
                        if (!dt.Contains(result))
                        {
                            dt.Add(result);
                        }
                    }
                    else
                    {
                        if (dt.Contains(result))
                        {
                            dt.Remove(result);
                        }
                    }
                }
            }
            // Stored before binding so RowDataBound can tick rows again. It is always set, so
            // later handlers in this request find a non-null list.
            ViewState["SelectedRow"] = dt;
            gvTerminal.DataSource = dtDevice;
            // Binding recreates the row controls and drops their posted ticks, which is why the
            // merge above has to run first.
            gvTerminal.DataBind();
            if (!IsPostBack)
            {
                // No data source is assigned, so this bind leaves gvSelected empty on first load.
                gvSelected.SelectedIndex = -1;
                gvSelected.DataBind();
            }

        }
        private void GetSyncronizationDevice()
        {
            DataTable dtDevice = GetTerminalDetailsInTC_Sync();
            // An empty result keeps the previous binding and shows an alert instead.
            if (dtDevice.Rows.Count > 0)
            {
                gvTerminal.DataSource = dtDevice;
                gvTerminal.DataBind();
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "MyScript", "alert('No Record Found')", true);
            }
        }


        public DataTable GetTerminalDetailsInTC_Sync()
        {
            DataSet dsTerminal = new DataSet();
            try
            {
                // OLE DB passes stored procedure parameters by position, not by name, so the array
                // order must match the procedure's parameter order.
                OleDbParameter ParamType = new OleDbParameter("@Type", "A");
                ParamType.OleDbType = OleDbType.Char;

                // This overload takes an OleDbType, so the parameter gets no value; only its type
                // is then set to Integer.
                OleDbParameter ParamTerminalID = new OleDbParameter("@TerminalID", OleDbType.Empty);
                ParamTerminalID.OleDbType = OleDbType.Integer;

                OleDbParameter ParamUserGroupName = new OleDbParameter("@UserGroupName", "Superadmin");
                ParamUserGroupName.OleDbType = OleDbType.VarChar;
                ParamUserGroupName.Size = 50;

                OleDbParameter[] TerminalParam = new OleDbParameter[3];
                TerminalParam[0] = ParamType;
                TerminalParam[1] = ParamTerminalID;
                TerminalParam[2] = ParamUserGroupName;

                dsTerminal = objDatafunction.SelectDatas(TerminalParam, "Proc_TA_SelectTerminalDetails");
            }
            catch (Exception ex)
            {
                // On failure the page shows an alert, logs the error and carries on with an empty
                // table.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "Alert", "alert('Connection String Error');", true);
                WriteErrorToEventLog(EventsAttendanceSyncServicelog, "GetTerminalDetails_Sync(Proc_TA_SelectTerminalDetails);Error No:1376;Type=A;TerminalID=0;UserGroupName=Superadmin;Error : " + ex.ToString());
            }
            // Only the first result set is used. A failed or empty call yields an empty table, so
            // callers need no null check.
            return dsTerminal.Tables.Count > 0 ? dsTerminal.Tables[0] : new DataTable();
        }
        public static void WriteErrorToEventLog(string applicationName, string msg)
        {
            // Frame 1 is the caller of this method. Its file name and line come from debug symbols
            // and are null and 0 without them.
            StackFrame stackFrame = new StackFrame(1, true);
            int LineNumber = stackFrame.GetFileLineNumber();
            string LoErrorOccuredFrom = stackFrame.GetFileName() + "\r\n";
            LoErrorOccuredFrom += "Line: " + LineNumber.ToString() + "\r\n";
            msg = LoErrorOccuredFrom + msg;
            // The source is registered on first use, under a new log with the same name.
            if (!EventLog.SourceExists(EventsAttendanceSyncServicelog))
            {
                EventLog.CreateEventSource(EventsAttendanceSyncServicelog, EventsAttendanceSyncServicelog);
            }
            // The caller's line number is also used as the event ID.
            EventLog.WriteEntry(EventsAttendanceSyncServicelog, msg, EventLogEntryType.Error, LineNumber);
        }
        protected void btnSelectDevice_Click(object sender, EventArgs e)
        {
            SelectBindValue();
        }
        public DataSet SelectedTerminal(string terminalIDs)
        {
            // The whole comma-joined key list, for example "3,5", is sent as one VarChar value.
            OleDbParameter ParamTerminalID = new OleDbParameter("@TerminalID", terminalIDs);

            ParamTerminalID.OleDbType = OleDbType.VarChar;

            OleDbParameter[] SelectedTerminalParam = new OleDbParameter[1];
            SelectedTerminalParam[0] = ParamTerminalID;
            DataSet dsSelectedTerminal = new DataSet();
            try
            {
                dsSelectedTerminal = objDatafunction.SelectDatas(SelectedTerminalParam, "Proc_TA_SelectedTerminal");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dsSelectedTerminal;
        }
        protected void SelectBindValue()
        {
            // Page_Load always stores a list before any click handler runs, so this is non-null
            // here. An empty selection joins to an empty string.
            List<string> dt = ViewState["SelectedRow"] as List<string>;
            string result = string.Join(",", dt);

            DataSet dsSelected = SelectedTerminal(result);
            // Assumes the call returned at least one table. When no rows match, gvSelected keeps
            // its previous content.
            if (dsSelected.Tables[0].Rows.Count == 0)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "Alert", "alert('Please Select Devices');", true);
                return;
            }
            gvSelected.DataSource = dsSelected;
            gvSelected.DataBind();
        }
        protected void btnSyncDevice_onclick(object sender, EventArgs e)
        {
            DataTable DtAPIdetails = new DataTable();

            // The page object is new on each request, so SessionID is always empty here, and the
            // settings and login are fetched on every click.
            if (SessionID == "")
            {
                // Passes 1 as @isMainAPI; only the first returned row is read.
                DtAPIdetails = GetBiostar_APIDetails(1);
                if (DtAPIdetails.Rows.Count > 0)
                {
                    APIURL = Convert.ToString(DtAPIdetails.Rows[0]["APIURL"]);
                    Username = Convert.ToString(DtAPIdetails.Rows[0]["BiostarUsername"]);
                    Password = Convert.ToString(DtAPIdetails.Rows[0]["BiostarPassword"]);
                    // If login fails, GetSessionID returns "error", which is then sent as the
                    // session header. If there is no settings row, all four fields stay empty.
                    SessionID = GetSessionID(Username, Password, APIURL);
                }
            }

            DataTable Dt_Device = new DataTable();
            Dt_Device.Columns.Add("Terminal_ReaderID", typeof(string));
            // Reader IDs come from the first cell of gvSelected's rows, and Rows holds only the
            // rows on its current page.
            foreach (GridViewRow gridrow in gvSelected.Rows)
            {
                Dt_Device.Rows.Add(gridrow.Cells[0].Text);
            }
            if (Dt_Device.Rows.Count == 0)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "Alert", "alert('Please Select Devices');", true);
                return;
            }
            SyncEmployeesWithBiostarDevices(DtAPIdetails, Dt_Device);
        }
        public static SqlConnection GetConnection()
        {
            try
            {
                // Decrypts again on each call and overwrites the shared static field. The returned
                // connection is already open, and the caller must close it.
                ConnectionString = Cryptographys.GetDecryptedConnectionString();
                SqlConnection conn = new SqlConnection(ConnectionString);
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }

                return conn;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        private void SyncEmployeesWithBiostarDevices(DataTable dtAPIdetails, DataTable dtdevice)
        {
            try
            {
                int count = 0;
                if (dtdevice.Rows.Count > 0)
                {
                    count = dtdevice.Rows.Count;
                    // Builds the request body by concatenation. For IDs 101 and 102 it gives {
                    // "DeviceCollection": { "total": "2", "rows": [{ "id": "101" },{ "id": "102"
                    // }]}}. IDs are inserted unescaped, so they must not contain quotes or
                    // backslashes.
                    string jsondata = "{ \"DeviceCollection\": { \"total\": \"" + count + "\"";
                    jsondata = jsondata + ", \"rows\": [";
                    for (int i = 0; i < dtdevice.Rows.Count; i++)
                    {
                        jsondata = jsondata + "{ \"id\": \"" + dtdevice.Rows[i]["Terminal_ReaderID"].ToString() + "\" }";
                        if (i != count - 1)
                            jsondata = jsondata + ",";
                    }
                    jsondata = jsondata + "]}}";

                    // Takes the URL, credentials and session id from the page fields that
                    // btnSyncDevice_onclick set during this request.
                    syncEmployeesWithBiostarDevicesUsingAPI(jsondata, Username, Password, APIURL, SessionID);
                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog(EventsAttendanceSyncServicelog, "SyncEmployeesWithBiostarDevices();Error Line No:670, Error:" + ex.ToString());
            }
        }
        public string syncEmployeesWithBiostarDevicesUsingAPI(string postData, string UserName, string Password, string APIURL, string sessionID)
        {
            try
            {
                Console.WriteLine("Sync Device is started On:" + DateTime.Now.ToString());
                Console.WriteLine("postData:" + postData);

                string contentType = "application/json";
                // These ServicePointManager settings apply to the whole process and affect every
                // later HTTP request in the application.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // The path is appended directly, so APIURL must end with a separator. An empty
                // APIURL makes this call throw, which ends in the catch below.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(APIURL + "devices/sync");
                httpWebRequest.ContentType = contentType;
                httpWebRequest.Accept = contentType;
                httpWebRequest.Headers.Add("bs-session-id", sessionID);
                httpWebRequest.Method = "POST";
                httpWebRequest.KeepAlive = false;

                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                using (Stream requestnStream = httpWebRequest.GetRequestStream())
                {
                }

                // GetResponse throws for error status codes, so reaching the alert below means the
                // server accepted the request. The response body is not read.
                using (var response = httpWebRequest.GetResponse())
                {

                }
                ScriptManager.RegisterStartupScript(this, this.GetType(), "Alert", "alert('Device Syncronization its Completed');", true);
                return "success";
            }
            catch (Exception e)
            {
                WriteErrorToEventLog(EventsAttendanceSyncServicelog, "syncEmployeesWithBiostarDevicesUsingAPI(); Error:" + e.ToString());
                ScriptManager.RegisterStartupScript(this, this.GetType(), "Alert", "alert('Device Syncronization is not Completed');", true);
            }
            return "error";
        }
        protected void gvTerminal_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Same merge as in Page_Load, so ticks made on the page being left are kept before the
            // index changes.
            List<string> dt = new List<string>();
            if (ViewState["SelectedRow"] != null)
            {
                dt = (List<string>)ViewState["SelectedRow"];
            }
            foreach (GridViewRow gridrow in gvTerminal.Rows)
            {
                CheckBox chk = (CheckBox)gridrow.FindControl("CheckBox1");
                string result = gvTerminal.DataKeys[gridrow.RowIndex].Value.ToString();
                if (chk.Checked)
                {
                    if (!dt.Contains(result))
                    {
                        dt.Add(result);
                    }
                }
                else
                {
                    if (dt.Contains(result))
                    {
                        dt.Remove(result);
                    }
                }
            }
            ViewState["SelectedRow"] = dt;

            gvTerminal.PageIndex = e.NewPageIndex;
            // Rebinding runs RowDataBound, which ticks any rows on the new page that are in the
            // selection.
            GetSyncronizationDevice();
        }
        public DataTable GetBiostar_APIDetails(int isMainAPI)
        {
            DataSet dsUsers = new DataSet();
            try
            {
                // Parameters are positional, as in GetTerminalDetailsInTC_Sync. The tag is a char,
                // the other fields are empty strings and the flag is sent as text.
                OleDbParameter Paramtag = new OleDbParameter("@tag", 'S');
                OleDbParameter ParamAPIID = new OleDbParameter("@APIID", string.Empty);
                OleDbParameter ParamAPIURL = new OleDbParameter("@APIURL", string.Empty);
                OleDbParameter ParamBiostarUsername = new OleDbParameter("@BiostarUsername", string.Empty);
                OleDbParameter ParamBiostarPassword = new OleDbParameter("@BiostarPassword", string.Empty);
                OleDbParameter ParamCreatedBy = new OleDbParameter("@Createdby", string.Empty);
                OleDbParameter ParamisMainAPI = new OleDbParameter("@isMainAPI", isMainAPI.ToString());

                OleDbParameter[] UsersParam = new OleDbParameter[7];
                UsersParam[0] = Paramtag;
                UsersParam[1] = ParamAPIID;
                UsersParam[2] = ParamAPIURL;
                UsersParam[3] = ParamBiostarUsername;
                UsersParam[4] = ParamBiostarPassword;
                UsersParam[5] = ParamCreatedBy;
                UsersParam[6] = ParamisMainAPI;

                dsUsers = objDatafunction.SelectDatas(UsersParam, "Proc_TA_BiostarAPI");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog(EventsAttendanceSyncServicelog, "GetBiostar_APIDetails; Error : " + ex.ToString());
            }
            // Errors are logged without an alert and yield an empty table.
            return dsUsers.Tables.Count > 0 ? dsUsers.Tables[0] : new DataTable();
        }
        public string GetSessionID(string Username, string Password, string APIURL)
        {
            try
            {
                string contentType = "application/json";
                // The login body looks like { "User": { "login_id": "u", "password": "p" }}.
                string postData = "{ \"User\": { \"login_id\": \"" + Username + "\", \"password\": \"" + Password + "\" }}";

                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(APIURL + "login");
                httpWebRequest.ContentType = contentType;
                httpWebRequest.Method = "POST";
                httpWebRequest.KeepAlive = false;

                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                // The session id comes from the bs-session-id response header, and the sync call
                // sends it back in a request header with the same name.
                string sessionID = response.GetResponseHeader("bs-session-id");
                httpWebRequest.Abort();
                return sessionID;
            }
            catch (Exception e)
            {
                WriteErrorToEventLog(EventsAttendanceSyncServicelog, "GetSessionID(); Error:" + e.ToString());
            }

            // Returned after any failure, which has already been logged.
            return "error";
        }
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when the TLS handshake reported no policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        protected void btn_Clear_Click(object sender, EventArgs e)
        {
            // A redirect starts a fresh GET, so ViewState is reset, and with it the selection and
            // both grids.
            Response.Redirect("SyncronizationDevice.aspx");
        }

        protected void btnSelectClear_Click(object sender, EventArgs e)
        {
            gvSelected.SelectedIndex = -1;
            // DataSource is not kept across postbacks, so binding with none set empties the grid.
            gvSelected.DataBind();
        }

        protected void OnPaging(object sender, GridViewPageEventArgs e)
        {
            gvTerminal.PageIndex = e.NewPageIndex;
            gvTerminal.DataBind();

            // Restores ticks from ViewState["CheckBoxArray"], which is a separate list from
            // SelectedRow.
            if (ViewState["CheckBoxArray"] != null)
            {
                ArrayList selectedCells = (ArrayList)ViewState["CheckBoxArray"];
                // A "chkAll-<page>" entry marks a whole page as ticked, so the header and every
                // row on that page are checked.
                string headercell = "chkAll-" + gvTerminal.PageIndex;
                if (selectedCells.IndexOf(headercell) != -1)
                {
                    CheckBox chkheader = (CheckBox)gvTerminal.HeaderRow.Cells[0].FindControl("chkAll");
                    chkheader.Checked = true;
                }

                for (int count = 0; count < gvTerminal.Rows.Count; count++)
                {
                    if (gvTerminal.Rows[count].RowType == DataControlRowType.DataRow)
                    {
                        if (selectedCells.IndexOf(headercell) != -1)
                        {
                            CheckBox chk = (CheckBox)gvTerminal.Rows[count].Cells[0].FindControl("CheckBox1");
                            chk.Checked = true;
                            gvTerminal.Rows[count].Attributes.Add("style", "background-color:aqua");
                        }
                        else
                        {
                            // This is the row's 1-based position across all pages. For example,
                            // PageSize 10 and PageIndex 2 give 10*2 + 1 = 21 for the first row.
                            // IndexOf compares boxed ints, so entries must be stored as int.
                            int indexvalue = ((gvTerminal.PageSize * gvTerminal.PageIndex) + (count + 1));
                            if (selectedCells.IndexOf(indexvalue) != -1)
                            {
                                CheckBox chk = (CheckBox)gvTerminal.Rows[count].Cells[0].FindControl("CheckBox1");
                                chk.Checked = true;
                                gvTerminal.Rows[count].Attributes.Add("style", "background-color:aqua");
                            }
                        }
                    }
                }
            }
        }
        protected void OnPaging_Selected(object sender, GridViewPageEventArgs e)
        {
            gvSelected.PageIndex = e.NewPageIndex;
            // Queries the selected terminals again so the new page of gvSelected has data.
            SelectBindValue();
        }
        protected void RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Runs once per row during DataBind and reads keys from gvTerminal, so it only fits
            // that grid's rows.
            List<string> dt = ViewState["SelectedRow"] as List<string>;

            if (e.Row.RowType == DataControlRowType.DataRow && dt != null)
            {
                string result = gvTerminal.DataKeys[e.Row.RowIndex].Value.ToString();
                if (dt.Contains(result))
                {
                    CheckBox chk = (CheckBox)e.Row.FindControl("CheckBox1");
                    chk.Checked = true;
                }
            }
        }
    }
}
