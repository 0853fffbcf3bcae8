/*
 * Hooks the moment an EF Core connection opens so that SQLite connections are put into
 * write-ahead-log journaling before the base interceptor handling runs.
 */
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace ZenroRo.Elite.TotalClient.DAL;

[Obsolete("Create to ensure WAL was used.  Not observerable difference with or without it", error:true)]
public class SetJournalModeInterceptor : DbConnectionInterceptor
{
    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
    {
        if(connection is SqliteConnection sqliteConnection)
        {
            // Set them with each open (recommended: https://www.connectionstrings.com/most-effective-sqlite-performance-pragmas/)
            using var command1 = sqliteConnection.CreateCommand();
            command1.CommandText = "PRAGMA journal_mode = WAL;";
            command1.ExecuteNonQuery();
        }
        base.ConnectionOpened(connection, eventData);
    }
}
