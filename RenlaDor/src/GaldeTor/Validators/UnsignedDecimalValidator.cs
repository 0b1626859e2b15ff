/*
 * Accepts digits with an optional fraction but no sign, so "-1" fails.
 */
namespace GaldeTor.Validators
{
    public class UnsignedDecimalValidator : AbstractPatternValidator
    {
        public UnsignedDecimalValidator() : base(@"([0-9]+(\.[0-9]+)?)", "Please enter correct number.")
        {
        }
    }
}
