/*
 * Accepts whole numbers with an optional sign, so "+42" passes and "4.2" fails.
 */
namespace GaldeTor.Validators
{
    public class IntegerValidator : AbstractPatternValidator
    {
        public IntegerValidator() : base(@"((\-|\+)?[0-9]+)", "Please enter correct number.")
        {
        }
    }
}
