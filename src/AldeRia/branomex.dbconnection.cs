namespace AldeRia
{
    public partial class branomex
    {
        /// <summary>The message the API gives when the database connection is not open.</summary>
        public string gcDbConnectionerr = "Connection with the database is not open";
    }
}
