/*
 * Administers identity data: it seeds the well-known roles and default users, resets the admin
 * account, deletes and re-migrates the security and device-model SQLite databases, lists users
 * with their roles, and backs both databases up to files. UserManager and RoleManager are
 * injected, while database contexts are resolved from new service scopes and disposed after each
 * operation. The reset paths end by running the seeding again. SqliteConnection.ClearAllPools
 * follows database work so that pooled connections don't keep the files open.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.Extensions.Logging;
using ZenroRo.Identity.Concrete.Data;
using Microsoft.Data.Sqlite;

namespace ZenroRo.Identity.Concrete
{
    public class IdentityInformationControlPanelServiceV2:IIdentityInformationControlPanelServiceV2
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly RoleManager<IdentityRole> _roleManager;
        private readonly IServiceProvider _serviceProvider;

        public IdentityInformationControlPanelServiceV2(UserManager<ApplicationUser> userManager, RoleManager<IdentityRole> roleManager, IServiceProvider serviceProvider)
        {
            _userManager = userManager;
            _roleManager = roleManager;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Credentials of the one default account, used for seeding and by IsDefaultUserPassword to
        /// tell whether a login still uses the seeded password.
        /// </summary>
        const string adminEmail = "Admin@ecm.local";
        const string adminPassword = "admin";

        /// <summary>
        /// A new array is built on each call; this list drives both seeding and the
        /// default-password check.
        /// </summary>
        private (string email, string password, string[] roles)[] DefaultUsers()
        {
            return new[]
            {
                (adminEmail, adminPassword, new[] { WellKnownRoles.Admin }),
            };
        }

        public bool IsDefaultUserPassword(string userEmail, string password)
        {
            // The email matches regardless of letter case but the password must match exactly: an
            // email differing only in case, given with "admin", returns true; given with "Admin",
            // it returns false.
            return DefaultUsers().Any(x => string.Equals(x.email, userEmail, StringComparison.OrdinalIgnoreCase) && x.password == password);
        }

        public (string email, string password, string[] roles) GetAdminUser()
        {
            // Single throws unless exactly one entry matches; this comparison is ordinal and
            // case-sensitive, unlike the one in IsDefaultUserPassword.
            return DefaultUsers().Where(x => x.email == adminEmail).Single();
        }

        public Task<bool> TryAndCreateDefaultAllRolesAndUsersAsync(CancellationToken cancellationToken)
        {
            return TryAndCreateDefaultRolesAndUsersAsync(DefaultUsers(), cancellationToken);
        }

        /// <summary>
        /// Migrates the security database, creates each missing well-known role, then makes sure
        /// every listed user exists and holds its roles. Users that already exist are reused
        /// unchanged, so their passwords are not reset here.
        /// </summary>
        public async Task<bool> TryAndCreateDefaultRolesAndUsersAsync((string email, string password, string[] roles)[] users, CancellationToken cancellationToken)
        {
            var logger = _serviceProvider.GetRequiredService<ILogger<IIdentityInformationControlPanelServiceV2>>();
            try
            {
                var scopeFactory = _serviceProvider.GetRequiredService<IServiceScopeFactory>();
                using var scope = scopeFactory.CreateScope();
                using var dbContext = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
                // Migration runs before any role or user query so the Identity tables exist even
                // on a freshly deleted database.
                dbContext.Database.Migrate();

                foreach (var role in WellKnownRoles.AllRoles)
                {
                    // Checking before creating lets seeding run repeatedly without duplicating
                    // roles.
                    if (!(await _roleManager.RoleExistsAsync(role)))
                    {
                        await _roleManager.CreateAsync(new IdentityRole(role));
                    }
                }
                foreach (var item in users)
                {
                    var (email, password, roles) = item;
                    var user = await GetOrCreateAdminAsync(email, password);
                    await AddRequiredRolesToAdminAsync(user, roles);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to create default roles and/or users.");
                // The error is logged and rethrown, so the only value this method returns is true.
                throw;
            }
            // Pools are cleared only on the success path; an exception skips this line.
            SqliteConnection.ClearAllPools();
            return true;
        }

        private async Task AddRequiredRolesToAdminAsync(ApplicationUser? adminuser, string[] roles)
        {
            foreach (var role in roles)
            {
                // Only roles the user lacks are added; a failed AddToRoleAsync throws with all
                // error descriptions joined by "; ".
                if (!(await _userManager.IsInRoleAsync(adminuser!, role)))
                {
                    var adminResult = await _userManager.AddToRoleAsync(adminuser!, role);
                    if (!adminResult.Succeeded)
                    {
                        throw new Exception("AddRequiredRolesToAdminAsync " + string.Join("; ", adminResult.Errors.Select(x => x.Description)));
                    }
                }
            }
        }

        private async Task<ApplicationUser> GetOrCreateAdminAsync(string email, string password)
        {
            // The user name is set to the email on creation, so lookup by name finds a previously
            // seeded account.
            var adminuser = await _userManager.FindByNameAsync(email);
            if (adminuser != null)
            {
                return adminuser;
            }
            // The password is hashed here and CreateAsync is called without a password, so the
            // user manager's password validators are not applied to the default password.
            var newUser = new ApplicationUser()
            {
                UserName = email,
                EmailConfirmed = true,
                Email = email,
                PasswordHash = _userManager.PasswordHasher.HashPassword(null!, password),
            };
            var adminResult = await _userManager.CreateAsync(newUser);
            if (!adminResult.Succeeded)
            {
                throw new Exception("GetOrCreateAdminAsync " + string.Join("; ", adminResult.Errors.Select(x => x.Description)));
            }
            // The user is read back after creation so the stored entity is returned.
            adminuser = await _userManager.FindByNameAsync(email);
            return adminuser ?? throw new ApplicationException("Failed to create admin user");
        }

        /// <summary>
        /// Deletes the admin account if it exists, then seeds only the admin entry, which also
        /// migrates and creates missing roles, so the account returns with its default password and
        /// roles.
        /// </summary>
        public async Task ResetCreateAdminAsync()
        {
            var user = GetAdminUser();
            var oldUser = await _userManager.FindByNameAsync(user.email);
            if (oldUser != null)
            {
                await _userManager.DeleteAsync(oldUser);
            }
            await TryAndCreateDefaultRolesAndUsersAsync(new[] {user}, CancellationToken.None);
        }

        public async Task ResetSecurityDBAsync(CancellationToken cancellationToken)
        {
            var scopeFactory = _serviceProvider.GetRequiredService<IServiceScopeFactory>();
            using (var scope = scopeFactory.CreateScope())
            {
                using (var dbContext = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>())
                {
                    // EnsureDeleted returns false when no database existed, which throws here, so
                    // a reset needs an existing database.
                    if (dbContext.Database.EnsureDeleted())
                    {
                        dbContext.Database.Migrate();
                    }
                    else
                    {
                        throw new Exception("Failed to delete Security database");
                    }
                    // The connection is closed and the pools cleared before reseeding opens new
                    // connections on the recreated file.
                    await dbContext.Database.CloseConnectionAsync();
                }
                SqliteConnection.ClearAllPools();
            }
            // Fills the fresh database with all default roles and users.
            await TryAndCreateDefaultAllRolesAndUsersAsync(cancellationToken);
        }

        /// <summary>
        /// Same delete-and-migrate sequence as the security reset, but nothing is seeded
        /// afterwards.
        /// </summary>
        public async Task ResetECMDBAsync(CancellationToken cancellationToken)
        {
            var scopeFactory = _serviceProvider.GetRequiredService<IServiceScopeFactory>();
            using (var scope = scopeFactory.CreateScope())
            {
                using (var dbContext = scope.ServiceProvider.GetRequiredService<DeviceModelContext>())
                {
                    if (dbContext.Database.EnsureDeleted())
                    {
                        dbContext.Database.Migrate();
                    }
                    else
                    {
                        throw new Exception("Failed to delete Device Model database");
                    }
                    await dbContext.Database.CloseConnectionAsync();
                }
                SqliteConnection.ClearAllPools();
            }
        }

        public async Task<List<UserDTO>> GetUsersAsync()
        {
            var users = await _userManager.Users.ToListAsync();
            // One GetRolesAsync query is issued per user in the loop below.
            var userDTO = new List<UserDTO>(users.Count());
            foreach (var user in users.ToArray())
            {
                var roles = await _userManager.GetRolesAsync(user);
                // A null user name, email or phone number becomes an empty string in the DTO.
                userDTO.Add(new UserDTO()
                {
                    UserName = user.UserName ?? string.Empty,
                    Email = user.Email ?? string.Empty,
                    PhoneNumber = user.PhoneNumber ?? string.Empty,
                    Roles = roles.ToArray(),
                    Id = user.Id,
                });
            }
            return userDTO;
        }

        /// <summary>
        /// The context comes from a new scope and is disposed once the backup completes.
        /// </summary>
        public async Task BackupSecurityDBAsync(string destinationPath)
        {
            var scopeFactory = _serviceProvider.GetRequiredService<IServiceScopeFactory>();
            using (var scope = scopeFactory.CreateScope())
            {
                using var dbContext = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
                await dbContext.BackupDatabaseAsync(destinationPath);
            }
        }

        public async Task BackupDeviceModelDBAsync(string destinationPath)
        {
            var scopeFactory = _serviceProvider.GetRequiredService<IServiceScopeFactory>();
            using (var scope = scopeFactory.CreateScope())
            {
                // Here the device-model context is built by its registered factory rather than
                // resolved from the scope; the using declaration disposes it after the backup.
                var dbContextFactory = scope.ServiceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();
                using var dbContext = dbContextFactory.CreateDbContext();
                await dbContext.BackupDatabaseAsync(destinationPath);
            }
        }
    }
}
