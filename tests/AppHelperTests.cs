using TalroLin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The join link's parsing and the viewer's argument encoding, which the join flow rests on.
    /// </summary>
    public class AppHelperTests
    {
        [Fact]
        public void FullLinkGivesItsValuesInOrderAndByKey()
        {
            const string link = "lannofen://a1b2c3&joinauth=auth1&joinhash=hash1&compname=Office";

            Assert.Equal(new[] { "a1b2c3", "auth1", "hash1", "Office" }, AppHelper.LinkValues(link));
            var arguments = AppHelper.LinkArguments(link);
            Assert.Equal("a1b2c3", arguments["jid"]);
            Assert.Equal("auth1", arguments["joinauth"]);
            Assert.Equal("hash1", arguments["joinhash"]);
            Assert.Equal("Office", arguments["compname"]);
            Assert.False(arguments.ContainsKey("beta"));
        }

        [Fact]
        public void LinkWithoutComputerNameHasNoName()
        {
            const string link = "lannofen://a1b2c3&joinauth=auth1&joinhash=hash1";

            Assert.Equal(new[] { "a1b2c3", "auth1", "hash1" }, AppHelper.LinkValues(link));
            Assert.False(AppHelper.LinkArguments(link).ContainsKey("compname"));
        }

        [Fact]
        public void BetaFlagAndTrailingSlashAreRead()
        {
            const string link = "lannofen://a1b2c3&joinauth=auth1&joinhash=hash1&compname=PC1&beta/";

            Assert.Equal(new[] { "a1b2c3", "auth1", "hash1", "PC1" }, AppHelper.LinkValues(link));
            var arguments = AppHelper.LinkArguments(link);
            Assert.True(arguments.ContainsKey("beta"));
            Assert.Equal("PC1", arguments["compname"]);
        }

        [Fact]
        public void EscapedNameIsDecodedByKeyAndKeptAsGivenInOrder()
        {
            const string link = "lannofen://a1b2c3&joinauth=auth1&joinhash=hash1&compname=Lab%20%26%20Test";

            Assert.Equal("Lab%20%26%20Test", AppHelper.LinkValues(link)[3]);
            Assert.Equal("Lab & Test", AppHelper.LinkArguments(link)["compname"]);
            Assert.Equal("Lab & Test", AppHelper.UrlDecode("Lab%20%26%20Test"));
        }

        [Fact]
        public void NameWithSpacesAndQuoteIsEncodedAsOneArgument()
        {
            Assert.Equal("\"Lab \\\"A\\\" PC\"", AppHelper.EncodeParameterArgument("Lab \"A\" PC"));
            Assert.Equal("\"C:\\My PC\\\\\"", AppHelper.EncodeParameterArgument("C:\\My PC\\"));
            Assert.Equal("Office", AppHelper.EncodeParameterArgument("Office"));
        }
    }
}
