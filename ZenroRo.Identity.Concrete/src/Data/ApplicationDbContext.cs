/*
 * Extends the Identity EF Core context for ApplicationUser with a method that copies its SQLite
 * database into a standalone file through SQLite's online backup API.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;

namespace ZenroRo.Identity.Concrete.Data
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
        : base(options)
        {

        }

        public async Task BackupDatabaseAsync(string destinationPath)
        {
            // copy the current database to the destination path
            if (File.Exists(destinationPath))
            {
                // An existing file at the destination is removed first, so the backup is written
                // into a new file and not merged into old content.
                File.Delete(destinationPath);
            }
            using (var backup = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = destinationPath }.ToString()))
            {
                using (var connection = new SqliteConnection(Database.GetConnectionString()))
                {
                    await connection.OpenAsync();
                    connection.BackupDatabase(backup);
                    // Clearing the destination's pool releases its pooled handle before the file
                    // is checked; a missing file afterwards is the only failure signal raised
                    // here.
                    SqliteConnection.ClearPool(backup);
                    if (!File.Exists(destinationPath))
                    {
                        throw new FileNotFoundException($"couldnt find {destinationPath} - backup failed");
                    }
                    await connection.CloseAsync();
                }
            }
            // All pools are cleared once both connections are disposed, so no pooled handle keeps
            // either file open.
            SqliteConnection.ClearAllPools();
        }
    }
}
