/*
 * Local card checks, run with no link to the processing.
 */
using Xunit;

namespace SylaRia.Tests
{
    public class CardCheckTests
    {
        [Fact]
        public void IsWriteOffCardTellsTheKindOfCard()
        {
            using (Pos pos = new Pos(false))
            {
                SylaRia lc = pos.Start();
                // 1 is returned for a programme EAN-13 (spaces ignored), a 16-digit bank card or a
                // 40-character hash; 2559000000002 differs from the first card only in its EAN-13
                // check digit, which is wrong, and gets 3.
                Assert.Equal(1, lc.IsWriteOffCard("2559000000001"));
                Assert.Equal(1, lc.IsWriteOffCard(" 2559 0000 0000 1 "));
                Assert.Equal(1, lc.IsWriteOffCard("5259335000000001"));
                Assert.Equal(1, lc.IsWriteOffCard(new string('a', 40)));
                Assert.Equal(2, lc.IsWriteOffCard("2550000000008"));
                Assert.Equal(3, lc.IsWriteOffCard("2559000000002"));
                Assert.Equal(3, lc.IsWriteOffCard("4000000000000002"));
                Assert.Equal(3, lc.IsWriteOffCard("4600000000003"));
                Assert.Equal(3, lc.IsWriteOffCard("25590000000x1"));
            }
        }

        [Fact]
        public void NoProgrammeCardAnswersMinus3AndTheMessageAsCardId()
        {
            using (Pos pos = new Pos(false, "Возвращать описание ошибки в идентификаторе карты = ДА"))
            {
                SylaRia lc = pos.Start();
                // The card is refused as outside the programme even without a link, and with this
                // setting its message takes the place of the card ID until a valid card is read.
                Assert.Equal(-3, lc.GetBalance100("2559000000002"));
                Assert.Equal("", lc.GetCardEAN13());
                Assert.Equal("Карта не является картой Польза", lc.GetCardID());
                lc.GetBalance100("2559000000001");
                Assert.Equal("2559000000001", lc.GetCardID());
            }
        }
    }
}
