/*
 * Three number display kinds. NONE is first, so default(DataFormatViewType) is NONE.
 */
namespace Talsarix.WebClient
{
    public enum DataFormatViewType
    {
        NONE,
        TNUMBER,
        ENUMBER
    }
}
