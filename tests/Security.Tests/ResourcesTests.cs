/*
 * Checks resource lookup. In the test build every string resolves to its own key, so a key that
 * comes back unchanged proves the lookup found it. A missing key gives null and an unknown culture
 * throws.
 */
using System.Globalization;
using PELDARIX.Resources;
using Xunit;

namespace Security.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ClientMessagesResolve()
        {
            Assert.Equal("S4001", PELDARIX.Resources.Client.Strings.S4001);
            Assert.Equal("S4060", PELDARIX.Resources.Client.Strings.S4060);
        }

        [Fact]
        public void StringsResolveByKeyAndCulture()
        {
            Assert.Equal("S0001", Strings.S0001);
            Assert.Equal("S0001", Utils.GetString("S0001"));
            Assert.Equal("S0002", Utils.GetSpecificCultureString("S0002", "pl-PL"));
            Assert.Null(Utils.GetString("NoSuchKey"));
            Assert.Equal(CultureInfo.CurrentCulture.TwoLetterISOLanguageName, Utils.CurrentLanguage);
            Assert.ThrowsAny<CultureNotFoundException>(() => Utils.GetSpecificCultureString("S0001", "xx-no-such-culture"));
        }

        [Fact]
        public void DictionaryStringsJoinTheirParts()
        {
            Assert.Equal("AcceptanceStatus_01", Dictionaries.AcceptanceStatus_01);
            // The parts are joined with underscores, so Service, 01 and DESC give Service_01_DESC.
            // A code with no entry gives null.
            Assert.Equal("Country_AD", Utils.GetDictionaryString("Country", "AD"));
            Assert.Equal("Service_01_DESC", Utils.GetDictionaryString("Service", "01", "DESC"));
            Assert.Null(Utils.GetDictionaryString("Country", "ZZ"));
        }
    }
}
