/*
 * Checks input against a text, @, text, dot, text pattern.
 */
using GaldeTor.Validators;

namespace RenlaDor.Validators
{
    public class EmailSanityValidator : AbstractPatternValidator
    {
        public EmailSanityValidator() : base(".+@.+\\..+", "This email address is not valid.") { }
    }
}
