/*
 * Renders the top-bar user menu as a Blazor component built in code, with no markup.
 * OnInitializedAsync loads the account redirect links and subscribes to navigation.
 * OnParametersSetAsync resolves the signed-in user and derives initials, and OnLocationChanged
 * keeps the current relative path up to date. Authorized users get a profile menu and a logout
 * confirmation that posts a form with that path as ReturnUrl. Anonymous users get login and,
 * optionally, register links. Dispose removes the navigation subscription.
 */
using ZALNOTOR.UI.Components.Information;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Net.Mime;
using System.Security.Claims;
using System.Text.Json;

namespace ZALNOTOR.UI.Components.Layout.TopBar
{
    /// <summary>
    /// The nested attribute sets interactive server rendering with prerendering off, so the
    /// lifecycle methods run only in the interactive session.
    /// </summary>
    [UserProfile.InteractiveServerNoPrerenderAttribute]
    public class UserProfile : ComponentBase, IDisposable
    {
        [Inject]
        private IIdentityInformationService IdentityInformationService { get; set; } = default!;

        /// <summary>
        /// Holds the base-relative path of the current page. The logout form posts it as ReturnUrl.
        /// </summary>
        private string currentUrl = default!;

        /// <summary>
        /// This stays null when no user has been resolved, and BuildAuthorizedContent then renders
        /// nothing.
        /// </summary>
        private IdentityUserDTO UserInfo = default!;
        private string? initials;
        /// <summary>
        /// Loaded once at initialization. It supplies the logout form action and the login and
        /// register hrefs.
        /// </summary>
        private RedirAccountDTO links = default!;
        /// <summary>
        /// Tracks whether the logout popover is open. The footer Logout button toggles it, and the
        /// popover's OpenChanged writes it back.
        /// </summary>
        private bool _visibleL = default!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Inject]
        private IOptions<ECMUISettings> ECMUISettings { get; set; } = default!;

        [CascadingParameter]
        private Task<AuthenticationState>? authenticationState { get; set; } = default!;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The links are fetched before subscribing. If this call throws, the handler is never
            // attached, and the unsubscribe in Dispose does nothing.
            links = await IdentityInformationService.GetRedirAccountAsync();
            // This subscription must be balanced by the removal in Dispose(bool).
            NavigationManager.LocationChanged += OnLocationChanged;
            await base.OnInitializedAsync();

        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Requests exactly one extra render after the first render. Later renders skip this
            // branch, so it cannot loop.
            if (firstRender)
            {
                StateHasChanged();

            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Called when [parameters set].
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            currentUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);

            if (authenticationState is not null)
            {
                var authState = await authenticationState;
                // An identity without a name is looked up with an empty string, so what comes back
                // depends on the service.
                UserInfo = await IdentityInformationService.GetIdentityUserOrDefaultByNameAsync(authState.User.Identity?.Name ?? "");
                // Initials are recomputed only when a user record was found, so a failed lookup
                // leaves the previous initials in place.
                if (authState?.User is not null && UserInfo is not null)
                {
                    initials = GetInitials(UserInfo.UserName);
                }
            }

            base.OnParametersSet();
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // e.Location is absolute, so it is made base-relative again. The re-render then puts
            // the new path into the hidden ReturnUrl input.
            currentUrl = NavigationManager.ToBaseRelativePath(e.Location);
            StateHasChanged();
        }

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // AuthorizeView chooses which fragment to show. Both fragments ignore their context
            // and render from this component's fields.
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
            builder.AddComponentParameter(2, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => BuildNotAuthorizedContent));
            builder.CloseComponent();
        }

        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            // Without a user record, neither the profile menu nor the logout form is emitted.
            if (UserInfo is null)
                return;

            builder.OpenComponent<FluentProfileMenu>(0);
            builder.AddComponentParameter(1, "Initials", initials);
            builder.AddComponentParameter(2, "Style", "--fluent-profile-menu-hover: var(--neutral-stroke-focus); padding: 4px;");
            builder.AddComponentParameter(3, "StartTemplate", (RenderFragment)(start =>
            {
                start.OpenComponent<FluentLabel>(0);
                start.AddComponentParameter(1, "ChildContent", (RenderFragment)(label => label.AddContent(0, UserInfo.UserName)));
                start.CloseComponent();
            }));
            builder.AddComponentParameter(4, "HeaderTemplate", (RenderFragment)(header =>
            {
                header.OpenComponent<FluentLabel>(0);
                header.AddComponentParameter(1, "Typo", Typography.Header);
                header.AddComponentParameter(2, "ChildContent", (RenderFragment)(label => label.AddContent(0, "Login")));
                header.CloseComponent();
            }));
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildProfileDetails);
            builder.AddComponentParameter(6, "FooterTemplate", (RenderFragment)BuildProfileFooter);
            builder.CloseComponent();

            // The popover sits inside this POST form. Its Confirm button submits the hidden
            // ReturnUrl together with the antiforgery token that the form's POST carries.
            builder.OpenElement(7, "form");
            builder.AddAttribute(8, "action", links.LogOutURL);
            builder.AddAttribute(9, "method", "post");
            // The popover writes into this same builder using its own sequence numbers, 20 to 27,
            // which stay apart from the 7 to 10 used here.
            BuildLogoutPopover(builder);
            builder.OpenComponent<AntiforgeryToken>(10);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildProfileDetails(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width: 250px; height: 80px");

            builder.OpenComponent<FluentLabel>(2);
            builder.AddComponentParameter(3, "Typo", Typography.Header);
            builder.AddComponentParameter(4, "Style", "font-weight: bold;");
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(label => label.AddContent(0, UserInfo.UserName)));
            builder.CloseComponent();

            builder.OpenComponent<FluentLabel>(6);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(label => label.AddContent(0, UserInfo.Email)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildProfileFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(0);
            builder.AddComponentParameter(1, "Width", "fit-content");
            builder.AddComponentParameter(2, "HorizontalAlignment", HorizontalAlignment.End);
            builder.AddComponentParameter(3, "VerticalAlignment", VerticalAlignment.Center);
            builder.AddComponentParameter(4, "Style", "height: 48px; padding-inline-end: 10px; ");
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<FluentAnchor>(0);
                stack.AddComponentParameter(1, "Appearance", (Appearance?)Appearance.Hypertext);
                // This is a relative link that opens in a new tab because of the _blank target.
                stack.AddComponentParameter(2, "Href", "Account/Manage");
                stack.AddComponentParameter(3, "Target", "_blank");
                stack.AddComponentParameter(4, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(0, "View Account")));
                stack.CloseComponent();

                stack.OpenComponent<FluentSpacer>(5);
                stack.CloseComponent();

                stack.OpenComponent<FluentButton>(6);
                // This id must match the AnchorId used by BuildLogoutPopover so the popover
                // positions itself on this button.
                stack.AddComponentParameter(7, "Id", "logoutButton");
                // Each click flips _visibleL. The next render passes the new value to the
                // popover's Open parameter.
                stack.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _visibleL = !_visibleL));
                stack.AddComponentParameter(9, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Logout")));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildLogoutPopover(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentPopover>(20);
            builder.AddComponentParameter(21, "Style", "width: 300px;");
            builder.AddComponentParameter(22, "VerticalThreshold", 170);
            builder.AddComponentParameter(23, "AnchorId", "logoutButton");
            builder.AddComponentParameter(24, "Open", _visibleL);
            // The popover reports its own open or closed changes back here, so dismissing it also
            // resets _visibleL.
            builder.AddComponentParameter(25, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _visibleL = value));
            builder.AddComponentParameter(26, "Header", (RenderFragment)(header =>
            {
                header.OpenComponent<FluentLabel>(0);
                header.AddComponentParameter(1, "Typo", Typography.H2);
                header.AddComponentParameter(2, "ChildContent", (RenderFragment)(label => label.AddContent(0, "Are you sure you want to log out?")));
                header.CloseComponent();
            }));
            builder.AddComponentParameter(27, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(0, "input");
                body.AddAttribute(1, "type", "hidden");
                body.AddAttribute(2, "name", "ReturnUrl");
                // The value is read at render time, so it reflects the path last set by
                // OnParametersSetAsync or OnLocationChanged.
                body.AddAttribute(3, "value", currentUrl);
                body.CloseElement();

                body.OpenComponent<FluentButton>(4);
                body.AddComponentParameter(5, "Appearance", (Appearance?)Appearance.Accent);
                // As a submit button, it posts the enclosing logout form.
                body.AddComponentParameter(6, "Type", (ButtonType?)ButtonType.Submit);
                body.AddComponentParameter(7, "Style", "width: 100%;");
                body.AddComponentParameter(8, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Confirm")));
                body.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildNotAuthorizedContent(RenderTreeBuilder builder)
        {
            // The Register link appears only when self-registration is enabled, while the Login
            // link is always rendered.
            if (ECMUISettings.Value.Identity.EnableSelfRegistration)
            {
                builder.OpenComponent<FluentAnchor>(0);
                builder.AddComponentParameter(1, "Href", links.RegisterURL);
                builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(0, "Register")));
                builder.CloseComponent();
            }

            builder.OpenComponent<FluentAnchor>(3);
            builder.AddComponentParameter(4, "Href", links.LoginURL);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(0, "Login")));
            builder.CloseComponent();
        }

        private sealed class InteractiveServerNoPrerenderAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => new InteractiveServerRenderMode(prerender: false);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Makes repeated Dispose calls harmless, because the unsubscribe runs only once.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Without this, NavigationManager would keep a reference to the component and
                    // keep calling StateHasChanged on it after it is removed.
                    NavigationManager.LocationChanged -= OnLocationChanged;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Gets the initials from the name.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <returns>System.String.</returns>
        private static string GetInitials(string email)
        {
            try
            {
                var res = GetInitialsFromEmailByCase(email);
                if (res.Length > 1) return string.Join("", res.Take(2));

                res = GetInitialsFromEmailSpecial(email);
                if (res.Length > 1) return string.Join("", res.Take(2));

                res = GetInitialsFromRawString(email);
                return string.Join("", res.Take(2)); ;
            }
            catch
            {
                return string.Empty;
            }

        }

        private static string[] GetInitialsFromRawString(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return Array.Empty<string>();

            // Uppercases the text and keeps its first two characters, so "abc" gives "AB" and "a"
            // gives "A".
            return email.ToUpper().Take(2).Select(x => $"{x}").ToArray();
        }

        private static string[] GetInitialsFromEmailSpecial(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return Array.Empty<string>();

            string[] splitResult = email.Split('@')[0].Split('.', '-', '_');

            var res2 = new List<string>();
            foreach (var splitResultItem in splitResult)
            {
                // Consecutive separators produce empty segments. These are skipped, so "a..b"
                // still yields "A" and "B".
                if (!string.IsNullOrEmpty(splitResultItem))
                    res2.Add($"{splitResultItem[0]}");
            }

            return res2.Select(x => x.ToUpper()).ToArray();

        }

        private static string[] GetInitialsFromEmailByCase(string input)
        {

            if (string.IsNullOrWhiteSpace(input))
                return Array.Empty<string>();

            List<string> resultList = new List<string>();
            int startIndex = 0;
            for (int i = 1; i < input.Length; i++)
            {
                // A run boundary falls wherever upper-case status flips. Digits and symbols count
                // as not upper-case, so they join lowercase runs.
                if (char.IsUpper(input[i]) != char.IsUpper(input[i - 1]))
                {
                    // Only runs that start with an upper-case letter are kept. For example,
                    // "AbcDef" yields "A" and "D", because the "bc" and "ef" runs are dropped.
                    if (char.IsUpper(input[startIndex])) resultList.Add(input.Substring(startIndex, i - startIndex));
                    startIndex = i;
                }
            }

            if (char.IsUpper(input[startIndex])) resultList.Add(input.Substring(startIndex));

            return resultList.Select(x => x.ToUpper()).ToArray();
        }
    }
}
