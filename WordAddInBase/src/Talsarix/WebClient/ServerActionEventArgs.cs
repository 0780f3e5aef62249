/*
 * Carries a ServerAction and its ServerInfo for server events; both are set in the constructor,
 * and only derived classes may change them.
 */
using System;

namespace Talsarix.WebClient
{
    public class ServerActionEventArgs : EventArgs
    {
        public ServerActionEventArgs( ServerAction action,ServerInfo servInfo)
        {
            Action = action;
            ServInfo = servInfo;
        }
        public ServerAction Action { get; protected set; }
        public ServerInfo ServInfo { get; protected set; }
    }
}
