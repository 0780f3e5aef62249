/*
 * Read-only application name and default server URL config file name.
 */
namespace Talsarix.WebClient.Util
{
    public interface IAddinInfo
    {
        string ApplicationName { get; }
        string DefaultServUrlConfigFileName { get; }
    }
}
