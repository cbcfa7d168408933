/*
 * Moves files between local disk and remote servers over FTP or SFTP, using per-firm connection
 * settings read from ldo.xlmwfcompanyconfig through the Oracle connection held on lobranomex.
 * Serverfileupload reads the upload credentials, may replace the host with a dataconfig value, and
 * sends the file with FtpWebRequest or through CopyFileusingSFTP depending on the port; it then
 * repeats the send to a forms server when one is configured. Serverfiledownload does the same for
 * downloads, using ProcessSFTPTransfer for SFTP. No method returns a value: each one reports
 * through lobranomex.gcErrormessage, which is "OK" on success. Exceptions are caught, logged
 * through WriteToErrorLog, and the shared gcConn is closed if it is open.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Net;
using System.IO;
using System.Reflection;
using Microsoft.VisualBasic;
using Chilkat;

namespace ftpservertransfer
{
    /// <summary>
    /// Holds only static transfer methods. Every piece of state they share lives on the lobranomex
    /// object passed in: the connection, the data adapter, the firm number, the user fields and the
    /// result message.
    /// </summary>
    public class WebRequestput
    {
        public WebRequestput() { }
        /// <summary>
        /// Uploads the local file tcSourcefile as tcFilename into the remote directory
        /// tcOutputlocation. A second upload to the forms server can follow the first. Callers must
        /// read lobranomex.gcErrormessage afterwards: "OK" means the last transfer succeeded, a
        /// "LIC.707U" text means missing credentials or a failed SFTP step, and a "PROJECT - " text
        /// means an exception was caught.
        /// </summary>
        public static void Serverfileupload(string tcOutputlocation, string tcSourcefile, string tcFilename, Velmera.branomex lobranomex)
        {
            string lcServeripaddress = String.Empty;
            string lcUsername = String.Empty;
            string lcPassword = String.Empty;
            int lnPortnumber = 0;
            DataTable ldtTable = new DataTable();
            string lcSql;
            FtpWebRequest ftpWRequest;
            byte[] lcByteFile;
            Stream strRequestStream;
            FtpWebResponse ftpWResponse;

            FtpWebRequest ftpWRequest2;
            byte[] lcByteFile2;
            Stream strRequestStream2;
            FtpWebResponse ftpWResponse2;
            int lcLineNumber;


            try
            {
                ldtTable = new DataTable();
                lcSql = string.Empty;

                // nvl turns a NULL server, user name or password into a single space.
                // Convert.ToString then yields " ", which IsNullOrEmpty does not count as empty.
                // comconfig and the port are not wrapped, so a NULL comconfig becomes "" through
                // DBNull and is caught by the checks below.
                lcSql = "Select a.comconfig, nvl(a.uploadserver,' ') as Uploadserver, nvl(a.uploadusername,' ') As Uploadusername,\n";
                lcSql += "Nvl(a.Uploadpassword,' ') as Uploadpassword, a.uploadport as Portno, a.formsserver as Formsserver, a.formsusername as Formsusername, a.formspassword as Formspassword, a.formsport as Formsport\n";
                lcSql += "From ldo.xlmwfcompanyconfig a\n";
                lcSql += "Where a.firmnumber = :firmnumber\n";
                lobranomex.moDataadapter = new OracleDataAdapter(lcSql, lobranomex.gcConn);
                // The firm number is bound as a parameter here. The dataconfig queries further
                // down concatenate it into the SQL text instead.
                lobranomex.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", lobranomex.gcFirmnumber));
                // If the firm has no configuration row, Rows[0] below throws. The catch block then
                // records the failure in gcErrormessage.
                lobranomex.moDataadapter.Fill(ldtTable);
                // For firms whose number starts with 529, 555 or 557, comconfig is not required.
                // Those same firms also get the dataconfig host override below. A firm number
                // shorter than three characters makes Substring throw, which ends in the catch
                // block.
                if (lobranomex.gcFirmnumber.Substring(0, 3) == "529" || lobranomex.gcFirmnumber.Substring(0, 3) == "555" || lobranomex.gcFirmnumber.Substring(0, 3) == "557")
                {

                    if (string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["Uploadserver"])) || string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["Uploadusername"])) || Convert.ToDouble(ldtTable.Rows[0]["Portno"]) == 0)
                    {
                        lobranomex.gcErrormessage = "LIC.707U - NO ACCESS CREDENTIALS";
                        return;
                    }

                }
                else
                {

                    if (string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["comconfig"])) || string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["Uploadserver"])) || string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["Uploadusername"])) || Convert.ToDouble(ldtTable.Rows[0]["Portno"]) == 0)
                    {
                        lobranomex.gcErrormessage = "LIC.707U - NO ACCESS CREDENTIALS";
                        return;
                    }
                }

                // The server address keeps its spaces here because it is trimmed when the FTP URI
                // is built. User name and password are trimmed now, so a stored " " becomes "".
                lcServeripaddress = Convert.ToString(ldtTable.Rows[0]["Uploadserver"]);
                lcUsername = Convert.ToString(ldtTable.Rows[0]["Uploadusername"]).Trim();
                lcPassword = Convert.ToString(ldtTable.Rows[0]["Uploadpassword"]).Trim();
                lnPortnumber = Convert.ToInt32(ldtTable.Rows[0]["Portno"]);


                // For the firms picked out by prefix, a non-blank dataconfig value joined through
                // model event LLIC010 replaces the configured upload host. The port and
                // credentials are left unchanged. If no row matches, or the value is blank, the
                // host stays as read above.
                if (lobranomex.gcFirmnumber.Substring(0, 3) == "529" || lobranomex.gcFirmnumber.Substring(0, 3) == "555" || lobranomex.gcFirmnumber.Substring(0, 3) == "557")
                {
                    DataTable ldtDataconfig = new DataTable();
                    lcSql = "Select dataconfig from ldo.xlmwfcompanyconfig x, ldo.xlmwfmodelevent y Where x.firmnumber = y.firmnumber And y.modelevent = 'LLIC010' And x.firmnumber = '" + lobranomex.gcFirmnumber + "'";
                    lobranomex.moDataadapter = new OracleDataAdapter(lcSql, lobranomex.gcConn);
                    int lnrecords = lobranomex.moDataadapter.Fill(ldtDataconfig);
                    if (ldtDataconfig.Rows.Count > 0)
                    {
                        if (Convert.ToString(ldtDataconfig.Rows[0]["dataconfig"]).Trim() != "")
                        {
                            lcServeripaddress = Convert.ToString(ldtDataconfig.Rows[0]["dataconfig"]);
                        }

                    }
                }


                // Ports 22 and 999 are sent over SFTP; any other port uses plain FTP. For example,
                // port 21 builds an FTP URI, while port 22 calls CopyFileusingSFTP.
                if (lnPortnumber == 22 || lnPortnumber == 999)
                {
                    CopyFileusingSFTP(tcOutputlocation, tcSourcefile, tcFilename, lnPortnumber, lcServeripaddress, lcUsername, lcPassword, lobranomex);
                    // CopyFileusingSFTP writes "OK" on success and a longer text on each early
                    // return. Any other message is replaced by the generic upload failure, and the
                    // method stops before the forms-server pass.
                    if (lobranomex.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                        return;
                    }
                }
                else
                {

                    ftpWRequest = (FtpWebRequest)WebRequest.Create("ftp://" + lcServeripaddress.Trim() + ":" + lnPortnumber.ToString() + "" + tcOutputlocation.Trim() + "" + tcFilename);
                    ftpWRequest.Method = WebRequestMethods.Ftp.UploadFile;
                    // 600000 ms gives each FTP request a ten-minute timeout.
                    ftpWRequest.Timeout = 600000;
                    ftpWRequest.Credentials = new NetworkCredential(lcUsername, lcPassword);
                    // The whole file is read into memory so ContentLength can be set before the
                    // request stream is opened.
                    lcByteFile = File.ReadAllBytes(tcSourcefile);
                    ftpWRequest.ContentLength = lcByteFile.Length;
                    strRequestStream = ftpWRequest.GetRequestStream();
                    strRequestStream.Write(lcByteFile, 0, lcByteFile.Length);
                    strRequestStream.Close();
                    // GetResponse completes the upload. An FTP error status throws a WebException
                    // here, so reaching the next line means the server accepted the file.
                    ftpWResponse = (FtpWebResponse)ftpWRequest.GetResponse();
                    ftpWResponse.Close();
                    lobranomex.gcErrormessage = "OK";
                }

                // The second pass runs only when both a forms server and a forms user name are
                // non-empty. Like the upload host, a NULL value in these columns becomes "" here.
                // The same file goes to the same remote path on that server.
                if (!string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["Formsserver"])))
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["Formsusername"])))
                    {
                        lcServeripaddress = Convert.ToString(ldtTable.Rows[0]["Formsserver"]);
                        lcUsername = Convert.ToString(ldtTable.Rows[0]["Formsusername"]).Trim();
                        lcPassword = Convert.ToString(ldtTable.Rows[0]["Formspassword"]).Trim();
                        // A NULL Formsport throws on conversion and ends in the catch block. The
                        // first upload has already completed and gcErrormessage holds "OK" at that
                        // point.
                        lnPortnumber = Convert.ToInt32(ldtTable.Rows[0]["Formsport"]);
                        if (lobranomex.gcFirmnumber.Substring(0, 3) == "529" || lobranomex.gcFirmnumber.Substring(0, 3) == "555" || lobranomex.gcFirmnumber.Substring(0, 3) == "557")
                        {
                            // ldtTable is reused for the dataconfig query, so every forms value
                            // must be read before this Clear. Clear removes the rows but keeps the
                            // old columns, and Fill adds the dataconfig column alongside them.
                            ldtTable.Clear();
                            lcSql = "Select dataconfig from ldo.xlmwfcompanyconfig x, ldo.xlmwfmodelevent y Where x.firmnumber = y.firmnumber And y.modelevent = 'LLIC010' And x.firmnumber = '" + lobranomex.gcFirmnumber + "'";
                            lobranomex.moDataadapter = new OracleDataAdapter(lcSql, lobranomex.gcConn);
                            int lnrecords = lobranomex.moDataadapter.Fill(ldtTable);
                            if (ldtTable.Rows.Count > 0)
                            {
                                if (Convert.ToString(ldtTable.Rows[0]["dataconfig"]).Trim() != "")
                                {
                                    lcServeripaddress = Convert.ToString(ldtTable.Rows[0]["dataconfig"]);
                                }

                            }
                        }

                        // The same port rule applies to the forms server: 22 or 999 means SFTP,
                        // anything else means FTP.
                        if (lnPortnumber == 22 || lnPortnumber == 999)
                        {
                            CopyFileusingSFTP(tcOutputlocation, tcSourcefile, tcFilename, lnPortnumber, lcServeripaddress, lcUsername, lcPassword, lobranomex);
                            if (lobranomex.gcErrormessage.Substring(0, 2) != "OK")
                            {
                                lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                                return;
                            }
                        }
                        else
                        {

                            // This repeats the first FTP upload against the forms server, with its
                            // own request and a fresh read of the source file.
                            ftpWRequest2 = (FtpWebRequest)WebRequest.Create("ftp://" + lcServeripaddress.Trim() + ":" + lnPortnumber.ToString() + "" + tcOutputlocation.Trim() + "" + tcFilename);
                            ftpWRequest2.Method = WebRequestMethods.Ftp.UploadFile;
                            ftpWRequest2.Timeout = 600000;
                            ftpWRequest2.Credentials = new NetworkCredential(lcUsername, lcPassword);
                            lcByteFile2 = File.ReadAllBytes(tcSourcefile);
                            ftpWRequest2.ContentLength = lcByteFile2.Length;
                            strRequestStream2 = ftpWRequest2.GetRequestStream();
                            strRequestStream2.Write(lcByteFile2, 0, lcByteFile2.Length);
                            strRequestStream2.Close();
                            ftpWResponse2 = (FtpWebResponse)ftpWRequest2.GetResponse();
                            ftpWResponse2.Close();
                            lobranomex.gcErrormessage = "OK";
                        }
                    }
                }
            }
            catch (Exception oException)
            {
                // Recovers the source line of the failure from the stack trace text. The ":line N"
                // suffix only appears when debug symbols are present; otherwise the line number
                // stays 0.
                lcLineNumber = 0;
                if (Regex.IsMatch(oException.StackTrace, @":line "))
                {
                    if (Conversion.Val(Regex.Match(oException.StackTrace, @":line ").Index) > 0)
                    {
                        int.TryParse(Regex.Match(oException.StackTrace, @":line (\d+)").Groups[1].Value, out lcLineNumber);
                    }
                }

                // Prefixes the message with "PROJECT - ", which lets callers tell caught
                // exceptions apart from the "LIC.707U" and "OK" messages.
                lobranomex.gcErrormessage = "PROJECT - " + oException.Message + Environment.NewLine + "Failed in Class WebRequestput Method " + MethodBase.GetCurrentMethod().Name + " at Line " + lcLineNumber;

                // The connection belongs to lobranomex and is shared. Closing it here affects any
                // later code that uses gcConn.
                if (lobranomex.gcConn.State == System.Data.ConnectionState.Open)
                {
                    lobranomex.gcConn.Close();
                }

                // The user id and login IP address are joined into one logging argument with no
                // separator.
                lobranomex.WriteToErrorLog("Upload Failed", oException.StackTrace, lobranomex.gcErrormessage, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
            }

        }

        /// <summary>
        /// Downloads the remote file tcFilename to the local path tcWritefilename through Chilkat
        /// SFTP. The steps run in a fixed order: unlock, connect, authenticate with a password,
        /// initialize the SFTP subsystem, then download. The first step that returns false stores
        /// its LastErrorText in gcErrormessage and returns. Success sets "OK", and
        /// Serverfiledownload leaves that message for its caller.
        /// </summary>
        private static void ProcessSFTPTransfer(string tcFilename, string tcWritefilename, string lcServeripaddress, int tnPortnumber, string lcUsername, string lcPassword, Velmera.branomex lobranomex)
        {
            Chilkat.SFtp psobjSFTP = new SFtp();
            bool bSuccess = false;
            try
            {
                bSuccess = psobjSFTP.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                if (!bSuccess)
                {
                    lobranomex.gcErrormessage = "Error Unlocking Component " + psobjSFTP.LastErrorText;
                    return;
                }

                //  Connect to an SSH server:
                psobjSFTP.ConnectTimeoutMs = 500000;
                // ConnectTimeoutMs of 500000 is 500 seconds. IdleTimeoutMs of 1000000 is 1000
                // seconds.
                psobjSFTP.IdleTimeoutMs = 1000000;
                // Only null or "" is rejected here, so a host of " " goes on to Connect.
                if (string.IsNullOrEmpty(lcServeripaddress))
                {
                    lobranomex.gcErrormessage = "LIC.707U - NO SFTP  PATH";
                    return;
                }

                bSuccess = psobjSFTP.Connect(lcServeripaddress, tnPortnumber);
                if (!bSuccess)
                {
                    lobranomex.gcErrormessage = "Error creating SFTP Connection " + psobjSFTP.LastErrorText;
                    return;
                }

                //  Authenticate using login/password:
                bSuccess = psobjSFTP.AuthenticatePw(lcUsername, lcPassword);
                if (!bSuccess)
                {
                    lobranomex.gcErrormessage = "Error creating SFTP Connection " + psobjSFTP.LastErrorText;
                    return;
                }

                //  After authenticating, the SFTP subsystem must be initialized:
                bSuccess = psobjSFTP.InitializeSftp();
                if (!bSuccess)
                {
                    lobranomex.gcErrormessage = "Error initializing sftp connection " + psobjSFTP.LastErrorText;
                    return;
                }

                // Download the file
                bSuccess = psobjSFTP.DownloadFileByName(tcFilename, tcWritefilename);
                // A failed download leaves gcErrormessage with the Chilkat error text. The caller
                // sees that text instead of "OK".
                if (!bSuccess)
                {
                    lobranomex.gcErrormessage = "Error Dowloading File " + psobjSFTP.LastErrorText;
                    return;
                }

                lobranomex.gcErrormessage = "OK";

                return;
            }
            catch (Exception oException)
            {
                // This uses the same stack-trace line lookup as the other catch blocks, but logs
                // under the label "Connection Credentials Error".
                int lcLineNumber = 0;
                if (Regex.IsMatch(oException.StackTrace, @":line "))
                {
                    if (Conversion.Val(Regex.Match(oException.StackTrace, @":line ").Index) > 0)
                    {
                        int.TryParse(Regex.Match(oException.StackTrace, @":line (\d+)").Groups[1].Value, out lcLineNumber);
                    }
                }

                lobranomex.gcErrormessage = "PROJECT - " + oException.Message + Environment.NewLine + "Failed in Class WebRequestput Method " + MethodBase.GetCurrentMethod().Name + " at Line " + lcLineNumber;

                if (lobranomex.gcConn.State == System.Data.ConnectionState.Open)
                {
                    lobranomex.gcConn.Close();
                }

                lobranomex.WriteToErrorLog("Connection Credentials Error", oException.StackTrace, lobranomex.gcErrormessage, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
            }
        }

        /// <summary>
        /// Fetches tcFilename from the firm's download server. The local target is tcWritefilename
        /// when that is non-blank; otherwise it is tcFilepath followed by tcFilename. The outcome
        /// is reported through lobranomex.gcErrormessage.
        /// </summary>
        public static void Serverfiledownload(string tcSourcefile, string tcFilename, string tcFilepath, string tcWritefilename, Velmera.branomex lobranomex)
        {
            string lcServeripaddress = String.Empty;
            string lcUsername = String.Empty;
            string lcPassword = String.Empty;
            int lnPortnumber = 0;
            DataTable ldtTable = new DataTable();
            string lcSql;
            StreamWriter strwritefile = null;

            FtpWebRequest ftpWRequest;
            FtpWebResponse ftpWResponse;

            int lcLineNumber;

            try
            {
                ldtTable = new DataTable();
                lcSql = string.Empty;

                // As in the upload query, nvl maps NULL server, user and password to " ". A NULL
                // comconfig becomes "" and is rejected by the check below, while a NULL
                // Downloadport throws on conversion.
                lcSql = "Select a.comconfig, nvl(a.downloadserver,' ') as Downloadserver, nvl(a.downloadusername,' ') As Downloadusername,\n";
                lcSql += "Nvl(a.downloadpassword,' ') as Downloadpassword, a.downloadport as Downloadport\n";
                lcSql += "From ldo.xlmwfcompanyconfig a\n";
                lcSql += "Where a.firmnumber = :firmnumber\n";
                lobranomex.moDataadapter = new OracleDataAdapter(lcSql, lobranomex.gcConn);
                lobranomex.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", lobranomex.gcFirmnumber));
                lobranomex.moDataadapter.Fill(ldtTable);

                // The empty branch marks the valid case. Any failed condition sets the
                // missing-credentials message and returns before any connection is made.
                if (!string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["comconfig"])) && !string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["Downloadserver"])) && !string.IsNullOrEmpty(Convert.ToString(ldtTable.Rows[0]["Downloadusername"])) && Convert.ToDouble(ldtTable.Rows[0]["Downloadport"]) != 0)
                {
                    //correct
                }
                else
                {
                    lobranomex.gcErrormessage = "LIC.707U - NO ACCESS CREDENTIALS";
                    return;
                }

                lcServeripaddress = Convert.ToString(ldtTable.Rows[0]["Downloadserver"]);
                lcUsername = Convert.ToString(ldtTable.Rows[0]["Downloadusername"]).Trim();
                lcPassword = Convert.ToString(ldtTable.Rows[0]["Downloadpassword"]).Trim();
                lnPortnumber = Convert.ToInt32(ldtTable.Rows[0]["Downloadport"]);


                // SFTP is chosen when the server is blank or whitespace, when the firm number
                // starts with 529, 555 or 557, or when the port is 22 or 999. The dataconfig
                // lookup inside this branch can supply the host that the blank case lacks.
                if (string.IsNullOrWhiteSpace(lcServeripaddress) || lobranomex.gcFirmnumber.Substring(0, 3) == "529" || lobranomex.gcFirmnumber.Substring(0, 3) == "555" || lobranomex.gcFirmnumber.Substring(0, 3) == "557" || lnPortnumber == 22 || lnPortnumber == 999)
                {
                    // The credentials were already copied into locals, so the table can be cleared
                    // and reused for the dataconfig query.
                    ldtTable.Clear();
                    lcSql = "Select dataconfig from ldo.xlmwfcompanyconfig x, ldo.xlmwfmodelevent y Where x.firmnumber = y.firmnumber And y.modelevent = 'LLIC010' And x.firmnumber = '" + lobranomex.gcFirmnumber + "'";
                    lobranomex.moDataadapter = new OracleDataAdapter(lcSql, lobranomex.gcConn);
                    lobranomex.moDataadapter.Fill(ldtTable);
                    if (ldtTable.Rows.Count > 0)
                    {
                        if (Convert.ToString(ldtTable.Rows[0]["dataconfig"]).Trim() != "")
                        {
                            lcServeripaddress = Convert.ToString(ldtTable.Rows[0]["dataconfig"]);
                        }
                    }

                    // The port and credentials come from the download columns; only the host may
                    // be replaced by dataconfig. The target path uses the same fallback as the FTP
                    // branch, so both branches write the same local file name.
                    ProcessSFTPTransfer(tcFilename, string.IsNullOrWhiteSpace(tcWritefilename) ? tcFilepath + tcFilename : tcWritefilename, lcServeripaddress, lnPortnumber, lcUsername, lcPassword, lobranomex);

                }
                else
                {
                    // No directory is inserted here, so tcFilename must carry the full remote path
                    // from the root, including its leading "/".
                    ftpWRequest = (FtpWebRequest)WebRequest.Create("ftp://" + lcServeripaddress.Trim() + ":" + lnPortnumber.ToString() + "" + tcFilename);
                    ftpWRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                    strwritefile = null;
                    ftpWRequest.Credentials = new NetworkCredential(lcUsername, lcPassword);
                    // Binary mode keeps the bytes unchanged in transit.
                    ftpWRequest.UseBinary = true;

                    // An FTP error status throws here before any local file is created.
                    ftpWResponse = (FtpWebResponse)ftpWRequest.GetResponse();
                    Stream objStream = ftpWResponse.GetResponseStream();

                    // StreamWriter creates the local file or overwrites an existing one.
                    // tcFilepath is concatenated directly, so it needs a trailing path separator.
                    if (!string.IsNullOrWhiteSpace(tcWritefilename))
                    {
                        strwritefile = new StreamWriter(tcWritefilename);
                    }
                    else
                    {
                        strwritefile = new StreamWriter(tcFilepath + tcFilename);
                    }
                    // Copying into BaseStream writes the raw bytes without passing them through
                    // the writer's text encoding.
                    objStream.CopyTo(strwritefile.BaseStream);
                    // The writer is closed before the response. An exception during the copy skips
                    // both Close calls and goes to the catch block.
                    strwritefile.Close();
                    lobranomex.gcErrormessage = "OK";
                    ftpWResponse.Close();
                }
            }
            catch (Exception oException)
            {
                // This uses the same stack-trace line lookup and message format as the upload
                // catch block.
                lcLineNumber = 0;
                if (Regex.IsMatch(oException.StackTrace, @":line "))
                {
                    if (Conversion.Val(Regex.Match(oException.StackTrace, @":line ").Index) > 0)
                    {
                        int.TryParse(Regex.Match(oException.StackTrace, @":line (\d+)").Groups[1].Value, out lcLineNumber);
                    }
                }

                lobranomex.gcErrormessage = "PROJECT - " + oException.Message + Environment.NewLine + "Failed in Class WebRequestput Method " + MethodBase.GetCurrentMethod().Name + " at Line " + lcLineNumber;

                if (lobranomex.gcConn.State == System.Data.ConnectionState.Open)
                {
                    lobranomex.gcConn.Close();
                }

                lobranomex.WriteToErrorLog("Upload Failed", oException.StackTrace, lobranomex.gcErrormessage, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
            }

        }


        /// <summary>
        /// Uploads lcSourceFile to tcOutputlocation plus lcTargetFile on an SFTP server. The steps
        /// are unlock, connect, authenticate, initialize, open a remote handle, upload, then close
        /// the handle. Any failed step logs LastErrorText through WriteToErrorLog and sets the
        /// generic upload-failure message. Serverfileupload checks only the first two characters of
        /// that message for "OK".
        /// </summary>
        public static void CopyFileusingSFTP(string tcOutputlocation, string lcSourceFile, string lcTargetFile, int tnPortnumber, string tcServeripaddress, string tcUsername, string tcPassword, Velmera.branomex lobranomex)
        {

            string ServerName = "ftp://" + tcServeripaddress.Trim() + ":" + tnPortnumber.ToString() + "" + tcOutputlocation.Trim() + "/";

            Chilkat.SFtp psobjSFTP = new SFtp();


            bool bSuccess = false;
            string lcHandle = "";


            DataTable ldtblParams = new DataTable();

            try
            {
                bSuccess = psobjSFTP.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");

                // Unlike ProcessSFTPTransfer, the Chilkat error text goes only to the error log,
                // not into gcErrormessage.
                if (bSuccess != true)
                {
                    lobranomex.WriteToErrorLog("Copy FIle Error", psobjSFTP.LastErrorText, psobjSFTP.LastErrorText, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
                    lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                    return;
                }
                psobjSFTP.ConnectTimeoutMs = 500000;
                psobjSFTP.IdleTimeoutMs = 1000000;
                // An empty host returns with "NO SFTP  PATH". Serverfileupload then replaces that
                // message with its own failure text.
                if (string.IsNullOrEmpty(tcServeripaddress))
                {
                    lobranomex.gcErrormessage = "LIC.707U - NO SFTP  PATH";
                    return;
                }

                bSuccess = psobjSFTP.Connect(tcServeripaddress, tnPortnumber);
                if (bSuccess != true)
                {
                    lobranomex.WriteToErrorLog("Copy FIle Error", psobjSFTP.LastErrorText, psobjSFTP.LastErrorText, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
                    lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                    return;
                }

                //  Authenticate using login/password:
                bSuccess = psobjSFTP.AuthenticatePw(tcUsername, tcPassword);
                if (bSuccess != true)
                {
                    lobranomex.WriteToErrorLog("Copy FIle Error", psobjSFTP.LastErrorText, psobjSFTP.LastErrorText, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
                    lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                    return;
                }

                //  After authenticating, the SFTP subsystem must be initialized:
                bSuccess = psobjSFTP.InitializeSftp();
                if (bSuccess != true)
                {
                    lobranomex.WriteToErrorLog("Copy FIle Error", psobjSFTP.LastErrorText, psobjSFTP.LastErrorText, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
                    lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                    return;
                }

                // writeOnly with createTrunc creates the remote file, or empties an existing one
                // before writing. The directory and file name are joined directly, so
                // tcOutputlocation needs a trailing "/".
                lcHandle = psobjSFTP.OpenFile(tcOutputlocation.Trim() + lcTargetFile, "writeOnly", "createTrunc");
                // OpenFile signals failure with a null handle rather than false.
                if (lcHandle == null)
                {

                    lobranomex.WriteToErrorLog("Copy FIle Error", psobjSFTP.LastErrorText, psobjSFTP.LastErrorText, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
                    lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                    return;
                }

                // The handle must stay open until the local file has been fully sent. It is closed
                // only after the upload succeeds.
                bSuccess = psobjSFTP.UploadFile(lcHandle, lcSourceFile);
                if (bSuccess != true)
                {
                    lobranomex.WriteToErrorLog("Copy FIle Error", psobjSFTP.LastErrorText, psobjSFTP.LastErrorText, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
                    lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                    return;

                }
                // A failed close is also treated as a failed upload, even though the data has
                // already been sent.
                bSuccess = psobjSFTP.CloseHandle(lcHandle);

                if (bSuccess != true)
                {
                    lobranomex.WriteToErrorLog("Copy FIle Error", psobjSFTP.LastErrorText, psobjSFTP.LastErrorText, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
                    lobranomex.gcErrormessage = "LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER";
                    return;
                }


                // This is the only place the method sets "OK". Every earlier return leaves the
                // failure text.
                lobranomex.gcErrormessage = "OK";



            }
            catch (Exception oException)
            {
                // This uses the same stack-trace line lookup as the other catch blocks. The
                // resulting "PROJECT - " message does not start with "OK", so Serverfileupload
                // overwrites it with the generic failure text.
                int lcLineNumber = 0;
                if (Regex.IsMatch(oException.StackTrace, @":line "))
                {
                    if (Conversion.Val(Regex.Match(oException.StackTrace, @":line ").Index) > 0)
                    {
                        int.TryParse(Regex.Match(oException.StackTrace, @":line (\d+)").Groups[1].Value, out lcLineNumber);
                    }
                }

                lobranomex.gcErrormessage = "PROJECT - " + oException.Message + Environment.NewLine + "Failed in Class WebRequestput Method " + MethodBase.GetCurrentMethod().Name + " at Line " + lcLineNumber;

                if (lobranomex.gcConn.State == System.Data.ConnectionState.Open)
                {
                    lobranomex.gcConn.Close();
                }

                lobranomex.WriteToErrorLog("Upload Failed", oException.StackTrace, lobranomex.gcErrormessage, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, "");
            }
        }


    }
}
