/*
 * Wraps user-session calls to a remote service named by SERVICE_NAME. Each method passes a method
 * name and its arguments to the inherited InvokeMethod and returns the typed result. Login and the
 * password check both read the user name from WebConnect's server info.
 */
using System;

namespace Talsarix.WebClient.Http
{
    public class UserManagerService : ServiceBase
    {
        public static readonly string SERVICE_NAME = "UserService";
        
        public override string ServiceName
        {
            get { return SERVICE_NAME; }
        }

        public UserManagerService(WebConnect webConnect) : base(webConnect)
        {
        }

        public bool login()
        {
            // The user name and password are read from a fresh getServerInfo call each, and sent
            // in that order.
            return InvokeMethod<bool>("login", WebConnect.getServerInfo().userName, WebConnect.getServerInfo().password);
        }

        public bool logout()
        {
            return InvokeMethod<bool>("logout");
        }

        public bool isNeedEnforceChangePassword()
        {
            // Any exception is caught and turned into false, so a failed call reads the same as no
            // change being needed.
            try
            {
                return InvokeMethod<bool>("isNeedEnforceChangePassword", WebConnect.getServerInfo().userName);
            }
            catch
            {
                return false;
            }
        }

        public bool isLogged()
        {
            return InvokeMethod<bool>("isLogged");
        }

        public bool getDashboardMapLicense()
        {
            // Calls the remote hasLicense method with the fixed license name Map.
            return InvokeMethod<bool>("hasLicense", "Map");
        }

        public UserAttribute getUserAttribute(String id)
        {
            // Always asks for the folderId attribute; id is sent as the first argument.
            return InvokeMethod<UserAttribute>("getUserAttribute", id, "folderId");
        }
    }

    public class UserAttribute
    {
        public String userId { get; set; }
        public String key { get; set; }
        public String value { get; set; }
        public String longValue { get; set; }

        public UserAttribute() { }
    }
}
