/*
 * Checks two helpers that need neither database nor display: MoneyToText spells an amount in words
 * as lira and kuruş, and OptionParser packs an option's count in front of its name.
 */
using lordetra.Model;
using lordetra.Printing;
using Xunit;

namespace App.Tests
{
    public class PureRulesTests
    {
        [Fact]
        public void MoneyToTextWritesLiraAndKurusInWords()
        {
            Assert.Equal("BİNİKİYÜZOTUZDÖRT TL ELLİALTI Krş", MoneyToText.RepresentMoneyAsText(1234.56m));
        }

        [Fact]
        public void MoneyToTextWritesZeroPartsAsSifir()
        {
            // A zero whole or fractional part is spelled out as SIFIR, not left empty.
            Assert.Equal("SIFIR TL YİRMİBEŞ Krş", MoneyToText.RepresentMoneyAsText(0.25m));
            Assert.Equal("YÜZ TL SIFIR Krş", MoneyToText.RepresentMoneyAsText(100m));
        }

        [Fact]
        public void OptionParserSplitsCountAndName()
        {
            string encoded = OptionParser.EncodeSecenekMiktar("Ketçap", 2);
            Assert.Equal("2xKetçap", encoded);
            Assert.Equal(2, OptionParser.GetSecenekMiktar(encoded));
            Assert.Equal("Ketçap", OptionParser.GetSecenekAdi(encoded));
            // A name with no count prefix reads as a count of one and keeps its whole text as the
            // name.
            Assert.Equal(1, OptionParser.GetSecenekMiktar("Mayonez"));
            Assert.Equal("Mayonez", OptionParser.GetSecenekAdi("Mayonez"));
        }
    }
}
