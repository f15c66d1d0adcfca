/*
 * Checks EmailAddress.IsWellFormed: an address whose domain has a non-ASCII letter is accepted,
 * while a second at sign, an empty string or null is refused.
 */
using QuareFen.Account.Login;

namespace QuareFen.Account.Tests
{
    public class EmailAddressTests
    {
        [Fact]
        public void AUnicodeDomainIsConvertedThenAccepted()
        {
            Assert.True(EmailAddress.IsWellFormed("ana@bücher.example"));
        }

        [Theory]
        [InlineData("ana@b@example.com")]
        [InlineData("")]
        [InlineData(null)]
        public void ASecondAtOrNoAddressIsRefused(string? email)
        {
            Assert.False(EmailAddress.IsWellFormed(email));
        }
    }
}
