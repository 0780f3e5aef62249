namespace Talsarix.WebClient
{
    /// <summary>
    /// What happened on the server connection (ServerActionEventArgs.Action). LOGIN and SERV_LOGIN
    /// are other names of Login.
    /// </summary>
    public enum ServerAction
    {
        LOGIN = 0, Login = 0, SERV_LOGIN = 0
    }
}
