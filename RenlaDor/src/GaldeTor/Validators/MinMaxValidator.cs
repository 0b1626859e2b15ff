/*
 * Checks that a field's trimmed text parses as a long within optional inclusive bounds. A null
 * bound is not checked. The Validatable overload clears the field's error first and sets
 * getErrorMessage() when the check fails. The string overload takes the text as given.
 */
using System;

namespace GaldeTor.Validators
{
    public class MinMaxValidator : AbstractSimpleValidator
    {
        private long? minValue;
        private long? maxValue;

        public MinMaxValidator(long? minValue, long? maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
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
            long current = 0;
            // Text that does not parse as a long, such as "abc" or an overflowing value, is
            // invalid whatever the bounds.
            var valid = long.TryParse(content, out current);


            // Both bounds are inclusive: with min 1 and max 10, "10" and "1" pass, while "11" and
            // "0" fail. Each bound check runs even after a failed parse, but by then valid is
            // already false.
            if (maxValue != null && current > maxValue)
                valid = false;
            if (minValue != null && current < minValue)
                valid = false;

            return valid == false ? false : true;
        }
    }
}
