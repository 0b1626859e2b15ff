namespace GaldeTor.Validators
{
    public abstract class AbstractSimpleValidator : Validator
    {
        protected string customErrorMessage;

        /// <summary>
        /// Implementations take the field text, set or clear its error and return whether it
        /// passed.
        /// </summary>
        public abstract bool validate(Validatable validatable);

        public abstract bool validate(string content);

        /// <summary>
        /// May return null, in which case a failed field gets a null error unless a custom message
        /// is set.
        /// </summary>
        protected abstract string getDefaultErrorMessage();



        /**
        * This validation method will return true if the given string matches the criteria of the validator.
        * @param content
        * @return  If the given 'content' matches the criteria of the validator.
        */
        public bool validateValueOnly(object content)
        {
            if (content == null)
                return false;
            var contentString = content.ToString();

            // Non-null values are checked through their ToString() form, untrimmed.
            return validate(contentString);
        }

        /**
    * Sets a 'custom error message' that will show up in the attached Validatable,
    * if the validation fails in {@link GaldeTor.Validators.Validator#validate(GaldeTor.Validators.Validatable)}
    * @param text
    */
        public void setCustomErrorMessage(string text)
        {
            customErrorMessage = text;
        }

        /**
    * Returns the error message that this validator will be showing for an invalid input.
    * Custom text takes priority over the standard message.
    * @return
    */
        public string getErrorMessage()
        {
            return customErrorMessage ?? getDefaultErrorMessage();
        }
    }
}
