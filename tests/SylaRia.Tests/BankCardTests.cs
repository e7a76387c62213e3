/*
 * A bank card number is looked up by its hash: the request text carries the lowercase hash and
 * never the PAN, and the card comes back under its EAN-13 number.
 */
using Xunit;

namespace SylaRia.Tests
{
    public class BankCardTests
    {
        const string Pan = "5259335000000001";
        const string Hash = "a1e3d4e3d30a6671a2cf7adcfa884658ce0ab57e";

        [Fact]
        public void BankCardReachesTheProcessingOnlyAsItsHash()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                Assert.Equal(200m, lc.GetBalance(Pan));
                Assert.Equal(Pan, lc.GetCardPAN());
                Assert.Equal(Hash, lc.GetCardHASH());
                Assert.Equal("2559000000018", lc.GetCardEAN13());
                Assert.Contains(Hash, lc.GetRequestString());
                Assert.DoesNotContain(Pan, lc.GetRequestString());
            }
            // With upper-case hashes on, GetCardHASH is upper case, yet the card is still found
            // because FindCard lowercases what it gets.
            using (Pos pos = new Pos("Хэш в верхнем регистре = ДА"))
            {
                SylaRia lc = pos.Start();
                Assert.Equal(200m, lc.GetBalance(Pan));
                Assert.Equal(Hash.ToUpper(), lc.GetCardHASH());
            }
        }
    }
}
