using Microsoft.EntityFrameworkCore;

namespace ZenroRo.Elite.TotalClient
{
    /// <summary>
    /// Debug help for database work.
    /// </summary>
    internal static class Debugger
    {
        /// <summary>
        /// Writes the SQL that a query will run.
        /// </summary>
        public static void DebugLogDatabaseQueryCommand(IQueryable query, Action<string> log) => log(query.ToQueryString());
    }
}
