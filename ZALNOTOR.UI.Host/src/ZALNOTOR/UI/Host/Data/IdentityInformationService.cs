/*
 * Exposes admin-side user management over ASP.NET Core Identity: it creates, deletes and reads
 * users, adds and removes roles, edits profile fields, resets passwords and locks accounts. Every
 * method that changes a user first checks the signed-in user against the "Admin" authorization
 * policy, while the read methods skip that check. Each call opens its own DI scope to get a
 * UserManager and RoleManager, so no store state is kept between calls, and the DTO builder opens
 * a further scope for its role lookup. Role changes, creation and deletion pass the affected IDs
 * to the shared events service, and failures are logged and rethrown unchanged.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Identity.Concrete.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Host.Data
{
    /// <summary>
    /// Holds only injected services and a disposal flag, so one instance can serve many calls; all
    /// Identity store work happens inside scopes created per call.
    /// </summary>
    internal class IdentityInformationService : IIdentityInformationService, IDisposable
    {
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger<IdentityInformationService> logger;
        private readonly IServiceScopeFactory scopeFactory;
        private readonly AuthenticationStateProvider authenticationStateProvider;
        private readonly IAuthorizationService authorizationService;
        private readonly IdentityEventsService identityEventsService;
        private readonly IOptions<IdentityOptions> idOptions;

        /// <summary>
        /// Only the first four dependencies are null-checked here, so a null authorization service,
        /// events service or options object shows up later, when a method first uses it.
        /// </summary>
        public IdentityInformationService(IServiceProvider serviceProvider, ILogger<IdentityInformationService> logger, IServiceScopeFactory scopeFactory, AuthenticationStateProvider authenticationStateProvider, IAuthorizationService authorizationService, IdentityEventsService identityEventsService, IOptions<IdentityOptions> idOptions)
        {
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.scopeFactory = scopeFactory ?? throw new ArgumentNullException(nameof(scopeFactory));
            this.authenticationStateProvider = authenticationStateProvider ?? throw new ArgumentNullException(nameof(authenticationStateProvider));
            this.authorizationService = authorizationService;
            this.identityEventsService = identityEventsService;
            this.idOptions = idOptions;
        }

        /// <summary>
        /// Forwards the affected user IDs to the shared events service, so other parts of the UI
        /// that listen there can refresh their user lists.
        /// </summary>
        private void OnUsersChanged(string[] obj)
        {
            identityEventsService.OnUsersChanged(obj);
        }

        /// <summary>
        /// Reads the current authentication state and evaluates the "Admin" policy for its
        /// principal; a failed policy throws UnauthorizedAccessException before any scope is opened
        /// or any store call is made.
        /// </summary>
        private async Task IsAdminOrThrow()
        {
            var auth = await authenticationStateProvider.GetAuthenticationStateAsync();
            var adminresults = await authorizationService.AuthorizeAsync(auth.User, "Admin");
            if (!adminresults.Succeeded)
            {
                throw new UnauthorizedAccessException("User is not an Admin");
            }
        }

        /// <summary>
        /// Runs the admin check outside the try block, so an unauthorized caller gets the exception
        /// without an error log entry.
        /// </summary>
        public async Task AddRoleAsync(string userID, string role, CancellationToken cancellationToken)
        {
            await IsAdminOrThrow();

            try
            {
                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

                ApplicationUser? user = await userManager.FindByIdAsync(userID);
                // An unknown user ID or a role name that does not exist ends the call quietly,
                // with no exception and no change event.
                if (user is not null && await roleManager.RoleExistsAsync(role))
                {
                    IdentityResult result = await userManager.AddToRoleAsync(user, role);
                    // The change event is raised once AddToRoleAsync returns, whatever
                    // IdentityResult it reports.
                    OnUsersChanged([userID]);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to add role");
                throw;
            }
        }


        /// <summary>
        /// A null password creates the account with no password; any other value goes through the
        /// password overload, so password validators can reject it.
        /// </summary>
        public async Task<IdentityUserDTO?> CreateUserAsync(string userName, string userEmail, CancellationToken cancellationToken, string? password = null)
        {
            await IsAdminOrThrow();

            IdentityUserDTO? result = null;

            try
            {
                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

                // A duplicate email is rejected with ArgumentException, which the catch block
                // below logs and rethrows.
                ApplicationUser? userexists = await userManager.FindByEmailAsync(userEmail);
                if (userexists is not null)
                {
                    throw new ArgumentException("User with email " + userEmail + " already exists.");
                }

                // EmailConfirmed is the negation of RequireConfirmedEmail: with confirmation
                // required the new user starts unconfirmed, and without it (false) the user is
                // already marked confirmed.
                ApplicationUser userminfieldstoadd = new ApplicationUser()
                {
                    UserName = userName,
                    EmailConfirmed = idOptions.Value.SignIn.RequireConfirmedEmail ? false : true,
                    Email = userEmail,
                };

                IdentityResult createresult = password == null ? await userManager.CreateAsync(userminfieldstoadd) : await userManager.CreateAsync(userminfieldstoadd, password);
                if (!createresult.Succeeded)
                {
                    // Joins only the error descriptions with commas, for example "Error: Passwords
                    // must have at least one digit ('0'-'9').,Username is already taken."
                    throw new UserUpdateFailedException("Error: " + string.Join(",", createresult.Errors.Select(error => error.Description)));
                }

                // The DTO is built from the same object that CreateAsync filled in, so its Id is
                // the one the store assigned.
                result = await this.UserDTOFromAppUser(userminfieldstoadd);
                this.OnUsersChanged([result.Id!]);

                return result;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to create default roles and or users.");
                throw;
            }
        }


        /// <summary>
        /// Deleting an ID that does not exist does nothing and raises no event.
        /// </summary>
        public async Task DeleteUserAsync(string userID, CancellationToken cancellationToken)
        {
            await IsAdminOrThrow();

            try
            {
                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

                ApplicationUser? user = await userManager.FindByIdAsync(userID);
                if (user is not null)
                {
                    var result = await userManager.DeleteAsync(user);
                    OnUsersChanged([userID]);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to create default roles and or users.");
                throw;
            }
        }

        /// <summary>
        /// Deletes the given users one at a time in a single scope, skipping IDs that do not match
        /// a user.
        /// </summary>
        public async Task DeleteUsersAsync(string[] userIDs, CancellationToken cancellationToken)
        {
            await IsAdminOrThrow();

            try
            {
                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

                foreach (var userid in userIDs)
                {
                    ApplicationUser? user = await userManager.FindByIdAsync(userid);
                    if (user is not null)
                    {
                        var result = await userManager.DeleteAsync(user);
                    }
                }
                // Raises one event with the whole input array, including IDs that matched no user;
                // an empty array still raises an event with no IDs.
                OnUsersChanged(userIDs);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to create default roles and or users.");
                throw;
            }
        }


        /// <summary>
        /// Needs no admin rights. When the ID is not found, the result is a new IdentityUserDTO
        /// with default fields rather than null, so callers have to check its Id.
        /// </summary>
        public async Task<IdentityUserDTO?> GetIdentityUserOrDefaultAsync(string id, CancellationToken cancellationToken)
        {
            try
            {
                IdentityUserDTO result = new IdentityUserDTO();

                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();

                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
                var q = await userManager.FindByIdAsync(id);

                if (q is not null)
                {
                    ApplicationUser user = q;
                    result = await UserDTOFromAppUser(user);
                    return result;
                }
                return result;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to get identity user " + id);
                throw;
            }
        }


        /// <summary>
        /// Same lookup as the ID variant, matched by user name; an unknown name also yields a
        /// default DTO and not null.
        /// </summary>
        public async Task<IdentityUserDTO?> GetIdentityUserOrDefaultByNameAsync(string name, CancellationToken cancellationToken)
        {
            try
            {
                IdentityUserDTO result = new IdentityUserDTO();


                using IServiceScope scope = scopeFactory.CreateScope();
                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();

                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
                var q = await userManager.FindByNameAsync(name);

                if (q is not null)
                {
                    ApplicationUser user = q;
                    result = await UserDTOFromAppUser(user);
                    return result;
                }
                return result;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to get identity user " + name);
                throw;
            }
        }


        /// <summary>
        /// Uses a separate scope and UserManager from the caller's, so the role lookup runs against
        /// a different DbContext from the one that loaded appUser.
        /// </summary>
        private async Task<IdentityUserDTO> UserDTOFromAppUser(ApplicationUser appUser)
        {
            using IServiceScope scope = scopeFactory.CreateScope();

            UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

            IdentityUserDTO user = new IdentityUserDTO
            {
                Id = appUser.Id,
                UserName = appUser.UserName,
                Email = appUser.Email,
                EmailConfirmed = appUser.EmailConfirmed,
                PhoneNumber = appUser.PhoneNumber,
                LockoutEnabled = appUser.LockoutEnd != null ? appUser.LockoutEnd > DateTimeOffset.UtcNow : false,
                AccessFailedCount = appUser.AccessFailedCount,
                LockoutEnd = appUser.LockoutEnd,
                Roles = (await userManager.GetRolesAsync(appUser)).AsReadOnly()
            };
            return user;

        }

        /// <summary>
        /// Needs no admin rights. It loads all users and all roles into arrays first, then builds
        /// one DTO per user in the order of the users array.
        /// </summary>
        public async Task<IdentityUserDTO[]> GetIdentityUsersAsync(CancellationToken cancellationToken)
        {
            try
            {
                IdentityUserDTO[] result = [];

                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();

                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
                // ToArray runs both queries synchronously and at once, so the loop below works on
                // a fixed snapshot.
                var users = userManager.Users.ToArray();
                var roles = roleManager.Roles.ToArray();


                // Users are processed one at a time against a single scoped UserManager and
                // therefore one DbContext. The roledata computed here is not used; the roles in
                // the returned DTO come from UserDTOFromAppUser.
                var taskuserdto = users.Select(async u =>
                {
                    var roledata = new List<string?>();
                    // Makes one IsInRoleAsync call per role for each user: 3 users and 2 roles
                    // mean 6 calls, plus one GetRolesAsync call per user inside
                    // UserDTOFromAppUser.
                    foreach (var r in roles)
                    {
                        roledata.Add(await userManager.IsInRoleAsync(u, r.Name ?? string.Empty) ? r.Name : default);
                    }

                    var roleSelected = roledata
                        .Where(r => !string.IsNullOrWhiteSpace(r))
                        .Select(r => r).ToList().AsReadOnly();

                    IdentityUserDTO user = await this.UserDTOFromAppUser(u);

                    return user;
                });

                var userdtos = new List<IdentityUserDTO>();
                // The Select is lazy, so each lambda starts only when this loop reaches it and is
                // awaited before the next one starts.
                foreach (var t in taskuserdto)
                {
                    userdtos.Add(await t);
                }
                result = userdtos.ToArray();

                return result;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to get identity users");
                throw;
            }
        }


        /// <summary>
        /// Returns fixed account page paths in a task that is already complete, with no store
        /// access and no admin check.
        /// </summary>
        public Task<RedirAccountDTO> GetRedirAccountAsync()
        {
            RedirAccountDTO result = new RedirAccountDTO("/Account/Logout",
                                  "/Account/login",
                                  "/Account/password",
                                  "/Account/Register",
                                  "Account/Manage");
            return Task.FromResult(result);
        }

        /// <summary>
        /// Unlike AddRoleAsync, this does not check that the role exists and leaves any problem to
        /// RemoveFromRoleAsync; an unknown user ID just returns without an event.
        /// </summary>
        public async Task RemoveRoleAsync(string userID, string role, CancellationToken cancellationToken)
        {
            await IsAdminOrThrow();

            try
            {
                using IServiceScope scope = scopeFactory.CreateScope();

                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

                ApplicationUser? user = await userManager.FindByIdAsync(userID);
                if (user is not null)
                {
                    var result = await userManager.RemoveFromRoleAsync(user, role);
                    OnUsersChanged([userID]);
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to remove identity");
                throw;
            }
        }

        /// <summary>
        /// Collects pending changes from the caller's update action. Each setter queues its store
        /// call; ExecuteAsync runs them one after another. InitializeAsync
        /// must run before any setter, otherwise existingUser is null and the setter throws.
        /// </summary>
        private class userUpdateModel : IIDUserUpdateV2a
        {
            private readonly UserManager<ApplicationUser> userManager;
            private readonly string existinguserid;
            private ApplicationUser? existingUser;
            /// <summary>
            /// Queued store calls are kept as delegates, so nothing reaches the store until
            /// ExecuteAsync runs them.
            /// </summary>
            private readonly List<Func<Task<IdentityResult>>> tasks = new List<Func<Task<IdentityResult>>>();
            private readonly List<IdentityResult> results = new List<IdentityResult>();

            public userUpdateModel(UserManager<ApplicationUser> userManager, string existinguserid)
            {
                if (string.IsNullOrWhiteSpace(existinguserid)) throw new ArgumentException($"'{nameof(existinguserid)}' cannot be null or whitespace.", nameof(existinguserid));
                this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
                this.existinguserid = existinguserid;
            }

            public async Task InitializeAsync()
            {
                // Leaves existingUser null when the ID is unknown, which makes every later setter
                // throw ArgumentNullException.
                this.existingUser = await userManager.FindByIdAsync(existinguserid);
            }

            /// <summary>
            /// Awaits each queued call before starting the next one, so they never share the
            /// UserManager at the same time. Results come back in the order the setters ran, and a
            /// call that throws stops the rest.
            /// </summary>
            public async Task<List<IdentityResult>> ExecuteAsync()
            {
                var results = new List<IdentityResult>();
                foreach (var task in tasks)
                {
                    results.Add(await task());
                }
                return results;
            }

            public string? UserName
            {
                set
                {
                    ArgumentNullException.ThrowIfNull(existingUser);
                    // A null value, or one equal to the current user name, queues nothing, so
                    // setting every property to its current value produces an empty result list.
                    if (value is null || value == existingUser.UserName) return;
                    tasks.Add(() => userManager.SetUserNameAsync(existingUser!, value));
                }
            }

            public string? Email
            {
                set
                {
                    ArgumentNullException.ThrowIfNull(existingUser);
                    if (value is null || value == existingUser.Email) return;

                    // Queues the token generation and email change. The token is
                    // generated and consumed at once, so the email change needs no confirmation
                    // round trip.
                    tasks.Add(async () =>
                    {
                        // The change-email token is tied to the new address, so it is generated
                        // for the same value that ChangeEmailAsync then applies.
                        string changeEmailToken = await userManager.GenerateChangeEmailTokenAsync(existingUser!, value);
                        IdentityResult result = await userManager.ChangeEmailAsync(existingUser!, value, changeEmailToken);
                        return result;
                    });
                }
            }

            public string? PhoneNumber
            {
                set
                {
                    ArgumentNullException.ThrowIfNull(existingUser);
                    // As with the other setters, a null value means "leave unchanged"; this setter
                    // cannot clear the phone number.
                    if (value is null || value == existingUser.PhoneNumber) return;
                    tasks.Add(() => userManager.SetPhoneNumberAsync(existingUser!, value));
                }
            }
        }

        /// <summary>
        /// Changes are applied in the order the caller sets properties, one after another
        /// on one UserManager. Any error from any change aborts with UserUpdateFailedException,
        /// though changes that already succeeded are kept. No change event is raised here.
        /// </summary>
        public async Task<IdentityUserDTO?> UpdateUserAsyncA(string userID, Action<IIDUserUpdateV2a> updateaction, CancellationToken cancellationToken)
        {
            await IsAdminOrThrow();

            IdentityUserDTO? result = null;

            try
            {
                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

                // The update model shares this scope's UserManager, so the queued calls and the
                // reload below use the same DbContext.
                var dummy = new userUpdateModel(userManager, userID);
                await dummy.InitializeAsync();
                // The caller's action runs synchronously and only records changes through the
                // setters; all store work happens in ExecuteAsync.
                updateaction(dummy);

                var results = await dummy.ExecuteAsync();
                var errors = results.SelectMany(x => x.Errors).ToList();

                if (errors.Count > 0)
                {
                    // Joins code and description for each error, for example "Error:
                    // DuplicateUserName - Username 'x' is already taken.,InvalidEmail - Email 'y'
                    // is invalid."
                    throw new UserUpdateFailedException("Error: " + string.Join(",", errors.Select(error => error.Code + " - " + error.Description)));
                }


                // Reloads the user after the queued changes, so the returned DTO shows the stored
                // values.
                ApplicationUser? existingUser = await userManager.FindByIdAsync(userID);
                ArgumentNullException.ThrowIfNull(existingUser);

                result = await this.UserDTOFromAppUser(existingUser);
                return result;
            }

            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to update identity user " + userID);
                throw;
            }
        }






        #region IDisposable Support

        /// <summary>
        /// Only sets the disposed flag; the class holds no resources of its own, since every scope
        /// is disposed inside the method that created it.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }



        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        private bool disposedValue;

        #endregion IDisposable Support

        #region special stuff

        /// <summary>
        /// Sets a new password without knowing the old one by issuing and immediately redeeming a
        /// reset token. A successful reset also ends any lockout; lockout itself stays enabled.
        /// </summary>
        public async Task<IdentityUserDTO?> UpdateUserPasswordAsync(string userID, string password, CancellationToken cancellationToken)
        {
            await IsAdminOrThrow();

            IdentityUserDTO? result = null;

            try
            {
                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

                var dummy = new userUpdateModel(userManager, userID);


                ApplicationUser? existingUser = await userManager.FindByIdAsync(userID);
                ArgumentNullException.ThrowIfNull(existingUser);

                // The reset token is generated and redeemed in the same call, so no email or user
                // interaction is needed.
                string resetpasstoken = await userManager.GeneratePasswordResetTokenAsync(existingUser);

                // Password validators still apply to the new password; a rejected password throws
                // with the joined error descriptions.
                var changePasswordResult = await userManager.ResetPasswordAsync(existingUser, resetpasstoken, password);

                if (!changePasswordResult.Succeeded)
                {
                    throw new UserUpdateFailedException("Error: " + string.Join(",", changePasswordResult.Errors.Select(error => error.Description)));
                }
                // Clearing LockoutEnd lets the user sign in with the new password at once, while
                // failed sign-ins still lock the account.
                var lockoutresult = await userManager.SetLockoutEndDateAsync(existingUser, null);

                result = await this.UserDTOFromAppUser(existingUser);
                return result;
            }

            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to update identity user " + userID);
                throw;
            }
        }

        /// <summary>
        /// Locking sets the lockout end 30 days ahead and unlocking sets it one day in the past;
        /// UserDTOFromAppUser then reports LockoutEnabled as true or false to match.
        /// </summary>
        public async Task<IdentityUserDTO?> ToggleUserLockAsync(string userID, bool lockState, CancellationToken cancellationToken)
        {
            await IsAdminOrThrow();

            IdentityUserDTO? result = null;

            serviceProvider.GetRequiredService<ILogger<IIdentityInformationControlPanelServiceV2>>();

            try
            {
                using IServiceScope scope = scopeFactory.CreateScope();

                RoleManager<IdentityRole> roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                UserManager<ApplicationUser> userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

                var dummy = new userUpdateModel(userManager, userID);


                ApplicationUser? existingUser = await userManager.FindByIdAsync(userID);
                ArgumentNullException.ThrowIfNull(existingUser);

                // Lockout is turned on for the account before the end date is set, whichever state
                // is requested.
                var lockoutresult = await userManager.SetLockoutEnabledAsync(existingUser, true);

                if(lockState)
                {
                    var changeLockResult = await userManager.SetLockoutEndDateAsync(existingUser, new DateTimeOffset(DateTime.UtcNow.AddDays(30)));
                }
                else
                {
                    var changeLockResult = await userManager.SetLockoutEndDateAsync(existingUser, new DateTimeOffset(DateTime.UtcNow.AddDays(-1)));
                }

                // This check looks only at the result of SetLockoutEnabledAsync; the results of
                // the end-date calls are not inspected.
                if (!lockoutresult.Succeeded)
                {
                    throw new UserUpdateFailedException("Error: " + string.Join(",", lockoutresult.Errors.Select(error => error.Description)));
                }

                result = await this.UserDTOFromAppUser(existingUser);
                return result;
            }

            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to update identity user " + userID);
                throw;
            }
        }
        #endregion

    }
}
