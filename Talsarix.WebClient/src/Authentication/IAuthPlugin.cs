/*
 * Pluggable login step: WebConnect calls Login before its own login, and Logout on logout.
 */
namespace Talsarix.WebClient.Authentication
{
    public interface IAuthPlugin
    {
        string Description { get; }
        string Name { get; }
        void Init();
        bool Login(WebConnect conn);
        bool Logout(WebConnect conn);
        void ShowConfigDialog();
    }
}
