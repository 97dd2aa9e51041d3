/*
 * Checks that TranslateExtension turns a resource key into its string and marks an unknown key
 * with a "!!" prefix.
 */
using Alrerel.Resources;
using Alrerel.UI;
using Xunit;

namespace Alrerel.Tests
{
    public class TranslateExtensionTests
    {
        [Fact]
        public void KeyResolvesToItsStringAndAMissingKeyIsMarked()
        {
            Assert.Equal(Strings.sign_in, new TranslateExtension { Text = "sign_in" }.ProvideValue(null));
            Assert.False(string.IsNullOrEmpty(Strings.sign_in));
            Assert.Equal("!!no_such_key", new TranslateExtension { Text = "no_such_key" }.ProvideValue(null));
        }
    }
}
