/*
 * Checks that a field's trimmed text is no longer than a given length. The field's error is
 * cleared first and set to getErrorMessage() when the check fails.
 */
namespace GaldeTor.Validators
{
    public class MaxLengthValidator : AbstractSimpleValidator
    {
        private long? length;

        public MaxLengthValidator(long? length)
        {
            this.length = length;
        }

        public override bool validate(Validatable validatable)
        {

            validatable.setError(null);

            var content = validatable.getText().Trim();

            if (!validate(content))
            {
                validatable.setError(getErrorMessage());
                return false;
            }
            return true;
        }

        protected override string getDefaultErrorMessage()
        {
            return null;
        }

        public override bool validate(string content)
        {
            // A null length fails every input. With length 3, "abc" passes and "abcd" fails. Only
            // the Validatable overload trims, so " abc " fails when passed here directly.
            return length != null && content.Length <= length;
        }
    }
}
