/*
 * Produces a position file for a chosen date and set of clients, fetches the newest dated zip from
 * an FTP folder, and runs a batch program over both to write a summary file for download. The
 * Generate button's handler drives the flow. It builds the client list, runs the ExportPosition
 * procedure, writes the result tables to a file and registers it, downloads and unzips the zip,
 * writes a four-line script and starts the batch file. The steps share state through ViewState
 * keys within one request, so the export must run before the script is written, and so must the
 * download. A separate client callback turns a picked list of clients, groups or branches into a
 * "Kind~list" string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Diagnostics;
using Ionic.Zip;

public partial class Reports_PositionFileSpanNSEFO_Auto : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    Converter oconverter = new Converter();
    DataSet ds = new DataSet();
    DataTable dtgroupcontactid = new DataTable();
    DataTable Distinctclient = new DataTable();
    DataTable dtsp = new DataTable();
    private string path;
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    private string savefilepath, filespath;
    /// <summary>
    /// Each setting is read when the page object is built, so a missing key makes ToString throw
    /// before any handler runs.
    /// </summary>
    string ftpUserName = System.Configuration.ConfigurationManager.AppSettings["FtpUserName"].ToString().Trim();
    string ftpPassword = System.Configuration.ConfigurationManager.AppSettings["FtpPassword"].ToString().Trim();
    string ftpServer = System.Configuration.ConfigurationManager.AppSettings["FtpUrl"].ToString().Trim();
    /// <summary>
    /// The same setting is both the folder that is listed and the prefix that a bare file name is
    /// appended to when downloading.
    /// </summary>
    string vDownloadFilePath = System.Configuration.ConfigurationManager.AppSettings["FtpUrlRead"].ToString().Trim();

    /// <summary>
    /// The zip is saved into the NSEFile_zip folder and extracted into the NSEFile_Unzip folder.
    /// The three Span settings are full file paths.
    /// </summary>
    string vNSEFile_zip = System.Configuration.ConfigurationManager.AppSettings["NSEFile_zip"].ToString().Trim();
    string vNSEFile_Unzip = System.Configuration.ConfigurationManager.AppSettings["NSEFile_Unzip"].ToString().Trim();
    string vSpan_ScriptFilePath = System.Configuration.ConfigurationManager.AppSettings["Span_ScriptFile"].ToString().Trim();
    string vSpan_SummaryFilePath = System.Configuration.ConfigurationManager.AppSettings["Span_SummaryFile"].ToString().Trim();
    string vSpan_BatchFilePath = System.Configuration.ConfigurationManager.AppSettings["Span_BatchFilePath"].ToString().Trim();
    /// <summary>
    /// Prefix that GetUpdatedFileName joins to a yyyyMMdd date when it searches zip names.
    /// </summary>
    string vFileStaticText = "nsccl.";

    protected void Page_Load(object sender, EventArgs e)
    {
        // The sign-off script is only queued, so the rest of Page_Load still runs for a session
        // without a user id.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SignOff", "<script>SignOff();</script>");
        }
        if (!IsPostBack)
        {
           // Export stays disabled until BatchFileCall enables it after a successful run.
           BtnExport.Enabled = false;
            Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");

                dtDate.EditFormatString = oconverter.GetDateFormat("Date");
                dtDate.Value = DateTime.Today;
        }
        // Registered on every request so that client script can always call CallServer. The reply
        // goes to ReceiveServerData.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }

    /// <summary>
    /// Carries the reply from RaiseCallbackEvent to GetCallbackResult, which ASP.NET calls in that
    /// order within one callback request.
    /// </summary>
    string data;
    /// <summary>
    /// Expects "Kind~item,item,..." with each item as "value;label". An argument without '~', or an
    /// item without ';', throws IndexOutOfRangeException. For Clients, each value is cut at its
    /// first '-' and quoted. For example, "Clients~CL01-X;A,CL02;B" gives "Clients~'CL01','CL02'",
    /// while "Group~5;G1,7;G2" gives "Group~5,7".
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        string[] ourfilter = eventArgument.Split('~');
        string[] values = ourfilter[1].Split(',');
        string ID, WhichCall;
        WhichCall = "";
        ID = "";
        for (int i = 0; i < values.Length; i++)
        {
            if (ourfilter[0] != "Clients")
            {
                string[] COLUMN = values[i].Split(';');
                if (WhichCall == "")
                {
                    WhichCall = COLUMN[0];
                    ID = COLUMN[0] + ";" + COLUMN[1];
                }
                else
                {
                    WhichCall = WhichCall + "," + COLUMN[0];
                    ID = ID + "," + COLUMN[0] + ";" + COLUMN[1];
                }
            }
            else
            {
                string[] COLUMN = values[i].Split(';');
                string[] SubsubAccount = COLUMN[0].Split('-');
                if (WhichCall == "")
                {
                    WhichCall = "'" + SubsubAccount[0] + "'";
                    ID = "'" + SubsubAccount[0] + "'" + ";" + COLUMN[1];
                }
                else
                {
                    WhichCall = WhichCall + ",'" + SubsubAccount[0] + "'";
                    ID = ID + ",'" + SubsubAccount[0] + "'" + ";" + COLUMN[1];
                }
            }
        }

        // Kinds other than Clients, Group and Branch leave data unassigned.
        if (ourfilter[0] == "Clients")
        {
            data = "Clients~" + WhichCall;
        }
        else if (ourfilter[0] == "Group")
        {
            data = "Group~" + WhichCall;
        }
        else if (ourfilter[0] == "Branch")
        {
            data = "Branch~" + WhichCall;
        }

    }
    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }

    protected void btnhide_Click(object sender, EventArgs e)
    {
        // Group types load only when grouping mode "1" is chosen and no groups have been picked
        // yet.
        if (ddlGroup.SelectedItem.Value.ToString() == "1" && (HiddenField_Group.Value.ToString().Trim() == ""))
        {
            BindGroup();
        }
    }

    /// <summary>
    /// Fills the group-type list with each distinct gpm_Type. The "Select GroupType" entry with
    /// value "0" is inserted at index 0 whether or not any rows came back.
    /// </summary>
    public void BindGroup()
    {
        ddlgrouptype.Items.Clear();
        DataTable dt = oDBEngine.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type", null);
        if (dt.Rows.Count > 0)
        {
            ddlgrouptype.DataSource = dt;
            ddlgrouptype.DataTextField = "gpm_Type";
            ddlgrouptype.DataValueField = "gpm_Type";
            ddlgrouptype.DataBind();
            ddlgrouptype.Items.Insert(0, new System.Web.UI.WebControls.ListItem("Select GroupType", "0"));
            dt.Dispose();
        }
        else
        {
            ddlgrouptype.Items.Insert(0, new System.Web.UI.WebControls.ListItem("Select GroupType", "0"));
        }
    }

    /// <summary>
    /// Keeps only digits, commas and spaces so that the value can go inside an SQL IN list. For
    /// example, "12, 7;x'" becomes "12, 7". Input with none of these characters gives an empty
    /// string.
    /// </summary>
    private static string SafeIdList(string value)
    {
        StringBuilder result = new StringBuilder();
        foreach (char c in value)
        {
            if (char.IsDigit(c) || c == ',' || c == ' ')
            {
                result.Append(c);
            }
        }
        return result.ToString();
    }

    /// <summary>
    /// Acts only when "all clients" is chosen. It then collects every contact id starting with "CL"
    /// that belongs to the chosen group type, the chosen groups, the user's branch hierarchy or the
    /// chosen branches, as a quoted comma list such as 'CL1','CL2'. The list is left in
    /// HiddenField_Client for ExportPosition. Otherwise the hidden field keeps whatever the browser
    /// posted.
    /// </summary>
    private void fn_Client()
    {
        if (rdbClientALL.Checked == true)
        {
            string nClient1 = null;

            if (ddlGroup.SelectedItem.Value.ToString() == "1")
            {
                if (rdddlgrouptypeAll.Checked == true)
                {
                    // The "0" placeholder means no type was picked, so no query runs and the
                    // client list stays null.
                    if (ddlgrouptype.SelectedItem.Value.ToString() != "0")
                    {

                        // Single quotes in the type text are doubled so that the name stays one
                        // SQL string literal.
                        DataTable dtcontact = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in(select grp_contactid from tbl_trans_group where  grp_groupmaster in(select gpm_id from tbl_master_groupmaster where gpm_type='" + ddlgrouptype.SelectedItem.Text.ToString().Replace("'", "''") + "'))");
                        if (dtcontact.Rows.Count > 0)
                        {
                            for (int d = 0; d < dtcontact.Rows.Count; d++)
                            {

                                if (nClient1 == null)
                                {
                                    nClient1 = "'" + dtcontact.Rows[d][0].ToString() + "'";
                                }

                                else
                                {
                                    nClient1 = nClient1 + ",'" + dtcontact.Rows[d][0].ToString() + "'";
                                }

                            }
                        }
                    }
                }
                else
                {
                    DataTable dtcontact = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in(select grp_contactid from tbl_trans_group where grp_groupmaster in(" + SafeIdList(HiddenField_Group.Value.ToString().Trim()) + "))");
                    if (dtcontact.Rows.Count > 0)
                    {
                        for (int d = 0; d < dtcontact.Rows.Count; d++)
                        {
                            if (nClient1 == null)
                            {
                                nClient1 = "'" + dtcontact.Rows[d][0].ToString() + "'";
                            }
                            else
                            {
                                nClient1 = nClient1 + ",'" + dtcontact.Rows[d][0].ToString() + "'";
                            }

                        }
                    }
                }
            }
            else if (rdbranchAll.Checked == true)
            {

                // The session value is inserted as is, so it must already be a comma list of
                // branch ids.
                DataTable dtcontact = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%'  and cnt_branchid in(" + Session["userbranchHierarchy"].ToString() + ")");
                if (dtcontact.Rows.Count > 0)
                {
                    for (int d = 0; d < dtcontact.Rows.Count; d++)
                    {
                        if (nClient1 == null)
                        {
                            nClient1 = "'" + dtcontact.Rows[d][0].ToString() + "'";
                        }
                        else
                        {
                            nClient1 = nClient1 + ",'" + dtcontact.Rows[d][0].ToString() + "'";
                        }

                    }
                }
            }
            else
            {
                DataTable dtcontact = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_branchid in(" + SafeIdList(HiddenField_Branch.Value.ToString().Trim()) + ")");
                if (dtcontact.Rows.Count > 0)
                {
                    for (int d = 0; d < dtcontact.Rows.Count; d++)
                    {
                        if (nClient1 == null)
                        {
                            nClient1 = "'" + dtcontact.Rows[d][0].ToString() + "'";
                        }
                        else
                        {
                            nClient1 = nClient1 + ",'" + dtcontact.Rows[d][0].ToString() + "'";
                        }

                    }
                }

            }

            // Null when no contact matched.
            HiddenField_Client.Value = nClient1;
        }
    }

    private void ExportPosition()
    {
        fn_Client();
        using (SqlConnection cnn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = cnn;
            cmd.CommandText = "[ExportPosition]";
            cmd.CommandType = CommandType.StoredProcedure;

            // The date is sent as "yyyy-MM-dd" text, for example "2024-03-03", not as a DateTime.
            cmd.Parameters.AddWithValue("@date", Convert.ToDateTime(dtDate.Value).ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@MasterSegment", HttpContext.Current.Session["ExchangeSegmentID"].ToString());
            cmd.Parameters.AddWithValue("@ClientsID", HiddenField_Client.Value.ToString().Trim());
            if (CheckBox1.Checked == true)
            {
                // The checkbox becomes the text flag "CHK" or "UNCHK" for the procedure.
                cmd.Parameters.AddWithValue("@Check", "CHK");
            }
            else
            {
                cmd.Parameters.AddWithValue("@Check", "UNCHK");
            }

            SqlDataAdapter adap = new SqlDataAdapter();
            adap.SelectCommand = cmd;
            // A timeout of 0 lets the procedure run with no time limit.
            cmd.CommandTimeout = 0;
            // Reset drops the tables and schema from any earlier fill, so table indexes always
            // refer to this run.
            ds.Reset();
            adap.Fill(ds);
            adap.Dispose();
            // CreatexmlFile reads the DataSet back from this key rather than from the field.
            this.ViewState["dataset"] = ds;
            // A single table means only header data came back, so the no-record message is shown
            // and no file is written.
            if (ds.Tables.Count == 1)
            {

                ScriptManager.RegisterStartupScript(this, this.GetType(), "NORECORD3", "NORECORD(1);", true);
            }
            else
            {
                CreatexmlFile();
            }

        }
    }

    /// <summary>
    /// Writes every table after table 0 into one file named by table 0's filename1, then records
    /// that file through sp_Insert_ExportFiles. It only proceeds when table 1 has rows.
    /// </summary>
    private void CreatexmlFile()
    {
        ds = (DataSet)this.ViewState["dataset"];
        if (ds.Tables[1].Rows.Count > 0)
        {
            // savefilepath is the site-relative path without extension that gets stored and
            // registered. filespath is the physical path with ".xml" that is written.
            savefilepath = "ExportFiles/FOPositionXML/" + ds.Tables[0].Rows[0]["filename1"].ToString();
            filespath = Server.MapPath("../ExportFiles/FOPositionXML/") + ds.Tables[0].Rows[0]["filename1"].ToString() + ".xml";
            // The parent folder is created before the child so that both levels exist.
            if (!Directory.Exists(Server.MapPath("../ExportFiles")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
            }
            if (!Directory.Exists(Server.MapPath("../ExportFiles/FOPositionXML")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles/FOPositionXML"));
            }


            // These ViewState keys are read later in the same request: NSE_InfluxFilePath by
            // CreateSpanScriptFile, filespath by DownloadFile().
            this.ViewState["NSE_InfluxFilePath"] = filespath.ToString().Trim();
            this.ViewState["filespath"] = savefilepath.ToString().Trim();
            using (StreamWriter sw = new StreamWriter(filespath, false))
            {
                // Starts at 1 because table 0 holds only the file name and batch number.
                for (int x = 1; x < ds.Tables.Count; x++)
                {
                    int iColCount = ds.Tables[x].Columns.Count;

                    foreach (DataRow dr in ds.Tables[x].Rows)
                    {
                        for (int i = 0; i < iColCount; i++)
                        {
                            // Non-null values are joined with no separator and each row ends its
                            // own line. For example, a row ("A", "B", null) is written as "AB".
                            if (!Convert.IsDBNull(dr[i]))
                            {
                                sw.Write(dr[i]);
                            }
                        }
                        sw.Write(sw.NewLine);
                    }

                }
            }
            // The export register gets the segment, the type "FO Position XML", the file name, the
            // user, table 0's rowno as the batch number, and the relative path.
            string connectionString = ConfigurationSettings.AppSettings["DBConnectionDefault"];
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                {
                    SqlCommand cmdapplyex = new SqlCommand("[sp_Insert_ExportFiles]", conn);
                    cmdapplyex.CommandType = CommandType.StoredProcedure;

                    cmdapplyex.Parameters.AddWithValue("@segid", Convert.ToInt32(Session["usersegid"].ToString()));
                    cmdapplyex.Parameters.AddWithValue("@file_type", "FO Position XML");
                    cmdapplyex.Parameters.AddWithValue("@file_name", ds.Tables[0].Rows[0]["filename1"].ToString());
                    cmdapplyex.Parameters.AddWithValue("@userid", HttpContext.Current.Session["userid"]);
                    cmdapplyex.Parameters.AddWithValue("@batch_number", ds.Tables[0].Rows[0]["rowno"].ToString());
                    cmdapplyex.Parameters.AddWithValue("@file_path", savefilepath);
                    cmdapplyex.CommandTimeout = 0;
                    cmdapplyex.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "Error", "Error('No XMl File Created  ');", true);
        }
    }

    /// <summary>
    /// The order matters. ExportPosition sets NSE_InfluxFilePath and DownloadUpdatedFile sets
    /// NSE_UnzipFilePath, and CreateSpanScriptFile needs both before BatchFileCall runs the batch
    /// on the script. An exception at any step stops the rest, and the error is shown to the user.
    /// </summary>
    protected void btnGenerate_Click(object sender, EventArgs e)
    {
        try
        {
            ExportPosition();

            DownloadUpdatedFile();

            CreateSpanScriptFile();
            BatchFileCall();
        }
        catch (Exception ex)
        {
            // Backslashes are escaped first so that the backslashes added for quotes are not
            // doubled. Line breaks become spaces so that the text stays a valid JavaScript string
            // literal. For example, "it's" becomes "it\'s".
            string str = ex.Message.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", " ").Replace("\n", " ");
            ScriptManager.RegisterStartupScript(this, this.GetType(), "Error", "Error('" + str + "');", true);
        }

    }
    private void DownloadFile()
    {
        // Rebuilds the physical path from the relative path stored by CreatexmlFile, one folder
        // up, with ".xml" added.
        String path = Server.MapPath("..\\" + this.ViewState["filespath"].ToString()) + ".xml";
        System.IO.FileInfo file = new System.IO.FileInfo(path);


        if (file.Exists)
        {
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + file.Name);
            Response.AddHeader("Content-Length", file.Length.ToString());
            Response.ContentType = "application/octet-stream";
            Response.Flush();
            Response.WriteFile(file.FullName);
            // Response.End stops the request after the file is written, so nothing after this call
            // runs.
            Response.End();
        }
    }
    /// <summary>
    /// Picks the newest dated zip from the FTP listing, replaces any local copy, and unpacks it
    /// into an emptied folder. The folder is emptied so that CreateSpanScriptFile finds only this
    /// extraction. When no file is picked, only an error script is queued and NSE_UnzipFilePath is
    /// not set.
    /// </summary>
    public void DownloadUpdatedFile()
    {
        string downloadpath = vDownloadFilePath;
        client ftp = new client(downloadpath, ftpUserName, ftpPassword);
        string[] fileArray = ftp.ListDirectory();
        string fileupdated = GetUpdatedFileName(fileArray);

        string FileName_updated = "";

        if (fileupdated != "")
        {
            FileName_updated = fileupdated;

            string ftpPath = vDownloadFilePath + FileName_updated;
            string LocalPath = vNSEFile_zip + FileName_updated;

            if (File.Exists(LocalPath))
            {
                // The old copy is removed so that File.Create starts an empty file.
                File.Delete(LocalPath);
            }
            using (WebClient request = new WebClient())
            {
                request.Credentials = new NetworkCredential(ftpUserName, ftpPassword);
                // The whole zip is held in memory before it is written to disk.
                byte[] fileData = request.DownloadData(ftpPath);
                using (FileStream file = File.Create(LocalPath))
                {
                    file.Write(fileData, 0, fileData.Length);
                    file.Close();
                }
            }

            DirectoryInfo disource = new DirectoryInfo(vNSEFile_Unzip);

            foreach (FileInfo file in disource.GetFiles())
            {

                file.Delete();
            }
            // Waits three seconds between clearing the folder and reading the zip.
            System.Threading.Thread.Sleep(3000);
            string zipToUnpack = vNSEFile_zip + FileName_updated;
            string unpackDirectory = vNSEFile_Unzip;
            this.ViewState["NSE_UnzipFilePath"] = unpackDirectory;
            using (ZipFile zip1 = ZipFile.Read(zipToUnpack))
            {
                // DoNotOverwrite has nothing to skip here because the folder was just emptied.
                zip1.ExtractAll(unpackDirectory, ExtractExistingFileAction.DoNotOverwrite);
            }
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "Error", "Error('Problem While Getting Updated File Modified Date ');", true);
        }
    }
    /// <summary>
    /// Returns the name of the newest-timestamped zip among those dated on the most recent day
    /// that has any.
    /// </summary>
    public string GetUpdatedFileName(string[] input)
    {
        // Stays empty unless the date search finds a match, which sends control to the "Not Able
        // to get Updated file" branch.
        DataTable datatableOne = new DataTable();
        System.Data.DataSet newDataSet = new System.Data.DataSet();
        DataTable table = newDataSet.Tables.Add();
        table.Columns.Add("FileName");
        int j = 0;
        while (input.Length > j)
        {
            table.Rows.Add(input[j]);
            j = j + 1;
        }
        DataView view = new DataView(table);
        // The DataView filter treats '*' as a wildcard, so only names ending in ".zip" are kept.
        view.RowFilter = "FileName LIKE '*.zip'";
        DataTable dtresult1 = view.ToTable();
        string str = "";
        if (dtresult1.Rows.Count > 0)
        {
            int iend = 1;
            int k = 0;
            // Walks backwards one day at a time from today, for at most 30 days, until some .zip
            // name contains "nsccl." plus that day as yyyyMMdd, e.g. 3 March 2024 gives
            // "nsccl.20240303".
            while (iend >= 1 && k > -30)
            {
                string yr = DateTime.Now.AddDays(k).Year.ToString();
                string mn = "";
                string dt_num = "";
                if (DateTime.Now.AddDays(k).Month <= 9)
                {
                    mn = "0" + DateTime.Now.AddDays(k).Month.ToString();
                }
                else
                {
                    mn = DateTime.Now.AddDays(k).Month.ToString();
                }
                if (DateTime.Now.AddDays(k).Day <= 9)
                {
                    dt_num = "0" + DateTime.Now.AddDays(k).Day.ToString();
                }
                else
                {
                    dt_num = DateTime.Now.AddDays(k).Day.ToString();
                }
                string strsearch = vFileStaticText + yr + mn + dt_num;
                DataView view1 = new DataView(dtresult1);
                view1.RowFilter = "FileName LIKE '%" + strsearch + "%'";
                if (view1.ToTable().Rows.Count > 0)
                {
                    // Setting iend to 0 ends the loop after the first day with a match, so older
                    // days are never searched.
                    iend = 0;
                    datatableOne = view1.ToTable();
                }
                k = k - 1;
            }

            // Only a placeholder. The first file's timestamp replaces it in every case.
            DateTime maxdate = Convert.ToDateTime("01/01/1900");
            string downloadpath = vDownloadFilePath;
            client ftp = new client(downloadpath, ftpUserName, ftpPassword);
            DateTime datetimestamp;
            int index = 0;

            if (datatableOne.Rows.Count > 0)
            {
                for (int i1 = 0; datatableOne.Rows.Count > i1; i1++)
                {
                    // Pauses two seconds before the 11th, 21st and each later tenth timestamp
                    // request.
                    if (i1 % 10 == 0 && i1 != 0)
                    {
                        //If you want to Give little rest to ftp Server after each 10 Request 
                        System.Threading.Thread.Sleep(2000);
                    }
                    datetimestamp = ftp.GetDateTimestamp(datatableOne.Rows[i1][0].ToString());
                    if (index == 0)
                    {
                        maxdate = datetimestamp;
                        str = datatableOne.Rows[i1][0].ToString();
                    }
                    else if (datetimestamp >= maxdate)
                    {
                        maxdate = datetimestamp;
                        str = datatableOne.Rows[i1][0].ToString();
                    }
                    index = index + 1;
                }
            }

            else
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "Errormsg", "Error('Not Able to get Updated file ');", true);
            }
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "Error", "Error('No File Selected From FTP ');", true);
        }

        // An empty string means no file was picked. DownloadUpdatedFile checks for this before
        // downloading.
        return str;
    }
    /// <summary>
    /// Writes the script that the batch program reads. It loads the extracted file, loads the
    /// position file, runs Calc and saves the summary to the configured path. Both ViewState keys
    /// must have been set earlier in this request, or ToString on the missing value throws.
    /// </summary>
    private void CreateSpanScriptFile()
    {
        DataTable dt = new DataTable();
        string UnzipPath = this.ViewState["NSE_UnzipFilePath"].ToString();
        string SaveFilePath = this.ViewState["NSE_InfluxFilePath"].ToString();
        string InputFileName = "";
        DirectoryInfo disource = new DirectoryInfo(UnzipPath);

        // Keeps the last file that GetFiles returns. GetFiles does not guarantee an order, so the
        // folder is expected to hold a single extracted file.
        foreach (FileInfo file in disource.GetFiles())
        {
            InputFileName = file.FullName;
        }

        dt.Columns.Add("DataValue", typeof(string));
        dt.Rows.Add("Load " + InputFileName);
        dt.Rows.Add("Load " + SaveFilePath);
        dt.Rows.Add("Calc");
        dt.Rows.Add("SaveCalcSummary " + vSpan_SummaryFilePath);

        string path = vSpan_ScriptFilePath.ToString();
        if (File.Exists(path))
        {
            // Any script from an earlier run is removed before the new one is written.
            File.Delete(path);
        }

        using (StreamWriter sw = new StreamWriter(path, false))
        {

            foreach (DataRow dr in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (!Convert.IsDBNull(dr[i]))
                    {
                        sw.Write(dr[i]);

                    }
                }
                sw.Write(sw.NewLine);
            }
        }
    }
    /// <summary>
    /// Blocks the request until the batch process exits, then queues the success message, enables
    /// Export and runs the page's after-generate script.
    /// </summary>
    private void BatchFileCall()
    {
        Process spanProcess = new Process();
        spanProcess.StartInfo.FileName = vSpan_BatchFilePath;
        spanProcess.StartInfo.CreateNoWindow = false;
        spanProcess.Start();
        spanProcess.WaitForExit();
        spanProcess.Dispose();
        ScriptManager.RegisterStartupScript(this, this.GetType(), "Error", "Error('Summary File generated Successfully ');", true);

        BtnExport.Enabled = true;
        ScriptManager.RegisterStartupScript(this, this.GetType(), "AfterGenerateClick_Load", "AfterGenerateClick_Load();", true);
    }
    /// <summary>
    /// Sends the named file as an attachment and ends the response. When the file does not exist,
    /// it queues an error message instead.
    /// </summary>
    private void DownloadFile(string filename)
    {
        System.IO.FileInfo file = new System.IO.FileInfo(filename);


        if (file.Exists)
        {
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + file.Name);
            Response.AddHeader("Content-Length", file.Length.ToString());
            Response.ContentType = "application/octet-stream";
            Response.Flush();
            Response.WriteFile(file.FullName);
            Response.End();
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "Error", "Error('No File Exist to Download ');", true);
        }

    }
    protected void BtnExport_Click(object sender, EventArgs e)
    {
        // Offers the summary file at the path that CreateSpanScriptFile passed to SaveCalcSummary.
        string Download_SummaryPath = vSpan_SummaryFilePath;
        DownloadFile(Download_SummaryPath);
    }
}
