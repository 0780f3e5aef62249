/*
 * Comparison operators for a validator. DataTypeCheck comes first, so it is the default value.
 */
namespace Talsarix.WebClient.Forms.CustomValidators
{
    public enum ValidationCompareOperator
    {
        DataTypeCheck,
        Equal,
        GreaterThan,
        GreaterThanEqual,
        LessThan,
        LessThanEqual,
        NotEqual
    }
}
