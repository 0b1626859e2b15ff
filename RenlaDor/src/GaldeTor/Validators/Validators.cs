using System;
using System.Linq;

namespace GaldeTor.Validators
{
    /// <summary>
    /// Input field abstraction that a validator reads text from and reports errors to.
    /// </summary>
    public interface Validatable
    {
        void setText(string text);
        string getText();
        void setHint(string hint);
        string getHint();
        void setError(string errorMessage);
    }

    /// <summary>
    /// Text validator. The validate overloads return whether the content passed; the Validatable
    /// overload also sets the error on the field.
    /// </summary>
    public interface Validator
    {
        /**
         * 
         * @param content text to validate
         */
        bool validateValueOnly(object content);

        /**
         * 
         * @param validatable validatable to extract content from and set error on
         * @return if validation was successful
         */
        bool validate(Validatable validatable);

        /**
         * 
         * @param content text to validate
         * @return if validation was successful
         */
        bool validate(string content);


        void setCustomErrorMessage(String text);

        String getErrorMessage();
    }
}
