/*
 * Looks up a description for a script code in one of two DataTables, with every code, column name,
 * filter piece and fallback text fetched from StringTable by numeric ID. Four codes read a column
 * from the first row of the first table, and a fifth returns fixed text. Any other code is
 * searched for in the second table with a Select filter built from the code. A table of IDs then
 * maps the code to its fallback texts, and the row's description column supplies the result. On
 * any exception the error message is built, the error is logged and null is returned.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace Velmera
{
    public partial class branomex
    {

        /// <summary>
        /// Returns the description, an empty string when the code matches no known ID or no row is
        /// found, or null if anything throws (including a null code, which fails at Trim).
        /// </summary>
        public string getdescription(string tcScripcode, System.Data.DataTable toDbfalias, System.Data.DataTable toChgDbfalias)
        {
            string lcDescription;
            DataTable loAlias;
            int lnRow;
            long lnRecno;
            DataRow[] laFound;
            try
            {
                // The empty start value is what gets returned when no branch assigns a
                // description.
                lcDescription = "";
                lnRow = 0;
                loAlias = toDbfalias;
                // A row count of zero selects the fallback text instead of reading a row.
                lnRecno = loAlias.Rows.Count;
                // The trimmed code is used for every comparison, but the untrimmed code goes into
                // the filter below.
                string lcCode = tcScripcode.Trim();

                if (lcCode == StringTable.Get(1559078))
                {
                    // The fallback is used both for an empty table and for a blank or
                    // whitespace-only value in row 0; otherwise the untrimmed value is returned,
                    // read from row 0 because lnRow is still 0 here.
                    if (lnRecno == 0)
                        lcDescription = StringTable.Get(1559148);
                    else if (string.IsNullOrEmpty(loAlias.Rows[0][StringTable.Get(1559179)].ToString().Trim()))
                        lcDescription = StringTable.Get(1559148);
                    else
                        lcDescription = Convert.ToString(loAlias.Rows[lnRow][StringTable.Get(1559179)]);
                }
                else if (lcCode == StringTable.Get(1559097))
                {
                    if (lnRecno == 0)
                        lcDescription = StringTable.Get(1559249);
                    else if (string.IsNullOrEmpty(loAlias.Rows[0][StringTable.Get(1559284)].ToString().Trim()))
                        lcDescription = StringTable.Get(1559249);
                    else
                        lcDescription = Convert.ToString(loAlias.Rows[lnRow][StringTable.Get(1559284)]);
                }
                else if (lcCode == StringTable.Get(1559112))
                {
                    if (lnRecno == 0)
                        lcDescription = StringTable.Get(1559309);
                    else if (string.IsNullOrEmpty(loAlias.Rows[0][StringTable.Get(1559344)].ToString().Trim()))
                        lcDescription = StringTable.Get(1559309);
                    else
                        lcDescription = Convert.ToString(loAlias.Rows[lnRow][StringTable.Get(1559344)]);
                }
                else if (lcCode == StringTable.Get(1200836))
                {
                    // Unlike the three branches above, the blank check here does not trim, so a
                    // whitespace-only value is returned as it stands rather than replaced by the
                    // fallback; a DBNull converts to an empty string and still gets the fallback.
                    if (lnRecno == 0)
                        lcDescription = StringTable.Get(1559369);
                    else if (string.IsNullOrEmpty(Convert.ToString(loAlias.Rows[0][StringTable.Get(1559410)])))
                        lcDescription = StringTable.Get(1559369);
                    else
                        lcDescription = Convert.ToString(loAlias.Rows[lnRow][StringTable.Get(1559410)]);
                }
                else if (lcCode == StringTable.Get(1559127))
                {
                    // This code needs no table at all and always yields the same fixed text.
                    lcDescription = StringTable.Get(1559453);
                }
                else
                {
                    // Every other code is looked up in the second table, and the row count is
                    // taken again from that table.
                    loAlias = null;
                    loAlias = toChgDbfalias;
                    lnRecno = loAlias.Rows.Count;
                    lnRow = 0;
                    // Doubling single quotes is how a DataTable.Select filter escapes a quote
                    // inside a string literal, so a code such as A'B is sent as A''B.
                    laFound = loAlias.Select(StringTable.Get(1559494) + tcScripcode.Replace("'", "''") + StringTable.Get(684));
                    // With rows present but no match, nothing is assigned and the description
                    // stays empty; an empty table still goes on so the fallback text can be
                    // returned.
                    if (laFound.Length > 0 || lnRecno == 0)
                    {
                        // lnRow becomes the position of the first matching row; when there is no
                        // match the table is empty and no row is read.
                        if (laFound.Length > 0) lnRow = loAlias.Rows.IndexOf(laFound[0]);

                        // code, text when the table is empty, text when the value is blank
                        int[,] laCodes =
                        {
                            { 1559521, 1560798, 1560798 },
                            { 1559538, 1560872, 1560872 },
                            { 1559553, 1560901, 1560901 },
                            { 1559568, 1560934, 1560934 },
                            { 1559583, 1560975, 1560975 },
                            { 1559598, 1561016, 1561016 },
                            { 1559613, 1561063, 1561063 },
                            { 1559628, 1561114, 1561114 },
                            { 1559643, 1561173, 1561173 },
                            { 1559658, 1561232, 1561232 },
                            { 1559679, 1561271, 1561271 },
                            { 1559700, 1561312, 1561312 },
                            { 1559717, 1561339, 1561339 },
                            { 1559734, 1561370, 1561370 },
                            { 1559753, 1561370, 1561370 },
                            { 1559774, 1561370, 1561370 },
                            { 1559795, 1561370, 1561370 },
                            { 1559814, 1561370, 1561370 },
                            { 1559835, 1561370, 1561370 },
                            { 1559856, 1561370, 1561370 },
                            { 1559877, 1561370, 1561370 },
                            { 1559898, 1561370, 1561370 },
                            { 1559919, 1561370, 1561370 },
                            { 1559940, 1561411, 1561411 },
                            { 1559961, 1561452, 1561452 },
                            { 1559982, 1561493, 1561493 },
                            { 1559999, 1561493, 1561493 },
                            { 1560020, 1561493, 1561493 },
                            { 1560041, 1561493, 1561493 },
                            { 1560060, 1561493, 1561493 },
                            { 1560081, 1561493, 1561493 },
                            { 1560102, 1561493, 1561493 },
                            { 1560121, 1561530, 1561569 },
                            { 1560138, 1561606, 1561606 },
                            { 1560157, 1561649, 1561649 },
                            { 1560174, 1561684, 1561684 },
                            { 1560191, 1561684, 1561684 },
                            { 1560212, 1561684, 1561684 },
                            { 1560233, 1561684, 1561684 },
                            { 1560252, 1561684, 1561684 },
                            { 1560271, 1561684, 1561684 },
                            { 1560292, 1561721, 1561721 },
                            { 1560311, 1561721, 1561721 },
                            { 1560332, 1561721, 1561721 },
                            { 1560353, 1561764, 1561764 },
                            { 1560372, 1561764, 1561764 },
                            { 1560393, 1561764, 1561764 },
                            { 1560414, 1561807, 1561807 },
                            { 1560433, 1561807, 1561807 },
                            { 1560454, 1561807, 1561807 },
                            { 1560475, 1561842, 1561842 },
                            { 1560494, 1561877, 1561877 },
                            { 1560509, 1561877, 1561877 },
                            { 1560526, 1561877, 1561877 },
                            { 1560543, 1561912, 1561912 },
                            { 1560562, 1561945, 1561945 },
                            { 1560581, 1561912, 1561912 },
                            { 1560600, 1561978, 1561978 },
                            { 1560619, 1562011, 1562011 },
                            { 1560638, 1562044, 1562044 },
                            { 1560657, 1562044, 1562044 },
                            { 1560678, 1562077, 1562077 },
                            { 1560695, 1562112, 1562112 },
                            { 1560716, 1562153, 1562153 },
                            { 1560737, 1562196, 1562196 },
                            { 1560758, 1562196, 1562196 },
                            { 1560777, 1562239, 1562239 }
                        };

                        // This is a linear scan for the entry whose first ID resolves to the
                        // trimmed code; the first hit wins, and lnMatch stays -1 when none does,
                        // leaving the description empty.
                        int lnMatch = -1;
                        for (int lnIndex = 0; lnIndex < laCodes.GetLength(0); lnIndex++)
                        {
                            if (lcCode == StringTable.Get(laCodes[lnIndex, 0]))
                            {
                                lnMatch = lnIndex;
                                break;
                            }
                        }

                        if (lnMatch >= 0)
                        {
                            // An empty table gives the column 1 text and a blank description gives
                            // the column 2 text; these two texts differ in only one entry.
                            // Otherwise the untrimmed description of the matched row is returned.
                            if (lnRecno == 0)
                                lcDescription = StringTable.Get(laCodes[lnMatch, 1]);
                            else if (string.IsNullOrEmpty(loAlias.Rows[lnRow][StringTable.Get(1560837)].ToString().Trim()))
                                lcDescription = StringTable.Get(laCodes[lnMatch, 2]);
                            else
                                lcDescription = Convert.ToString(loAlias.Rows[lnRow][StringTable.Get(1560837)]);
                        }
                    }
                }

                // On success the error message is overwritten with a fixed StringTable entry, so
                // text from an earlier failed call does not remain.
                gcErrormessage = StringTable.Get(689);

			}  catch(Exception e){
				// The line number stays 0 unless the stack trace mentions "line" at a position
				// after its first character, as traces carrying file and line details do.
				int gnGlobalError=0;
				if(Regex.IsMatch(e.StackTrace, "line")){
					if(Regex.Match(e.StackTrace, "line").Index>0){
						int.TryParse(Regex.Match(e.StackTrace, @"line (\d+)").Groups[1].Value, out gnGlobalError);
					}
				}
				// The message joins the exception text, the name of the running method from
				// reflection and the parsed line number.
				gcErrormessage = "Execute Block : " + e.Message + Environment.NewLine +
								 "Error at: " + System.Reflection.MethodBase.GetCurrentMethod().Name +
								 " line- " + gnGlobalError;
				
				// The error is logged with code "0000" and the stack trace, and null is returned
				// so callers can tell a failure from an empty description.
				WriteToErrorLog("0000", e.StackTrace, gcErrormessage, "", "", "");
				return null;
			}
            return lcDescription;
        }
    }
}
