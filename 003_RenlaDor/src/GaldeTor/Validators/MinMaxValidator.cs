using System;

namespace GaldeTor.Validators
{
    /// <summary>
    /// Checks that the trimmed text, read as a long, lies within the inclusive bounds; a null bound
    /// is not checked.
    /// </summary>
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
            var valid = true;

            long current = 0;
            // If parsing fails, current stays 0, so "abc" or an overflowing value is judged as 0:
            // it passes with min 0, max 10 and fails with min 1.
            long.TryParse(content, out current);


            if (maxValue != null && current > maxValue)
                valid = false;
            if (minValue != null && current < minValue)
                valid = false;

            return valid == false ? false : true;
        }
    }
}
