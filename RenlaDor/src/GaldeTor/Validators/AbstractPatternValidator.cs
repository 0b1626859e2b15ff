using System.Text.RegularExpressions;

namespace GaldeTor.Validators
{
    public abstract class AbstractPatternValidator : Validator
    {

        private Regex pattern;
        private string errorMessage;
        private string customErrorMessage;

        /**
   * Creates a new validator for the given regexp pattern and will display
   * the given error message if the field contains invalid content.
   *
   * @param patternString pattern string from which a regexp can be compiled
   * @param errorMessage error message which will be displayed when invalid content is entered
   */
        public AbstractPatternValidator(string patternString, string errorMessage)
        {
            this.errorMessage = errorMessage;
            // The pattern is wrapped in \A(?:...)\z so it must match the whole text, not a
            // substring; IgnoreCase applies to every subclass pattern.
            this.pattern = new Regex(@"\A(?:" + patternString + @")\z", RegexOptions.IgnoreCase);
        }


        public bool validate(Validatable validatable)
        {
            // Clears any earlier error first so a field that now passes shows no stale message.
            validatable.setError(null);

            // Surrounding whitespace is trimmed before matching, so " 12 " passes here but fails
            // validateValueOnly, which does not trim.
            var content = validatable.getText().Trim();

            if (!validate(content))
            {
                // A custom message, when set, replaces the constructor's message.
                validatable.setError(customErrorMessage != null ? customErrorMessage : errorMessage);
                return false;
            }
            return true;
        }

        public bool validateValueOnly(object content)
        {
            // A null value never matches.
            if (content == null)
                return false;
            var contentString = content.ToString();

            return pattern.IsMatch(contentString);
        }

        public bool validate(string content)
        {
            return pattern.IsMatch(content);
        }

        public void setCustomErrorMessage(string text)
        {
            customErrorMessage = text;
        }

        public string getErrorMessage()
        {
            return customErrorMessage ?? errorMessage;
        }
    }
}
