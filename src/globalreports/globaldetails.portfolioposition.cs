/*
 * Assembles one long Oracle SQL statement from numbered fragments fetched through StringPool.Get,
 * runs it on the connection held by the loVelmera object and returns the rows as a DataTable. The
 * caller must open that connection beforehand, and every exit path after the first check closes
 * it, so each call needs a freshly opened connection. Filtering is layered in a fixed order:
 * branch restrictions from loVelmera's login state first, then client and scrip filters and ranges
 * from the arguments, then query sections that each take the firm number and the start and end
 * dates. A failure returns null with loVelmera.gcErrormessage describing it. A success also
 * overwrites that field, with a row-count message.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace globalreports
{
    public partial class globaldetails
    {
        /// <summary>
        /// Returns the filled table on success, or null when either precondition check at the top
        /// fails or anything inside the try block throws. The query text depends on the two dates,
        /// tnAngleselection, tnMarkethistory with tdMarketdate, the client and scrip filters and
        /// ranges, and on loVelmera's firm number, user id, branch data, security flag and
        /// financial year. All state the caller sees afterwards, such as the message, the adapter
        /// and the connection state, is left on loVelmera.
        /// </summary>
        public DataTable  Portfolioposition(System.DateTime tdStartdate,System.DateTime tdEnddate,int tnIgnorefirmnumber,int tnAngleselection,string tcBackend,string tcMainstring,
            string tcSubstring,string tcClientfilter,int tnMarkethistory,System.DateTime tdMarketdate,string tcFirmfilter,Velmera.branomex loVelmera,AldeRia.branomex loAldeRia,
            string tcScripfilter,string tcStartclientcode,string tcEndclientcode,string tcStartscripcode,string tcEndscripcode)
        {
            // Declared outside the try block so the catch block can send the log whatever part of
            // the statement was built before a failure. It is still empty if the failure happens
            // while branches or filters are being prepared.
            string lcSqlstring = string.Empty;
            // Receives the number parsed from the stack trace in the catch block, which then goes
            // into the error message. It stays zero when no number can be extracted.
            int lnResult = 0;
            DataTable loDatatable;
            // Branch-restriction pieces A to G, each spliced into particular sections of the
            // statement. When the branch test below does not pass they all stay empty, and those
            // sections get no branch restriction. E is the extra filter built from gaSubbranchcode
            // and is placed only next to A.
            string lcStarsqlstringA = "";
            string lcStarsqlstringB = "";
            string lcStarsqlstringC = "";
            string lcStarsqlstringD = "";
            string lcStarsqlstringE = "";
            string lcStarsqlstringF = "";
            string lcStarsqlstringG = "";
            // One loop index shared by both list-building loops below. Each loop resets it to zero
            // at its start.
            int i = 0;
            try
            {
                // The method never opens the connection itself. It expects the caller to supply an
                // open one, and otherwise stores pooled message 1 and returns null, leaving the
                // connection as it was.
                if (loVelmera.gcConn.State!=ConnectionState.Open)
                {
                    loVelmera.gcErrormessage=StringPool.Get(1);
                    return null;
                }
                // Rejects a 32-bit process running on a 64-bit operating system. Unlike the first
                // check, this path closes the open connection before returning null, so a caller
                // that wants to retry must reopen it.
                if (Environment.Is64BitOperatingSystem==true && Environment.Is64BitProcess==false)
                {
                    loVelmera.gcErrormessage=StringPool.Get(205);
                    if (loVelmera.gcConn.State==ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // Puts every working string back to empty at the start of the try block. The
                // branch code below then only ever appends to, or assigns, a known empty value.
                lcSqlstring=string.Empty;
                lcStarsqlstringA="";
                lcStarsqlstringB="";
                lcStarsqlstringC="";
                lcStarsqlstringD="";
                lcStarsqlstringF="";
                lcStarsqlstringG="";
                lcStarsqlstringE="";
                // A branch restriction is built only when the first character of gcBranchid equals
                // pool fragment 1377 and the whole id differs from fragment 1380. Otherwise all
                // the lcStarsqlstring pieces stay empty. If gcBranchid is empty, Substring(0,1)
                // throws ArgumentOutOfRangeException, and the catch block turns that into a logged
                // message and a null return.
                if (loVelmera.gcBranchid.Substring(0,1) == StringPool.Get(1377))
                {
                    if (loVelmera.gcBranchid != StringPool.Get(1380))
                    {
                        // A gnSubho value of 1 means the restriction comes from the gaSubbranchho
                        // list, together with the optional extra filter E. Any other value
                        // restricts the query to the single code in gcBranchcode.
                        if (loVelmera.gnSubho == 1)
                        {
                            // Lists of 75 entries or fewer, and any individual login, are written
                            // inline as one term per entry. Longer lists switch to a fixed clause
                            // keyed on firm number and user id, so the statement length stops
                            // growing with the number of sub-branches.
                            if (loVelmera.gaSubbranchho.Length<=75 || loVelmera.gnIndividuallogin==1)
                            {
                                // All six strings start with the same opener, fragment 1391. The
                                // client filters further down use the same opener and close with
                                // fragment 1475, which this list also uses as its closer.
                                lcStarsqlstringA=StringPool.Get(1391);
                                lcStarsqlstringB=StringPool.Get(1391);
                                lcStarsqlstringC=StringPool.Get(1391);
                                lcStarsqlstringD=StringPool.Get(1391);
                                lcStarsqlstringF=StringPool.Get(1391);
                                lcStarsqlstringG=StringPool.Get(1391);
                                // Each entry is wrapped in a section-specific prefix and the
                                // closer 684, so one sub-branch code appears six times under six
                                // different prefixes. Example with gaSubbranchho = {"P","Q",""}:
                                // at i=0, P is written and then separator 1466, because Q is not
                                // blank. At i=1, Q is written, the blank third slot is seen,
                                // closer 1475 is added and the loop breaks, so the blank slot is
                                // never written.
                                for (i=0; i <= loVelmera.gaSubbranchho.Length-1; i++)
                                {
                                    // The prefixes differ per piece, but they all share the same
                                    // closing fragment 684 after the code.
                                    lcStarsqlstringA+= StringPool.Get(291218) + loVelmera.gaSubbranchho[i] + StringPool.Get(684);
                                    lcStarsqlstringB+= StringPool.Get(1404) + loVelmera.gaSubbranchho[i] + StringPool.Get(684);
                                    lcStarsqlstringC+= StringPool.Get(648681) + loVelmera.gaSubbranchho[i] + StringPool.Get(684);
                                    lcStarsqlstringD+= StringPool.Get(1435) + loVelmera.gaSubbranchho[i] + StringPool.Get(684);
                                    lcStarsqlstringF+= StringPool.Get(363345) + loVelmera.gaSubbranchho[i] + StringPool.Get(684);
                                    lcStarsqlstringG+= StringPool.Get(363515) + loVelmera.gaSubbranchho[i] + StringPool.Get(684);
                                    // Look-ahead check: a separator is written only when a next
                                    // slot exists and is non-blank. This way no piece ends with a
                                    // dangling separator.
                                    if (i+1<=loVelmera.gaSubbranchho.Length-1)
                                    {
                                        if (loVelmera.gaSubbranchho[i+1].Trim()!=string.Empty)
                                        {
                                            // Separator 1466 goes between two real entries. It is
                                            // added to all six pieces together so they stay in
                                            // step.
                                            lcStarsqlstringA+=StringPool.Get(1466);
                                            lcStarsqlstringB+=StringPool.Get(1466);
                                            lcStarsqlstringC+=StringPool.Get(1466);
                                            lcStarsqlstringD+=StringPool.Get(1466);
                                            lcStarsqlstringF+=StringPool.Get(1466);
                                            lcStarsqlstringG+=StringPool.Get(1466);
                                        }
                                        else
                                        {
                                            // A blank next slot marks the logical end of the list.
                                            // The group is closed and the loop exits, even if the
                                            // array holds more slots after the blank one.
                                            lcStarsqlstringA+=StringPool.Get(1475);
                                            lcStarsqlstringB+=StringPool.Get(1475);
                                            lcStarsqlstringC+=StringPool.Get(1475);
                                            lcStarsqlstringD+=StringPool.Get(1475);
                                            lcStarsqlstringF+=StringPool.Get(1475);
                                            lcStarsqlstringG+=StringPool.Get(1475);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // The last array slot was reached without any blank
                                        // marker, so the group is closed here. The loop then ends
                                        // on its own after this pass.
                                        lcStarsqlstringA+=StringPool.Get(1475);
                                        lcStarsqlstringB+=StringPool.Get(1475);
                                        lcStarsqlstringC+=StringPool.Get(1475);
                                        lcStarsqlstringD+=StringPool.Get(1475);
                                        lcStarsqlstringF+=StringPool.Get(1475);
                                        lcStarsqlstringG+=StringPool.Get(1475);
                                    }
                                }
                            }
                            else
                            {
                                // Each piece takes its own leading fragment, followed by the
                                // shared fragments 1650, 1723, 684 and 1784, with gcFirmnumber and
                                // gcUserid placed between them. The restriction therefore depends
                                // on the logged-in user, not on an enumerated list of codes.
                                lcStarsqlstringA=StringPool.Get(291251) + StringPool.Get(1650) + loVelmera.gcFirmnumber + StringPool.Get(1723) + loVelmera.gcUserid + StringPool.Get(684) + StringPool.Get(1784);
                                lcStarsqlstringB=StringPool.Get(1478) + StringPool.Get(1650) + loVelmera.gcFirmnumber + StringPool.Get(1723) + loVelmera.gcUserid + StringPool.Get(684) + StringPool.Get(1784);
                                lcStarsqlstringC=StringPool.Get(648716) + StringPool.Get(1650) + loVelmera.gcFirmnumber + StringPool.Get(1723) + loVelmera.gcUserid + StringPool.Get(684) + StringPool.Get(1784);
                                lcStarsqlstringD=StringPool.Get(1869) + StringPool.Get(1650) + loVelmera.gcFirmnumber + StringPool.Get(1723) + loVelmera.gcUserid + StringPool.Get(684) + StringPool.Get(1784);
                                lcStarsqlstringF=StringPool.Get(363730) + StringPool.Get(1650) + loVelmera.gcFirmnumber + StringPool.Get(1723) + loVelmera.gcUserid + StringPool.Get(684) + StringPool.Get(1784);
                                lcStarsqlstringG=StringPool.Get(364464) + StringPool.Get(1650) + loVelmera.gcFirmnumber + StringPool.Get(1723) + loVelmera.gcUserid + StringPool.Get(684) + StringPool.Get(1784);
                            }
                            // Extra filter E is built only in the sub-branch case, and only when
                            // at least one of the eight filter flags equals 1. It is added to the
                            // statement directly after piece A.
                            if (loVelmera.gnFamilyfilter==1 ||loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 ||loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter ==1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                // E starts with the same opener 1391 as the inline branch lists.
                                lcStarsqlstringE+=StringPool.Get(1391);
                                // Walks gaSubbranchcode using the same look-ahead, separator and
                                // blank-slot stop as the loop above. The flag tested first wins:
                                // if gnDealerfilter and gnTeamleaderfilter are both 1, every entry
                                // gets the dealer prefix 2113 and the team leader flag has no
                                // effect.
                                for (i=0; i <= loVelmera.gaSubbranchcode.Length-1; i++)
                                {
                                    if (loVelmera.gnFamilyfilter==1)
                                    {
                                        // The family flag has the highest priority in this chain.
                                        // Flags are checked in this order: family, sub-family,
                                        // dealer, current dealer, cross dealer, team leader,
                                        // introducer.
                                        lcStarsqlstringE+=StringPool.Get(2041) + loVelmera.gaSubbranchcode[i] + StringPool.Get(684);
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcStarsqlstringE+=StringPool.Get(2074) + loVelmera.gaSubbranchcode[i] + StringPool.Get(684);
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcStarsqlstringE+=StringPool.Get(2113) + loVelmera.gaSubbranchcode[i] + StringPool.Get(684);
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        // The current-dealer prefix 296811 applies only when the
                                        // family, sub-family and dealer flags are all different
                                        // from 1.
                                        lcStarsqlstringE+=StringPool.Get(296811) + loVelmera.gaSubbranchcode[i] + StringPool.Get(684);
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // In cross-dealer mode each code is written twice, first
                                        // after the dealer prefix 2113 and again after fragment
                                        // 2246, and then closed with 684.
                                        lcStarsqlstringE+=StringPool.Get(2113) + loVelmera.gaSubbranchcode[i] + StringPool.Get(2246) + loVelmera.gaSubbranchcode[i] + StringPool.Get(684);
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcStarsqlstringE+=StringPool.Get(2203) + loVelmera.gaSubbranchcode[i] + StringPool.Get(684);
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcStarsqlstringE+=StringPool.Get(2303) + loVelmera.gaSubbranchcode[i] + StringPool.Get(684);
                                    }
                                    else
                                    {
                                        // This branch is reached only when gnRelationshipfilter is
                                        // 1. The outer test guaranteed that one of the eight flags
                                        // is 1, and the seven tested above were not.
                                        lcStarsqlstringE+=StringPool.Get(2354) + loVelmera.gaSubbranchcode[i] + StringPool.Get(684);
                                    }
                                    // The same separator-or-close logic as the first loop, applied
                                    // to the single string E.
                                    if (i+1<=loVelmera.gaSubbranchcode.Length-1)
                                    {
                                        if (loVelmera.gaSubbranchcode[i+1].Trim()!=string.Empty)
                                            lcStarsqlstringE+=StringPool.Get(1466);
                                        else
                                        {
                                            // A blank next code ends E early. Later slots in
                                            // gaSubbranchcode are ignored.
                                            lcStarsqlstringE+=StringPool.Get(1475);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcStarsqlstringE+=StringPool.Get(1475);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-branch case: each piece gets its own prefix, then
                            // gcBranchcode, then the closer 684, with no opener and no separator.
                            // E stays empty here, so only pieces A to D, F and G restrict the
                            // query.
                            lcStarsqlstringA=StringPool.Get(291425) + loVelmera.gcBranchcode + StringPool.Get(684);
                            lcStarsqlstringB=StringPool.Get(2409) + loVelmera.gcBranchcode + StringPool.Get(684);
                            lcStarsqlstringC=StringPool.Get(648892) + loVelmera.gcBranchcode + StringPool.Get(684);
                            lcStarsqlstringD=StringPool.Get(2448) + loVelmera.gcBranchcode + StringPool.Get(684);
                            lcStarsqlstringF=StringPool.Get(364687) + loVelmera.gcBranchcode + StringPool.Get(684);
                            lcStarsqlstringG=StringPool.Get(364799) + loVelmera.gcBranchcode + StringPool.Get(684);
                        }
                    }
                }

                // The table is created before the query is built, but it is returned only after
                // Fill succeeds. On any failure the caller gets null instead.
                loDatatable=new DataTable();

                // Seven client-filter variants, each used by its own query sections, so one input
                // is rendered seven different ways. All of them stay empty when the caller gives
                // no client filter, no client range, no scrip filter and no scrip range.
                string lcClient = string.Empty;
                string lcClientnew = string.Empty;
                string lcClientannexure = string.Empty;
                string lcClientM = string.Empty;
                string lcClienddpm = string.Empty;
                string lcClientD = string.Empty;
                string lcClientrmsdpm = string.Empty;
                // For a non-empty tcClientfilter, Inputstringsplitter is called once per variant,
                // with selectors 1, 2, 9, 10, 11, 8 and 21. Each result is wrapped in the opener
                // 1391 and the closer 1475.
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    // Selector 1 feeds lcClient, which is later paired with the altered form of
                    // branch piece F.
                    lcClient=StringPool.Get(1391) + loVelmera.Inputstringsplitter(tcClientfilter,1) + StringPool.Get(1475);
                    lcClientnew=StringPool.Get(1391) + loVelmera.Inputstringsplitter(tcClientfilter,2) + StringPool.Get(1475);
                    lcClientM=StringPool.Get(1391) + loVelmera.Inputstringsplitter(tcClientfilter,9) + StringPool.Get(1475);
                    lcClientD=StringPool.Get(1391) + loVelmera.Inputstringsplitter(tcClientfilter,10) + StringPool.Get(1475);
                    lcClienddpm=StringPool.Get(1391) + loVelmera.Inputstringsplitter(tcClientfilter,11) + StringPool.Get(1475);
                    lcClientrmsdpm=StringPool.Get(1391) + loVelmera.Inputstringsplitter(tcClientfilter,8) + StringPool.Get(1475);
                    // Selector 21 feeds the annexure variant. It is used right after the firm
                    // number in two sections, with no branch piece attached.
                    lcClientannexure=StringPool.Get(1391) + loVelmera.Inputstringsplitter(tcClientfilter,21) + StringPool.Get(1475);
                }

                // A client range is added only when both the start code and the end code are
                // non-empty; if only one is given, no range is added. The range is appended after
                // any split filter built above.
                if (!string.IsNullOrEmpty(tcStartclientcode))
                {
                    if (!string.IsNullOrEmpty(tcEndclientcode))
                    {
                        // Doubling single quotes stops an apostrophe in a code from ending the SQL
                        // string literal it is placed in. For example, O'K becomes O''K.
                        string lcStartclient = tcStartclientcode.Replace("'", "''");
                        string lcEndclient = tcEndclientcode.Replace("'", "''");
                        // Each variant gets its own pair of fragments around the start and end
                        // codes, followed by the shared terminator 6818.
                        lcClient+=StringPool.Get(648935) + lcStartclient + StringPool.Get(648982) + lcEndclient + StringPool.Get(6818);
                        lcClientnew+=StringPool.Get(649029) + lcStartclient + StringPool.Get(649080) + lcEndclient + StringPool.Get(6818);
                        lcClientM+=StringPool.Get(649131) + lcStartclient + StringPool.Get(649178) + lcEndclient + StringPool.Get(6818);
                        lcClientD+=StringPool.Get(649225) + lcStartclient + StringPool.Get(649272) + lcEndclient + StringPool.Get(6818);
                        lcClienddpm+=StringPool.Get(649319) + lcStartclient + StringPool.Get(649370) + lcEndclient + StringPool.Get(6818);
                        lcClientrmsdpm+=StringPool.Get(649421) + lcStartclient + StringPool.Get(649480) + lcEndclient + StringPool.Get(6818);
                        lcClientannexure+=StringPool.Get(649539) + lcStartclient + StringPool.Get(649592) + lcEndclient + StringPool.Get(6818);
                    }
                }

                // The scrip filter is appended to all seven client variants. Each section
                // therefore picks up both the client and the scrip restrictions from a single
                // string.
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    // Quotes are doubled before the Replace calls below, so the replacement
                    // fragments go in unchanged. The reassigned parameter affects only this
                    // method.
                    tcScripfilter = tcScripfilter.Replace("'", "''");
                    // Every occurrence of fragment 6772 inside the filter is replaced by a
                    // variant-specific joiner, which gives each section its own form of a
                    // multi-value filter. A value that contains no 6772 goes in as a single item
                    // between the prefix and the terminator 6818.
                    lcClient+=StringPool.Get(365864) + tcScripfilter.Replace(StringPool.Get(6772),StringPool.Get(365909)) + StringPool.Get(6818);
                    lcClientnew+=StringPool.Get(366076) + tcScripfilter.Replace(StringPool.Get(6772),StringPool.Get(366125)) + StringPool.Get(6818);
                    lcClientM+=StringPool.Get(649645) + tcScripfilter.Replace(StringPool.Get(6772),StringPool.Get(649692)) + StringPool.Get(6818);
                    lcClientD+=StringPool.Get(649735) + tcScripfilter.Replace(StringPool.Get(6772),StringPool.Get(649782)) + StringPool.Get(6818);
                    lcClienddpm+=StringPool.Get(649825) + tcScripfilter.Replace(StringPool.Get(6772),StringPool.Get(649876)) + StringPool.Get(6818);
                    lcClientrmsdpm+=StringPool.Get(649923) + tcScripfilter.Replace(StringPool.Get(6772),StringPool.Get(649982)) + StringPool.Get(6818);
                    lcClientannexure+=StringPool.Get(650037) + tcScripfilter.Replace(StringPool.Get(6772),StringPool.Get(650094)) + StringPool.Get(6818);
                }

                // The scrip range follows the same rules as the client range: both ends must be
                // non-empty, quotes are doubled, and each variant gets its own pair of fragments.
                if (!string.IsNullOrEmpty(tcStartscripcode))
                {
                    if (!string.IsNullOrEmpty(tcEndscripcode))
                    {
                        string lcStartscrip = tcStartscripcode.Replace("'", "''");
                        string lcEndscrip = tcEndscripcode.Replace("'", "''");
                        lcClient+=StringPool.Get(650147) + lcStartscrip + StringPool.Get(650194) + lcEndscrip + StringPool.Get(6818);
                        lcClientnew+=StringPool.Get(650241) + lcStartscrip + StringPool.Get(650292) + lcEndscrip + StringPool.Get(6818);
                        lcClientM+=StringPool.Get(650343) + lcStartscrip + StringPool.Get(650390) + lcEndscrip + StringPool.Get(6818);
                        lcClientD+=StringPool.Get(650437) + lcStartscrip + StringPool.Get(650484) + lcEndscrip + StringPool.Get(6818);
                        lcClienddpm+=StringPool.Get(650531) + lcStartscrip + StringPool.Get(650582) + lcEndscrip + StringPool.Get(6818);
                        lcClientrmsdpm+=StringPool.Get(650633) + lcStartscrip + StringPool.Get(650692) + lcEndscrip + StringPool.Get(6818);
                        lcClientannexure+=StringPool.Get(650751) + lcStartscrip + StringPool.Get(650808) + lcEndscrip + StringPool.Get(6818);
                    }
                }

                // From here the statement is appended piece by piece in a fixed order. The
                // sequence of fragments is the statement text, so reordering, dropping or
                // repeating a line changes the SQL that is sent.
                lcSqlstring+=StringPool.Get(650865);
                lcSqlstring+=StringPool.Get(650892);
                lcSqlstring+=StringPool.Get(650987);
                lcSqlstring+=StringPool.Get(651086);
                lcSqlstring+=StringPool.Get(651189);
                lcSqlstring+=StringPool.Get(651294);
                // The firm number is inserted as given and closed with 684, and the annexure
                // client variant follows directly after it.
                lcSqlstring+=StringPool.Get(651351) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClientannexure;
                // Every date in the statement is formatted with pooled pattern 7132 and closed
                // with 214986, so all date literals share one format. Start-date and end-date
                // lines come in pairs throughout.
                lcSqlstring+=StringPool.Get(651430) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(651523) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(651616);
                lcSqlstring+=StringPool.Get(651647);
                lcSqlstring+=StringPool.Get(651710);
                lcSqlstring+=StringPool.Get(651779);
                lcSqlstring+=StringPool.Get(651804);
                lcSqlstring+=StringPool.Get(651895);
                lcSqlstring+=StringPool.Get(381625);
                lcSqlstring+=StringPool.Get(652010);
                lcSqlstring+=StringPool.Get(652117);
                lcSqlstring+=StringPool.Get(381907);
                lcSqlstring+=StringPool.Get(145685);
                lcSqlstring+=StringPool.Get(652200);
                lcSqlstring+=StringPool.Get(381625);
                lcSqlstring+=StringPool.Get(652010);
                lcSqlstring+=StringPool.Get(652273);
                lcSqlstring+=StringPool.Get(381907);
                lcSqlstring+=StringPool.Get(145685);
                lcSqlstring+=StringPool.Get(652390);
                lcSqlstring+=StringPool.Get(652463);
                // The firm number again. The next line pairs branch piece B with the M client
                // variant, with fragment 6724 written on each side of B.
                lcSqlstring+=StringPool.Get(652512) + loVelmera.gcFirmnumber + StringPool.Get(684);
                lcSqlstring+=StringPool.Get(6724) + lcStarsqlstringB + StringPool.Get(6724) + lcClientM;
                lcSqlstring+=StringPool.Get(652587);
                // Start and end dates for this section use the same format and closer as the first
                // section.
                lcSqlstring+=StringPool.Get(652666) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(652755) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(652844);
                lcSqlstring+=StringPool.Get(652911);
                lcSqlstring+=StringPool.Get(653008);
                lcSqlstring+=StringPool.Get(653039);
                lcSqlstring+=StringPool.Get(653128);
                lcSqlstring+=StringPool.Get(382992);
                lcSqlstring+=StringPool.Get(653243);
                lcSqlstring+=StringPool.Get(653348);
                lcSqlstring+=StringPool.Get(257750);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(653429);
                lcSqlstring+=StringPool.Get(382992);
                lcSqlstring+=StringPool.Get(653243);
                lcSqlstring+=StringPool.Get(653502);
                lcSqlstring+=StringPool.Get(257750);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(653617);
                lcSqlstring+=StringPool.Get(382992);
                lcSqlstring+=StringPool.Get(653694);
                lcSqlstring+=StringPool.Get(653348);
                lcSqlstring+=StringPool.Get(257750);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(653801);
                lcSqlstring+=StringPool.Get(382992);
                lcSqlstring+=StringPool.Get(653694);
                lcSqlstring+=StringPool.Get(653502);
                lcSqlstring+=StringPool.Get(257750);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(653876);
                lcSqlstring+=StringPool.Get(653955);
                // Again combines the firm number, client variant M and branch piece B, this time
                // with M first and B after the 6724 fragment.
                lcSqlstring+=StringPool.Get(654002) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClientM + StringPool.Get(6724) + lcStarsqlstringB;
                lcSqlstring+=StringPool.Get(654075) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(654160) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(654245);
                lcSqlstring+=StringPool.Get(654320);
                lcSqlstring+=StringPool.Get(654460);
                lcSqlstring+=StringPool.Get(654537);
                lcSqlstring+=StringPool.Get(654614);
                lcSqlstring+=StringPool.Get(654691);
                lcSqlstring+=StringPool.Get(654768);
                lcSqlstring+=StringPool.Get(654847);
                lcSqlstring+=StringPool.Get(654924);
                lcSqlstring+=StringPool.Get(655001);
                lcSqlstring+=StringPool.Get(655078);
                lcSqlstring+=StringPool.Get(655155);
                lcSqlstring+=StringPool.Get(654924);
                lcSqlstring+=StringPool.Get(655232);
                lcSqlstring+=StringPool.Get(655309);
                lcSqlstring+=StringPool.Get(655340);
                lcSqlstring+=StringPool.Get(655397);
                lcSqlstring+=StringPool.Get(263534);
                lcSqlstring+=StringPool.Get(655478);
                lcSqlstring+=StringPool.Get(655565);
                lcSqlstring+=StringPool.Get(655680);
                lcSqlstring+=StringPool.Get(655775);
                lcSqlstring+=StringPool.Get(655909);
                lcSqlstring+=StringPool.Get(655970);
                lcSqlstring+=StringPool.Get(656035);
                // Branch piece F is used here with fragment 364850 replaced by 365133, and it
                // follows lcClient. Two other sections use this altered form, while the two
                // sections that use lcClientnew take F unchanged.
                lcSqlstring+=StringPool.Get(656082) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClient + StringPool.Get(6724) + lcStarsqlstringF.Replace(StringPool.Get(364850), StringPool.Get(365133));
                lcSqlstring+=StringPool.Get(656155) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(656240) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(656325);
                lcSqlstring+=StringPool.Get(656400);
                lcSqlstring+=StringPool.Get(656501);
                lcSqlstring+=StringPool.Get(655309);
                lcSqlstring+=StringPool.Get(656572);
                lcSqlstring+=StringPool.Get(656629);
                lcSqlstring+=StringPool.Get(614787);
                lcSqlstring+=StringPool.Get(656710);
                lcSqlstring+=StringPool.Get(656729);
                lcSqlstring+=StringPool.Get(656822);
                lcSqlstring+=StringPool.Get(656911);
                lcSqlstring+=StringPool.Get(657006);
                lcSqlstring+=StringPool.Get(657109);
                lcSqlstring+=StringPool.Get(657208);
                lcSqlstring+=StringPool.Get(657313);
                lcSqlstring+=StringPool.Get(657366);
                lcSqlstring+=StringPool.Get(657407);
                lcSqlstring+=StringPool.Get(657482);
                lcSqlstring+=StringPool.Get(657557);
                lcSqlstring+=StringPool.Get(657588);
                lcSqlstring+=StringPool.Get(657677);
                lcSqlstring+=StringPool.Get(382992);
                lcSqlstring+=StringPool.Get(657792);
                lcSqlstring+=StringPool.Get(657897);
                lcSqlstring+=StringPool.Get(257750);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(657978);
                lcSqlstring+=StringPool.Get(382992);
                lcSqlstring+=StringPool.Get(657792);
                lcSqlstring+=StringPool.Get(658053);
                lcSqlstring+=StringPool.Get(257750);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(658168);
                lcSqlstring+=StringPool.Get(382992);
                lcSqlstring+=StringPool.Get(658247);
                lcSqlstring+=StringPool.Get(657897);
                lcSqlstring+=StringPool.Get(257750);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(658354);
                lcSqlstring+=StringPool.Get(382992);
                lcSqlstring+=StringPool.Get(658247);
                lcSqlstring+=StringPool.Get(658053);
                lcSqlstring+=StringPool.Get(257750);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(658431);
                lcSqlstring+=StringPool.Get(658512);
                // Client variant D is paired with branch piece D, and the same pairing appears
                // again in a later section.
                lcSqlstring+=StringPool.Get(658559) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClientD + StringPool.Get(6724) + lcStarsqlstringD;
                lcSqlstring+=StringPool.Get(658632) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(658717) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(658802);
                lcSqlstring+=StringPool.Get(658942);
                lcSqlstring+=StringPool.Get(659017);
                lcSqlstring+=StringPool.Get(659094);
                lcSqlstring+=StringPool.Get(659171);
                lcSqlstring+=StringPool.Get(659248);
                lcSqlstring+=StringPool.Get(659325);
                lcSqlstring+=StringPool.Get(659404);
                lcSqlstring+=StringPool.Get(659481);
                lcSqlstring+=StringPool.Get(659558);
                lcSqlstring+=StringPool.Get(659639);
                lcSqlstring+=StringPool.Get(659702);
                lcSqlstring+=StringPool.Get(93875);
                lcSqlstring+=StringPool.Get(655478);
                lcSqlstring+=StringPool.Get(655565);
                lcSqlstring+=StringPool.Get(659789);
                lcSqlstring+=StringPool.Get(659886);
                lcSqlstring+=StringPool.Get(660022);
                lcSqlstring+=StringPool.Get(660085);
                lcSqlstring+=StringPool.Get(660152);
                // Repeats the firm, lcClient and altered-F line, and the two date lines, from the
                // earlier section word for word.
                lcSqlstring+=StringPool.Get(656082) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClient + StringPool.Get(6724) + lcStarsqlstringF.Replace(StringPool.Get(364850), StringPool.Get(365133));
                lcSqlstring+=StringPool.Get(656155) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(656240) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(660199);
                lcSqlstring+=StringPool.Get(656400);
                lcSqlstring+=StringPool.Get(656501);
                lcSqlstring+=StringPool.Get(660274);
                lcSqlstring+=StringPool.Get(660337);
                lcSqlstring+=StringPool.Get(660424);
                lcSqlstring+=StringPool.Get(660437);
                lcSqlstring+=StringPool.Get(660456);
                lcSqlstring+=StringPool.Get(660549);
                lcSqlstring+=StringPool.Get(660638);
                lcSqlstring+=StringPool.Get(660737);
                lcSqlstring+=StringPool.Get(660844);
                lcSqlstring+=StringPool.Get(660947);
                lcSqlstring+=StringPool.Get(661056);
                lcSqlstring+=StringPool.Get(657366);
                lcSqlstring+=StringPool.Get(661109);
                lcSqlstring+=StringPool.Get(661184);
                lcSqlstring+=StringPool.Get(661259);
                lcSqlstring+=StringPool.Get(661282);
                lcSqlstring+=StringPool.Get(661381);
                lcSqlstring+=StringPool.Get(661480);
                lcSqlstring+=StringPool.Get(661587);
                lcSqlstring+=StringPool.Get(661741);
                // The firm fragment 661814 is closed here. On the next line the rmsdpm client
                // variant and branch piece G are joined directly, with no 6724 between them.
                lcSqlstring+=StringPool.Get(661814) + loVelmera.gcFirmnumber + StringPool.Get(684);
                // Branch piece G is used in this section only.
                lcSqlstring+=lcClientrmsdpm + lcStarsqlstringG;
                lcSqlstring+=StringPool.Get(661903) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(662000) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(662097);
                lcSqlstring+=StringPool.Get(662299);
                lcSqlstring+=StringPool.Get(662376);
                lcSqlstring+=StringPool.Get(662457);
                lcSqlstring+=StringPool.Get(662476);
                lcSqlstring+=StringPool.Get(662567);
                lcSqlstring+=StringPool.Get(662725);
                lcSqlstring+=StringPool.Get(662768);
                lcSqlstring+=StringPool.Get(453354);
                lcSqlstring+=StringPool.Get(411738);
                lcSqlstring+=StringPool.Get(412223);
                lcSqlstring+=StringPool.Get(662867);
                lcSqlstring+=StringPool.Get(662725);
                lcSqlstring+=StringPool.Get(662768);
                lcSqlstring+=StringPool.Get(662942);
                lcSqlstring+=StringPool.Get(411738);
                lcSqlstring+=StringPool.Get(412223);
                lcSqlstring+=StringPool.Get(663063);
                lcSqlstring+=StringPool.Get(662725);
                lcSqlstring+=StringPool.Get(663142);
                lcSqlstring+=StringPool.Get(453354);
                lcSqlstring+=StringPool.Get(411738);
                lcSqlstring+=StringPool.Get(412223);
                lcSqlstring+=StringPool.Get(663241);
                lcSqlstring+=StringPool.Get(662725);
                lcSqlstring+=StringPool.Get(663142);
                lcSqlstring+=StringPool.Get(662942);
                lcSqlstring+=StringPool.Get(411738);
                lcSqlstring+=StringPool.Get(412223);
                lcSqlstring+=StringPool.Get(663318);
                lcSqlstring+=StringPool.Get(663397);
                // lcClientnew takes branch piece F without the fragment replacement used in the
                // lcClient sections.
                lcSqlstring+=StringPool.Get(663484) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClientnew + StringPool.Get(6724) + lcStarsqlstringF;
                lcSqlstring+=StringPool.Get(663561);
                lcSqlstring+=StringPool.Get(663640);
                lcSqlstring+=StringPool.Get(663763);
                lcSqlstring+=StringPool.Get(663840);
                lcSqlstring+=StringPool.Get(663953);
                // The dates for this section are written only after five further fixed fragments,
                // not directly after the firm line.
                lcSqlstring+=StringPool.Get(664060) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(664147) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(664234);
                lcSqlstring+=StringPool.Get(664263);
                lcSqlstring+=StringPool.Get(664322);
                lcSqlstring+=StringPool.Get(664452);
                lcSqlstring+=StringPool.Get(662476);
                lcSqlstring+=StringPool.Get(664473);
                lcSqlstring+=StringPool.Get(453173);
                lcSqlstring+=StringPool.Get(664633);
                lcSqlstring+=StringPool.Get(664740);
                lcSqlstring+=StringPool.Get(664801);
                lcSqlstring+=StringPool.Get(664926);
                lcSqlstring+=StringPool.Get(665003);
                lcSqlstring+=StringPool.Get(665149);
                lcSqlstring+=StringPool.Get(665240);
                lcSqlstring+=StringPool.Get(665392);
                lcSqlstring+=StringPool.Get(665528);
                lcSqlstring+=StringPool.Get(665710);
                lcSqlstring+=StringPool.Get(665823);
                lcSqlstring+=StringPool.Get(666003);
                lcSqlstring+=StringPool.Get(666151);
                lcSqlstring+=StringPool.Get(578831);
                lcSqlstring+=StringPool.Get(666240);
                lcSqlstring+=StringPool.Get(666359);
                lcSqlstring+=StringPool.Get(666577);
                lcSqlstring+=StringPool.Get(666650);
                lcSqlstring+=StringPool.Get(664926);
                lcSqlstring+=StringPool.Get(665003);
                lcSqlstring+=StringPool.Get(666775);
                lcSqlstring+=StringPool.Get(665240);
                lcSqlstring+=StringPool.Get(665392);
                lcSqlstring+=StringPool.Get(522476);
                lcSqlstring+=StringPool.Get(237665);
                lcSqlstring+=StringPool.Get(665392);
                lcSqlstring+=StringPool.Get(522767);
                lcSqlstring+=StringPool.Get(666868);
                lcSqlstring+=StringPool.Get(578831);
                lcSqlstring+=StringPool.Get(666240);
                lcSqlstring+=StringPool.Get(666359);
                lcSqlstring+=StringPool.Get(666577);
                lcSqlstring+=StringPool.Get(481805);
                lcSqlstring+=StringPool.Get(541755);
                lcSqlstring+=StringPool.Get(666959);
                lcSqlstring+=StringPool.Get(667016);
                lcSqlstring+=StringPool.Get(667073);
                lcSqlstring+=StringPool.Get(667241);
                lcSqlstring+=StringPool.Get(667525);
                lcSqlstring+=StringPool.Get(667803);
                lcSqlstring+=StringPool.Get(668017);
                lcSqlstring+=StringPool.Get(668285);
                lcSqlstring+=StringPool.Get(668461);
                lcSqlstring+=StringPool.Get(668707);
                lcSqlstring+=StringPool.Get(668875);
                lcSqlstring+=StringPool.Get(669059);
                lcSqlstring+=StringPool.Get(669297);
                lcSqlstring+=StringPool.Get(669473);
                lcSqlstring+=StringPool.Get(669679);
                lcSqlstring+=StringPool.Get(669967);
                lcSqlstring+=StringPool.Get(670189);
                lcSqlstring+=StringPool.Get(670481);
                lcSqlstring+=StringPool.Get(670679);
                lcSqlstring+=StringPool.Get(670963);
                lcSqlstring+=StringPool.Get(671048);
                lcSqlstring+=StringPool.Get(671228);
                // Second lcClientnew section, again with unmodified F, followed by its own start
                // and end dates.
                lcSqlstring+=StringPool.Get(671341) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClientnew + StringPool.Get(6724) + lcStarsqlstringF;
                lcSqlstring+=StringPool.Get(671408) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(671485) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(671562);
                lcSqlstring+=StringPool.Get(671665);
                // A lone end-date clause with no matching start date, formatted like the others.
                lcSqlstring+=StringPool.Get(671760) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(671841);
                lcSqlstring+=StringPool.Get(671904);
                lcSqlstring+=StringPool.Get(672038);
                lcSqlstring+=StringPool.Get(672059);
                lcSqlstring+=StringPool.Get(672144);
                lcSqlstring+=StringPool.Get(121477);
                lcSqlstring+=StringPool.Get(672231);
                lcSqlstring+=StringPool.Get(121741);
                lcSqlstring+=StringPool.Get(672322);
                lcSqlstring+=StringPool.Get(80838);
                lcSqlstring+=StringPool.Get(672413);
                lcSqlstring+=StringPool.Get(672543);
                lcSqlstring+=StringPool.Get(672691);
                lcSqlstring+=StringPool.Get(672758);
                lcSqlstring+=StringPool.Get(81258);
                lcSqlstring+=StringPool.Get(672849);
                lcSqlstring+=StringPool.Get(80838);
                lcSqlstring+=StringPool.Get(672940);
                lcSqlstring+=StringPool.Get(673094);
                lcSqlstring+=StringPool.Get(81110);
                lcSqlstring+=StringPool.Get(673246);
                lcSqlstring+=StringPool.Get(81258);
                lcSqlstring+=StringPool.Get(673349);
                lcSqlstring+=StringPool.Get(673424);
                lcSqlstring+=StringPool.Get(673473);
                lcSqlstring+=StringPool.Get(383268);
                lcSqlstring+=StringPool.Get(673566);
                lcSqlstring+=StringPool.Get(93262);
                lcSqlstring+=StringPool.Get(673659);
                lcSqlstring+=StringPool.Get(673793);
                lcSqlstring+=StringPool.Get(93540);
                lcSqlstring+=StringPool.Get(673945);
                lcSqlstring+=StringPool.Get(93692);
                lcSqlstring+=StringPool.Get(674040);
                lcSqlstring+=StringPool.Get(93262);
                lcSqlstring+=StringPool.Get(674133);
                lcSqlstring+=StringPool.Get(674289);
                lcSqlstring+=StringPool.Get(93540);
                lcSqlstring+=StringPool.Get(674443);
                lcSqlstring+=StringPool.Get(430823);
                lcSqlstring+=StringPool.Get(674548);
                lcSqlstring+=StringPool.Get(674655);
                lcSqlstring+=StringPool.Get(674752);
                lcSqlstring+=StringPool.Get(674853);
                lcSqlstring+=StringPool.Get(674950);
                lcSqlstring+=StringPool.Get(675043);
                lcSqlstring+=StringPool.Get(675140);
                lcSqlstring+=StringPool.Get(675233);
                lcSqlstring+=StringPool.Get(675391);
                lcSqlstring+=StringPool.Get(675541);
                lcSqlstring+=StringPool.Get(675713);
                lcSqlstring+=StringPool.Get(675391);
                lcSqlstring+=StringPool.Get(675867);
                lcSqlstring+=StringPool.Get(676015);
                lcSqlstring+=StringPool.Get(676165);
                lcSqlstring+=StringPool.Get(676313);
                lcSqlstring+=StringPool.Get(676469);
                lcSqlstring+=StringPool.Get(676671);
                lcSqlstring+=StringPool.Get(675391);
                lcSqlstring+=StringPool.Get(675867);
                lcSqlstring+=StringPool.Get(676798);
                lcSqlstring+=StringPool.Get(676946);
                lcSqlstring+=StringPool.Get(677092);
                lcSqlstring+=StringPool.Get(677246);
                lcSqlstring+=StringPool.Get(677446);
                lcSqlstring+=StringPool.Get(675391);
                lcSqlstring+=StringPool.Get(675867);
                lcSqlstring+=StringPool.Get(676798);
                lcSqlstring+=StringPool.Get(676946);
                lcSqlstring+=StringPool.Get(677092);
                lcSqlstring+=StringPool.Get(677573);
                lcSqlstring+=StringPool.Get(676671);
                lcSqlstring+=StringPool.Get(675391);
                lcSqlstring+=StringPool.Get(677775);
                lcSqlstring+=StringPool.Get(677446);
                lcSqlstring+=StringPool.Get(677963);
                lcSqlstring+=StringPool.Get(678113);
                lcSqlstring+=StringPool.Get(678301);
                lcSqlstring+=StringPool.Get(678416);
                lcSqlstring+=StringPool.Get(678558);
                lcSqlstring+=StringPool.Get(678673);
                lcSqlstring+=StringPool.Get(678784);
                lcSqlstring+=StringPool.Get(678909);
                lcSqlstring+=StringPool.Get(679034);
                // Client variant M and branch piece B are joined directly here, without the 6724
                // fragment the earlier B sections place between them.
                lcSqlstring+=StringPool.Get(679107) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClientM + lcStarsqlstringB;
                lcSqlstring+=StringPool.Get(679208);
                lcSqlstring+=StringPool.Get(679311);
                lcSqlstring+=StringPool.Get(679477);
                lcSqlstring+=StringPool.Get(679590) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(679701) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(679812);
                lcSqlstring+=StringPool.Get(679869);
                lcSqlstring+=StringPool.Get(679952);
                lcSqlstring+=StringPool.Get(680061);
                lcSqlstring+=StringPool.Get(680144);
                lcSqlstring+=StringPool.Get(680225);
                lcSqlstring+=StringPool.Get(680314);
                lcSqlstring+=StringPool.Get(680377);
                lcSqlstring+=StringPool.Get(680486);
                lcSqlstring+=StringPool.Get(680626);
                lcSqlstring+=StringPool.Get(680739);
                lcSqlstring+=StringPool.Get(680848);
                lcSqlstring+=StringPool.Get(680971);
                lcSqlstring+=StringPool.Get(681090);
                // Third use of the altered F form, again attached to lcClient.
                lcSqlstring+=StringPool.Get(681163) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClient + lcStarsqlstringF.Replace(StringPool.Get(364850), StringPool.Get(365133));
                lcSqlstring+=StringPool.Get(681264);
                lcSqlstring+=StringPool.Get(681391) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(681502) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(681613);
                lcSqlstring+=StringPool.Get(681710);
                lcSqlstring+=StringPool.Get(681799);
                lcSqlstring+=StringPool.Get(681914);
                lcSqlstring+=StringPool.Get(682003);
                lcSqlstring+=StringPool.Get(682090);
                lcSqlstring+=StringPool.Get(680314);
                lcSqlstring+=StringPool.Get(682185);
                lcSqlstring+=StringPool.Get(682294);
                lcSqlstring+=StringPool.Get(682434);
                lcSqlstring+=StringPool.Get(682547);
                lcSqlstring+=StringPool.Get(682656);
                lcSqlstring+=StringPool.Get(682779);
                lcSqlstring+=StringPool.Get(682898);
                // Second section that pairs client variant D with branch piece D, this time with
                // no 6724 between them.
                lcSqlstring+=StringPool.Get(682971) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClientD + lcStarsqlstringD;
                lcSqlstring+=StringPool.Get(683072);
                lcSqlstring+=StringPool.Get(683179);
                lcSqlstring+=StringPool.Get(683292);
                lcSqlstring+=StringPool.Get(683458) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(683569) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(683680);
                lcSqlstring+=StringPool.Get(683769);
                lcSqlstring+=StringPool.Get(683884);
                lcSqlstring+=StringPool.Get(683973);
                lcSqlstring+=StringPool.Get(684060);
                lcSqlstring+=StringPool.Get(684155);
                lcSqlstring+=StringPool.Get(684214);
                lcSqlstring+=StringPool.Get(684331);
                lcSqlstring+=StringPool.Get(684475);
                lcSqlstring+=StringPool.Get(684592);
                lcSqlstring+=StringPool.Get(684705);
                lcSqlstring+=StringPool.Get(684832);
                lcSqlstring+=StringPool.Get(684959);
                lcSqlstring+=StringPool.Get(685040) + loVelmera.gcFirmnumber + StringPool.Get(684);
                // Client variant lcClienddpm is the only one paired with branch piece C, and C is
                // used in no other section.
                lcSqlstring+=StringPool.Get(685145) + lcClienddpm + lcStarsqlstringC;
                lcSqlstring+=StringPool.Get(685160);
                lcSqlstring+=StringPool.Get(685277) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(685392) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(685507);
                lcSqlstring+=StringPool.Get(685721);
                lcSqlstring+=StringPool.Get(679812);
                lcSqlstring+=StringPool.Get(685931);
                lcSqlstring+=StringPool.Get(686018);
                lcSqlstring+=StringPool.Get(686131);
                lcSqlstring+=StringPool.Get(686218);
                lcSqlstring+=StringPool.Get(686303);
                lcSqlstring+=StringPool.Get(684155);
                lcSqlstring+=StringPool.Get(686396);
                lcSqlstring+=StringPool.Get(686515);
                lcSqlstring+=StringPool.Get(686638);
                lcSqlstring+=StringPool.Get(686761);
                lcSqlstring+=StringPool.Get(686850);
                lcSqlstring+=StringPool.Get(686982);
                lcSqlstring+=StringPool.Get(687186);
                // The annexure client variant appears again, directly after the firm number and
                // with no branch piece, like the first section.
                lcSqlstring+=StringPool.Get(687271) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcClientannexure;
                lcSqlstring+=StringPool.Get(687378) + tdStartdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(687499) + tdEnddate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                lcSqlstring+=StringPool.Get(687620);
                lcSqlstring+=StringPool.Get(687715);
                lcSqlstring+=StringPool.Get(687814);
                lcSqlstring+=StringPool.Get(687913);
                lcSqlstring+=StringPool.Get(687998);
                lcSqlstring+=StringPool.Get(688123);
                lcSqlstring+=StringPool.Get(688261);
                lcSqlstring+=StringPool.Get(688386);
                lcSqlstring+=StringPool.Get(688542);
                lcSqlstring+=StringPool.Get(688627);
                lcSqlstring+=StringPool.Get(688668);
                lcSqlstring+=StringPool.Get(688729);
                lcSqlstring+=StringPool.Get(688798);
                lcSqlstring+=StringPool.Get(688964);
                lcSqlstring+=StringPool.Get(689298);
                // tnAngleselection chooses the output shape. Values 1 and 3 take this block, and 3
                // first adds ten more fragments. Every other value, including 4, takes the else
                // block, where 4 adds one extra fragment. The same split on this value appears at
                // two more points further down, so a new value must be handled at all three.
                if (tnAngleselection == 1 || tnAngleselection == 3)
                {
                    if (tnAngleselection == 3)
                    {
                        // These ten fragments are added only for value 3, ahead of the block
                        // shared with value 1.
                        lcSqlstring+=StringPool.Get(689614);
                        lcSqlstring+=StringPool.Get(689705);
                        lcSqlstring+=StringPool.Get(689776);
                        lcSqlstring+=StringPool.Get(689847);
                        lcSqlstring+=StringPool.Get(689930);
                        lcSqlstring+=StringPool.Get(690005);
                        lcSqlstring+=StringPool.Get(690088);
                        lcSqlstring+=StringPool.Get(690175);
                        lcSqlstring+=StringPool.Get(690282);
                        lcSqlstring+=StringPool.Get(690373);
                    }
                    // The block shared by values 1 and 3.
                    lcSqlstring+=StringPool.Get(312973);
                    lcSqlstring+=StringPool.Get(690488);
                    lcSqlstring+=StringPool.Get(690896);
                    lcSqlstring+=StringPool.Get(691090);
                    lcSqlstring+=StringPool.Get(691424);
                    lcSqlstring+=StringPool.Get(691566);
                    lcSqlstring+=StringPool.Get(691902);
                    lcSqlstring+=StringPool.Get(692052);
                    lcSqlstring+=StringPool.Get(692382);
                    lcSqlstring+=StringPool.Get(692514);
                    lcSqlstring+=StringPool.Get(692844);
                    lcSqlstring+=StringPool.Get(692976);
                }
                else
                {
                    // Covers 2, 4 and any other value, including 0 and negative numbers.
                    lcSqlstring+=StringPool.Get(693045);
                    if (tnAngleselection == 4)
                    {
                        // Extra fragment added only when the value is 4.
                        lcSqlstring+=StringPool.Get(693144);
                    }
                    lcSqlstring+=StringPool.Get(693229);
                    lcSqlstring+=StringPool.Get(693308);
                    lcSqlstring+=StringPool.Get(693387);
                    lcSqlstring+=StringPool.Get(693478);
                    lcSqlstring+=StringPool.Get(693561);
                    lcSqlstring+=StringPool.Get(693652);
                    lcSqlstring+=StringPool.Get(693747);
                    lcSqlstring+=StringPool.Get(693862);
                    lcSqlstring+=StringPool.Get(693961);
                }
                // Shared continuation that is appended whatever the angle value is.
                lcSqlstring+=StringPool.Get(694084);
                lcSqlstring+=StringPool.Get(694228);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(694431);
                lcSqlstring+=StringPool.Get(694593);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(694819);
                lcSqlstring+=StringPool.Get(694908);
                lcSqlstring+=StringPool.Get(695060);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(695224);
                lcSqlstring+=StringPool.Get(695390);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(695632);
                lcSqlstring+=StringPool.Get(695725);
                lcSqlstring+=StringPool.Get(695838);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(695959);
                lcSqlstring+=StringPool.Get(696068);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(696193);
                lcSqlstring+=StringPool.Get(696290);
                lcSqlstring+=StringPool.Get(696403);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(696524);
                lcSqlstring+=StringPool.Get(696647);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(696801);
                lcSqlstring+=StringPool.Get(696896);
                lcSqlstring+=StringPool.Get(697013);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(697138);
                lcSqlstring+=StringPool.Get(697249);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(697379);
                lcSqlstring+=StringPool.Get(697484);
                lcSqlstring+=StringPool.Get(697601);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(697726);
                lcSqlstring+=StringPool.Get(697837);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(697967);
                lcSqlstring+=StringPool.Get(698062);
                lcSqlstring+=StringPool.Get(698183);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(698313);
                lcSqlstring+=StringPool.Get(698426);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(698560);
                lcSqlstring+=StringPool.Get(698665);
                lcSqlstring+=StringPool.Get(698774);
                lcSqlstring+=StringPool.Get(698871);
                lcSqlstring+=StringPool.Get(698980);
                lcSqlstring+=StringPool.Get(699077);
                lcSqlstring+=StringPool.Get(699211);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(699347);
                lcSqlstring+=StringPool.Get(699505);
                lcSqlstring+=StringPool.Get(699721);
                lcSqlstring+=StringPool.Get(699788);
                lcSqlstring+=StringPool.Get(699859);
                lcSqlstring+=StringPool.Get(699952);
                lcSqlstring+=StringPool.Get(700086);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(700222);
                lcSqlstring+=StringPool.Get(700376);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(700592);
                lcSqlstring+=StringPool.Get(700687);
                lcSqlstring+=StringPool.Get(700796);
                lcSqlstring+=StringPool.Get(694372);
                lcSqlstring+=StringPool.Get(700913);
                lcSqlstring+=StringPool.Get(701020);
                lcSqlstring+=StringPool.Get(416399);
                lcSqlstring+=StringPool.Get(416464);
                lcSqlstring+=StringPool.Get(701141);
                lcSqlstring+=StringPool.Get(701240);
                lcSqlstring+=StringPool.Get(701315);
                lcSqlstring+=StringPool.Get(701388);
                lcSqlstring+=StringPool.Get(701509);
                lcSqlstring+=StringPool.Get(388694);
                lcSqlstring+=StringPool.Get(388773);
                lcSqlstring+=StringPool.Get(701645);
                lcSqlstring+=StringPool.Get(701754);
                lcSqlstring+=StringPool.Get(701930);
                lcSqlstring+=StringPool.Get(702078);
                lcSqlstring+=StringPool.Get(702177);
                lcSqlstring+=StringPool.Get(702274);
                lcSqlstring+=StringPool.Get(702420);
                lcSqlstring+=StringPool.Get(702580);
                lcSqlstring+=StringPool.Get(702683);
                lcSqlstring+=StringPool.Get(702790);
                lcSqlstring+=StringPool.Get(702891);
                lcSqlstring+=StringPool.Get(703012);
                lcSqlstring+=StringPool.Get(703164);
                lcSqlstring+=StringPool.Get(703448);
                lcSqlstring+=StringPool.Get(703642);
                lcSqlstring+=StringPool.Get(703896);
                lcSqlstring+=StringPool.Get(704050);
                lcSqlstring+=StringPool.Get(704288);
                lcSqlstring+=StringPool.Get(704432);
                lcSqlstring+=StringPool.Get(704670);
                lcSqlstring+=StringPool.Get(704711);
                lcSqlstring+=StringPool.Get(704780);
                lcSqlstring+=StringPool.Get(704891);
                lcSqlstring+=StringPool.Get(704998);
                lcSqlstring+=StringPool.Get(705067);
                lcSqlstring+=StringPool.Get(705229);
                lcSqlstring+=StringPool.Get(705389);
                lcSqlstring+=StringPool.Get(705458);
                lcSqlstring+=StringPool.Get(705650);
                lcSqlstring+=StringPool.Get(705834);
                lcSqlstring+=StringPool.Get(705903);
                lcSqlstring+=StringPool.Get(706129);
                lcSqlstring+=StringPool.Get(706345);
                lcSqlstring+=StringPool.Get(706414);
                lcSqlstring+=StringPool.Get(706670);
                lcSqlstring+=StringPool.Get(706910);
                lcSqlstring+=StringPool.Get(706979);
                lcSqlstring+=StringPool.Get(707261);
                lcSqlstring+=StringPool.Get(707533);
                lcSqlstring+=StringPool.Get(707602);
                lcSqlstring+=StringPool.Get(707914);
                // Second angle split. Value 1 adds the block keyed on firm number that starts with
                // 708214. Value 3 adds that block plus the block the else path always adds. Other
                // values add only that second block, and value 4 also adds a third block.
                if (tnAngleselection == 1 || tnAngleselection == 3)
                {
                    lcSqlstring+=StringPool.Get(708214);
                    lcSqlstring+=StringPool.Get(708293) + loVelmera.gcFirmnumber + StringPool.Get(684);
                    lcSqlstring+=StringPool.Get(708380);
                    if (tnAngleselection == 3)
                    {
                        lcSqlstring+=StringPool.Get(708732);
                        lcSqlstring+=StringPool.Get(708799) + loVelmera.gcFirmnumber + StringPool.Get(684);
                        lcSqlstring+=StringPool.Get(708884);
                    }
                }
                else
                {
                    // The same three fragments that value 3 appends inside the first branch, here
                    // added for every value other than 1 and 3.
                    lcSqlstring+=StringPool.Get(708732);
                    lcSqlstring+=StringPool.Get(708799) + loVelmera.gcFirmnumber + StringPool.Get(684);
                    lcSqlstring+=StringPool.Get(708884);
                    if (tnAngleselection == 4)
                    {
                        // Block added only for value 4, again keyed on the firm number.
                        lcSqlstring+=StringPool.Get(709224);
                        lcSqlstring+=StringPool.Get(709295) + loVelmera.gcFirmnumber + StringPool.Get(684);
                        lcSqlstring+=StringPool.Get(709374);
                    }
                }
                // When glEnablesecurity is set, a block keyed on firm number and user id is added
                // here, and one more fragment after the market-history part. Both depend on the
                // same flag, so they are added or left out together.
                if (loVelmera.glEnablesecurity)
                {
                    lcSqlstring+=StringPool.Get(709718);
                    lcSqlstring+=StringPool.Get(709837) + loVelmera.gcFirmnumber + StringPool.Get(684);
                    lcSqlstring+=StringPool.Get(709930) + loVelmera.gcUserid + StringPool.Get(684);
                    lcSqlstring+=StringPool.Get(710019);
                }
                lcSqlstring+=StringPool.Get(710371);
                lcSqlstring+=StringPool.Get(710519);
                lcSqlstring+=StringPool.Get(710905);
                lcSqlstring+=StringPool.Get(711030);
                lcSqlstring+=StringPool.Get(711093);
                lcSqlstring+=StringPool.Get(711253);
                lcSqlstring+=StringPool.Get(711437);
                lcSqlstring+=StringPool.Get(711601);
                lcSqlstring+=StringPool.Get(711765);
                lcSqlstring+=StringPool.Get(711963);
                // Branch piece A and extra filter E are applied here. Both are empty when the
                // branch test at the top did not pass, and E is always empty outside the
                // sub-branch case.
                lcSqlstring+=StringPool.Get(712111) + loVelmera.gcFirmnumber + StringPool.Get(684) + lcStarsqlstringA + lcStarsqlstringE;
                // The financial year comes from loVelmera, not from the date arguments.
                lcSqlstring+=StringPool.Get(111300) + loVelmera.gcFinancialyear + StringPool.Get(684);
                lcSqlstring+=StringPool.Get(712253);
                lcSqlstring+=StringPool.Get(712387);
                // A tnMarkethistory of 0 uses opening fragment 712442 and ignores tdMarketdate.
                // Any other value uses 712944 and adds a clause with tdMarketdate, formatted like
                // the other dates. The firm line and fragment 712624 are common to both branches.
                if (tnMarkethistory == 0)
                {
                    lcSqlstring+=StringPool.Get(712442);
                    lcSqlstring+=StringPool.Get(712533) + loVelmera.gcFirmnumber + StringPool.Get(684);
                    lcSqlstring+=StringPool.Get(712624);
                }
                else
                {
                    lcSqlstring+=StringPool.Get(712944);
                    lcSqlstring+=StringPool.Get(712533) + loVelmera.gcFirmnumber + StringPool.Get(684);
                    lcSqlstring+=StringPool.Get(712624);
                    lcSqlstring+=StringPool.Get(713049) + tdMarketdate.ToString(StringPool.Get(7132)) + StringPool.Get(214986);
                }
                if (loVelmera.glEnablesecurity)
                {
                    // The second fragment controlled by the security flag, matching the block
                    // added earlier.
                    lcSqlstring+=StringPool.Get(486358);
                }
                lcSqlstring+=StringPool.Get(161363);
                // Final angle split. Values 1 and 3 share the same closing sequence and differ
                // only in its first fragment. Other values take 715818, then 462256 only when the
                // value is 4, then 716084.
                if (tnAngleselection == 1 || tnAngleselection == 3)
                {
                    if (tnAngleselection == 1)
                        lcSqlstring+=StringPool.Get(713146);
                    else
                        lcSqlstring+=StringPool.Get(713424);
                    lcSqlstring+=StringPool.Get(225040);
                    lcSqlstring+=StringPool.Get(713473);
                    lcSqlstring+=StringPool.Get(713867);
                    lcSqlstring+=StringPool.Get(714047);
                    lcSqlstring+=StringPool.Get(714367);
                    lcSqlstring+=StringPool.Get(714494);
                    lcSqlstring+=StringPool.Get(714816);
                    lcSqlstring+=StringPool.Get(714952);
                    lcSqlstring+=StringPool.Get(715268);
                    lcSqlstring+=StringPool.Get(715385);
                    lcSqlstring+=StringPool.Get(715701);
                    lcSqlstring+=StringPool.Get(547633);
                }
                else
                {
                    lcSqlstring+=StringPool.Get(715818);
                    if (tnAngleselection == 4)
                    {
                        lcSqlstring+=StringPool.Get(462256);
                    }
                    lcSqlstring+=StringPool.Get(716084);
                }

                // The adapter is stored on loVelmera.moDataadapter, replacing whatever adapter an
                // earlier call left there. Because the connection is already open, Fill uses it as
                // it is and does not close it, which is why it is closed explicitly below.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage is overwritten with fragment 689 followed by the row
                // count; 42 rows, for example, give fragment 689 plus "42". Callers cannot treat
                // an empty message as the sign of success.
                loVelmera.gcErrormessage = StringPool.Get(689) + loDatatable.Rows.Count.ToString();

                // Closing the connection after each run means the next call fails its first check
                // unless the caller reopens it.
                if (loVelmera.gcConn.State==ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                return loDatatable;
            }
            catch (Exception e)
            {

                // Tries to recover a number from the stack trace for the error message. lnResult
                // stays 0 when pattern 696 is absent, or when its first match starts at position
                // 0.
                Match LnStackMatch = null;
                lnResult=0;
                if (Regex.IsMatch(e.StackTrace,StringPool.Get(696)))
                {
                    LnStackMatch = Regex.Match(e.StackTrace,StringPool.Get(696));
                    if (LnStackMatch.Index>0)
                    {
                        // Takes everything from six characters past the start of the last
                        // occurrence of fragment 707 to the end of the stack trace, and parses it
                        // as an integer.
                        lnResult= Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.LastIndexOf(StringPool.Get(707))+6));
                    }
                }

                // The message combines fragment 720, the exception text, a newline, the running
                // method's name found by reflection, fragment 786 and the recovered number.
                loVelmera.gcErrormessage = StringPool.Get(720) + e.Message + Environment.NewLine+ StringPool.Get(767) + System.Reflection.MethodBase.GetCurrentMethod().Name + StringPool.Get(786) + lnResult; 
                // The log entry receives the stack trace, the message, the firm number and
                // lcSqlstring. lcSqlstring holds only what was appended before the exception, and
                // is empty if the failure came during branch or filter preparation.
                loVelmera.WriteToErrorLog(StringPool.Get(716131), e.StackTrace, loVelmera.gcErrormessage,loVelmera.gcFirmnumber,StringPool.Get(6724),lcSqlstring);

                // Closes the connection if it is still open, so the failure path leaves it in the
                // same state as the success path.
                if (loVelmera.gcConn.State==ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // Null signals failure; the reason is in gcErrormessage.
                return null;
            }
        }
    }
}
