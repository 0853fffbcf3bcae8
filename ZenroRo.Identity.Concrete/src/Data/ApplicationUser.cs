using Microsoft.AspNetCore.Identity;

namespace ZenroRo.Identity.Concrete.Data
{
    // Add profile data for application users by adding properties to the ApplicationUser class
    public class ApplicationUser : IdentityUser
    {
        // We enable email confirmation via site admin interface, so default to true to avoud having to do this on every occassion.
        [PersonalData]
        public override bool EmailConfirmed { get; set; } = true;
    }
}
