/*
 * Holds SQL fragments and messages for the sub-family, analyst and courier masters. Each piece
 * carries its own leading comma, space or keyword, so pieces can be appended one after another
 * into a statement. Quote constants open and close the string literals around the values inserted
 * between them.
 */
namespace Ldmasters
{
    /// <summary>The texts of src/Ldmasters/branomex.subfamily.cs: the SQL fragments of the sub-family, analyst and courier masters and their messages.</summary>
    public static class Errormessages
    {
        // Branch scope: branch logins start with "S"; "S0000" is the head office.
        public const string c2o = "S";
        public const string c8 = "S0000";
        /// <summary>
        /// Joined as c4e, c4j, a code, c3, c3d, c4j, a second code, c3 and c38, they give " and
        /// a.branchcode in ('B1','B2')".
        /// </summary>
        public const string c4e = " and a.branchcode in (";
        public const string c4j = "'";
        public const string c3 = "'";
        public const string c3d = ",";
        public const string c38 = ")";
        /// <summary>
        /// This leaves a quote open, so the value and a closing "'" must follow.
        /// </summary>
        public const string c7 = " and a.branchcode = '";

        // Sub-family master (getSubfamily)
        public const string c1a = "select a.subfamcode";
        public const string c1b = ", a.subfamname";
        public const string c12 = ", a.familycode";
        public const string c21 = ", b.fmlyname as familyname";
        public const string c2a = ", a.branchcode";
        public const string c2d = ", a.emailid";
        public const string c24 = ", a.mobileno";
        public const string c23 = ", a.activesw";
        public const string c2b = ", a.firmnumber";
        public const string c20 = ", a.dealercode";
        /// <summary>
        /// c28 followed by c29 adds the family name through an outer join. c31 is a whole FROM
        /// clause of its own, with the dealer join that c30's column needs, so only one of c28 and
        /// c31 belongs in a statement.
        /// </summary>
        public const string c28 = " from subfamilymaster a";
        public const string c29 = " left outer join ps_rcifile5 b on b.fmlycode = a.familycode and b.firmnumber = a.firmnumber";
        public const string c30 = ", d.dealingmembername as dealername";
        public const string c31 = " from subfamilymaster a left outer join dealingmember d on d.dealingmembercd = a.dealercode and d.firmcd = a.firmnumber";
        /// <summary>
        /// This opens the firm literal; c2d3 closes it and adds a space.
        /// </summary>
        public const string c2d2 = " where a.firmnumber = '";
        public const string c2d3 = "' ";
        public const string c35 = " ";

        // Analyst master (getAnalystmaster)
        public const string c2b5 = "select analystcode";
        public const string c2b6 = ", analystname";
        public const string c2b7 = ", address1";
        public const string c2b8 = ", address2";
        public const string c2b9 = ", city";
        public const string c2ba = ", pincode";
        public const string c2bb = ", phoneno";
        public const string c2bc = ", emailid";
        public const string c2bd = ", activesw";
        public const string c2be = " from analystmaster";
        public const string c2bf = " where firmnumber = '";
        public const string c2c0 = " order by analystcode";
        /// <summary>
        /// The code-and-name list already carries its WHERE on activesw, so its firm condition c2c4
        /// begins with "and" rather than "where".
        /// </summary>
        public const string c2c1 = "select analystcode as code";
        public const string c2d4 = ", analystname as name";
        public const string c2c3 = " from analystmaster where activesw = 1";
        public const string c2c4 = " and firmnumber = '";

        // Courier master (getCouriermaster)
        public const string c2c6 = "select c.couriercode";
        public const string c2c7 = ", c.couriername";
        public const string c2c8 = ", c.contactperson";
        public const string c2c9 = ", c.address1";
        public const string c2ca = ", c.address2";
        public const string c2cb = ", c.city";
        public const string c2cc = ", c.phoneno";
        public const string c2cd = ", c.emailid";
        public const string c2ce = ", c.activesw";
        public const string c2cf = " from couriermaster c";
        public const string c2d5 = " where c.firmnumber = '";
        /// <summary>
        /// Coming after c2d5 and the closed firm literal, this keeps couriers with no close date.
        /// </summary>
        public const string c2d0 = " and c.closedate is null";
        public const string c2d6 = " order by c.couriername";

        // Messages
        public const string c2b1 = "Total no. of records :";
        public const string c2af = "Error : ";
        public const string c2c = "Method : ";
        public const string c2c2 = " Line No : ";
        /// <summary>
        /// c2b2 is a regular expression anchored at the end by $, so it matches only a ":line N"
        /// that ends the text. c2b3 is the plain prefix to cut before the number.
        /// </summary>
        public const string c2b2 = @":line \d+$";
        public const string c2b3 = ":line ";
        public const string c2b4 = "Ldmasters.getSubfamily";
        public const string c2c5 = "Ldmasters.getAnalystmaster";
        public const string c2d1 = "Ldmasters.getCouriermaster";
    }

    /// <summary>The session-check messages of src/Ldmasters/branomex.subfamily.cs.</summary>
    public static class Errormessagedes
    {
        public const string c1db = "ADO.NET connection failed. restart the!....";
        public const string c4l = "Application platform (x86/x64)  mismatched...";
    }
}
