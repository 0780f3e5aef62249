namespace Talsarix.WebClient
{
    /// <summary>
    /// One server profile: the address (without the /vision suffix), the user, the password in
    /// plain text and the name of the chosen sign-in extension (null for none). Two profiles are
    /// equal when they name the same address and user.
    /// </summary>
    public class ServerInfo
    {
        public string serverURL;

        public string userName;

        public string password;

        public string addin;

        public ServerInfo()
        {
        }

        public override bool Equals(object obj)
        {
            ServerInfo info = obj as ServerInfo;
            if (info == null)
            {
                return false;
            }
            return this.serverURL == info.serverURL && this.userName == info.userName;
        }

        public override int GetHashCode()
        {
            return (serverURL == null ? 0 : serverURL.GetHashCode()) ^ (userName == null ? 0 : userName.GetHashCode());
        }
    }
}
