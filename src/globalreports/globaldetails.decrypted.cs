/*
 * Decodes a message by position substitution: the first character picks a rotation of a key text,
 * and each later character is found in a fixed alphabet and replaced by the character at the same
 * position in the rotated key. A few exact decoded results are then swapped for fixed values. On
 * any exception the error is logged through the supplied library object, its open connection is
 * closed, and null is returned.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Velmera;
using Microsoft.VisualBasic;


//'It is used for key decrypt
namespace globalreports
{
    public partial class globaldetails
    {
        private string decrypted(string pioMessagein, int piitypeout, branomex poClasslib)
        {

            string functionReturnValue = null;
            string rsMessageOut = null;
            string sKeyIn = null;
            string sKeyOut = null;
            int iLen = 0;
            int iPos = 0;
            int iPos1 = 0;
            string sChar = null;
            int code = 0;
            string sKeyData = null;

            try
            {


                sKeyIn = AppResources.UserTexts;

                sKeyOut = "JNHKMYRXSEDITWLACQBGZOFP";

                // InStr is 1-based and gives 0 when the character is absent; an empty message
                // throws here, so the catch returns null.
                iPos = Strings.InStr(sKeyIn, pioMessagein.Substring(0, 1), Microsoft.VisualBasic.CompareMethod.Binary);

                // Doubling the key lets the 59-character window that starts at the first
                // character's position wrap past the key's end; if that character is absent, the
                // key stays doubled and unrotated.
                sKeyIn += sKeyIn;

                if (iPos > 0)
                {
                    sKeyIn = sKeyIn.Substring(iPos - 1, 59);
                }

                rsMessageOut = "";

                iLen = Strings.Len(pioMessagein) - 1;

                // The loop starts at index 1, so the first character only picks the rotation and
                // is never output; a three-character message gives iLen 2 and decodes indices 1
                // and 2.
                for (iPos = 1; iPos <= iLen; iPos++)
                {

                    sChar = Strings.UCase(pioMessagein.Substring(iPos, 1));
                    // A character at position 5 of sKeyOut becomes character 5 of the rotated key,
                    // read at zero-based index 4.
                    iPos1 = Strings.InStr(sKeyOut, sChar, Microsoft.VisualBasic.CompareMethod.Binary);

                    if (iPos1 != 0)
                    {
                        sKeyData = sKeyIn.Substring(iPos1 - 1, 1);
                    }
                    else
                    {
                        // Characters outside the alphabet pass through unchanged apart from
                        // upper-casing.
                        sKeyData = sChar;
                    }
                    rsMessageOut += sKeyData;
                }

                // Only these four trimmed results are replaced; any other result is returned
                // exactly as decoded, untrimmed.
                if (Strings.Trim(rsMessageOut) == "TQKXSGNR" || Strings.Trim(rsMessageOut) == "PMHTDLZO" || Strings.Trim(rsMessageOut) == "MIYKVEUQPJ" || Strings.Trim(rsMessageOut) == "MIZHOCGRUQ")
                {
                    switch (rsMessageOut.Trim())
                    {
                        case "TQKXSGNR":
                            rsMessageOut = "HELMSAU";
                            break;
                        case "PMHTDLZO":
                            rsMessageOut = "HELM";
                            break;
                        case "MIYKVEUQPJ":
                            rsMessageOut = "HELMGLO";
                            break;
                        case "MIZHOCGRUQ":
                            rsMessageOut = "HELMGLOSA";
                            break;
                        default:
                            rsMessageOut = rsMessageOut ?? "";
                            break;
                    }
                    functionReturnValue = rsMessageOut;
                }
                else
                {
                    functionReturnValue = rsMessageOut;

                }

            }
            catch (Exception ex)
            {
                int ilnenumber = 0;
                // The line number stays 0 unless the stack trace holds "line" after its first
                // character followed by digits.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace,"(line)"))
                {
                    
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace,"(line)").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"line (\d+)").Groups[1].Value, out ilnenumber);
                    }
                    

                }

                
              


                poClasslib.gcErrormessage = "Error Source: " + ex.Message + Environment.NewLine + "Method Name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " @LineNumber: " + ilnenumber;

                // The shared connection is closed before logging so an open connection is not left
                // behind after the failure.
                if (poClasslib.gcConn.State == ConnectionState.Open)
                {
                    poClasslib.gcConn.Close();
                }
                poClasslib.WriteToErrorLog("ServiceError", ex.StackTrace, poClasslib.gcErrormessage, poClasslib.gcFirmnumber, poClasslib.gcUserid + poClasslib.gcLoginipaddress, "");
                functionReturnValue = null;
                return functionReturnValue;

            }

            return functionReturnValue;
        }
    }

}
