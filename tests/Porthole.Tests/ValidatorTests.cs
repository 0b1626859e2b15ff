using GaldeTor.Validators;
using Xunit;

namespace Porthole.Tests
{
    /// <summary>
    /// The core library's range rule for numeric fields.
    /// </summary>
    public class ValidatorTests
    {
        [Fact]
        public void MinMaxRejectsTextThatIsNotANumber()
        {
            var validator = new MinMaxValidator(0, 10);
            Assert.True(validator.validate("7"));
            Assert.False(validator.validate("abc"));
        }
    }
}
