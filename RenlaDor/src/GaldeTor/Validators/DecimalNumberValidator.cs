/*
 * Accepts an optional sign, then digits, then an optional fraction, so "-3.5" passes and "3."
 * fails.
 */
namespace GaldeTor.Validators
{
    /**
 * Validator, that allows only numbers
 */
    public class DecimalNumberValidator : AbstractPatternValidator
    {
        public DecimalNumberValidator() : base(@"((\-|\+)?[0-9]+(\.[0-9]+)?)", "Please enter correct number.")
        {
        }
    }
}
