/*
 * Checks URL escaping and the fallback of decimal parsing.
 */
using KTCommon;
using KTCommon.v1;
using Xunit;

namespace Storing.Tests
{
    public class RuleTests
    {
        [Fact]
        public void UrlBuilderEncodesEveryValue()
        {
            UrlBuilder builder = new UrlBuilder("Storing/1001/bucket");
            builder.Append("barcode", "A&B =Я/1");
            builder.Append("page", 2);

            // EscapeDataString turns & into %26, a space into %20, = into %3D, / into %2F and Я
            // into its two UTF-8 bytes D0 AF.
            Assert.Equal("Storing/1001/bucket?barcode=A%26B%20%3D%D0%AF%2F1&page=2", builder.ToString());
        }

        [Fact]
        public void QuantityThatDoesNotParseTakesTheDefault()
        {
            Assert.Equal(1m, Utils.StrToDecimal("", 1));
            Assert.Equal(0m, Utils.StrToDecimal("три"));
        }
    }
}
