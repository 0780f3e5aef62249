/*
 * Data types a validator can check a value against. Currency is the default.
 */
namespace Talsarix.WebClient.Forms.CustomValidators
{
    public enum ValidationDataType
    {
        Currency,
        Date,
        Double,
        Integer,
        String
    }
}
