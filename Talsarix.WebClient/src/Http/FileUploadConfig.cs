/*
 * Holds one upload target as settable text properties: an id, name, address type, address and
 * account.
 */
namespace Talsarix.WebClient.Http
{
    public class FileUploadConfig
    {
        public string Id { set; get; }
        public string Name { set; get; }
        public string AddressType { set; get; }
        public string Address { set; get; }
        public string Account { set; get; }
    }
}
