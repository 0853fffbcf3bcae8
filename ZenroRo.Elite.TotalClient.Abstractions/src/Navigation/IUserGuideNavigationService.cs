/*
 * Returns address strings for three user-guide pages, none taking arguments.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Navigation;

public interface IUserGuideNavigationService
{
    string GetUriWhatsNew();
    string GetUriElitePlusInfo();
    string GetUriSupportInfo();
}
