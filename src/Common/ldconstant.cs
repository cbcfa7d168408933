/*
 * Holds fixed message texts as compile-time constants. Const strings are copied into each assembly
 * that uses them, so changing one takes effect only after those assemblies are rebuilt.
 */
namespace Velmera
{
    /// <summary>Message texts of the export and settlement jobs.</summary>
    public static class ldconstant
    {
        public const string MsgESEDatabaseFailedConnection = "Database connection failed, Please check connection parameters!";
        public const string MsgCPUNotOptimumInstallError = "Operating System: x64, Process: x86, Requires Running in x64 Process";
        public const string MsgESEXmlFilename = "Xml file";
        public const string MsgESENotexist = "does not exist";
        public const string MsgCGEUpdateRecordCount = "Records updated : ";
    }
}
