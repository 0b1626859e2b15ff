/*
 * Holds constant string keys naming kinds of validation: email, required input, and decimal,
 * integer and unsigned decimal numbers.
 */
namespace GaldeTor.Validators
{
    public class ValidationType
    {
        public const string EMAIL = "email";
        public const string REQUIRED = "required";
        public const string DECIMAL_NUMBER = "decimal_number";
        public const string INTEGER_NUMBER = "integer_number";
        public const string UNSIGNED_DECIMAL_NUMBER = "usigned_decimal_number";

    }
}
