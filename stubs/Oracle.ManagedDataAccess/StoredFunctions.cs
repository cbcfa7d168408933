// Part of the Oracle stand-in: the product's own stored functions (the database's code that
// its SQL calls). Each function is written in a file of its own (StoredFunctions.<name>.cs)
// as a static method `Register<name>(SqliteConnection)` of this class; all are registered on open.
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        internal static void Register(SqliteConnection toConnection)
        {
            foreach (MethodInfo loMethod in typeof(StoredFunctions).GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                         .Where(m => m.Name.StartsWith("Register") && m.Name != nameof(Register)))
                loMethod.Invoke(null, new object[] { toConnection });
        }
    }
}
