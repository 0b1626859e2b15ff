/*
 * Fails a field whose trimmed text is empty and shows "This field is required." unless a custom
 * message was set.
 */
using System;
using System.Linq.Expressions;

namespace GaldeTor.Validators
{
    public class RequiredValidator : AbstractSimpleValidator
    {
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
            return "This field is required.";
        }

        public override bool validate(string content)
        {
            // Whitespace-only text fails through the Validatable path, which trims it first.
            // Passed here directly, "  " is accepted.
            return !string.IsNullOrEmpty(content);
        }
    }
}
