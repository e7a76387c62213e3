/*
 * Checks two collection helpers on objects made by SylaRiaCtrl. One looks up card info items by
 * name, type and relation; the other reads extension parameters by index and by name.
 */
using profit;
using Xunit;

namespace SylaRia.Tests
{
    public class ProfitCollectionTests
    {
        [Fact]
        public void FindCardInfoItemMatchesNameTypeAndRelation()
        {
            SylaRiaCtrl ctrl = new SylaRiaCtrl();
            _DloyconAuthResponseData ars = ctrl.CreateAuthResponse();
            // The three items share a name: the first differs in type, and the last two differ
            // only in relation. So each lookup must match all three fields.
            string[][] items = { new[] { "AB", "S", "T", "1" }, new[] { "AB", "C", "T", "2" }, new[] { "AB", "C", "N", "3" } };
            foreach (string[] s in items)
            {
                _DloyconCardInfoItem it = new DCardInfoItem();
                it.Name = s[0];
                it.Type = s[1];
                it.Relation = s[2];
                it.Value = s[3];
                ars.CardInfo.AddItem(it);
            }
            Assert.Equal("2", ctrl.FindCardInfoItem(ars.CardInfo, "AB", "C", "T").Value);
            Assert.Equal("3", ctrl.FindCardInfoItem(ars.CardInfo, "AB", "C", "N").Value);
            // When no item matches, the result is null.
            Assert.Null(ctrl.FindCardInfoItem(ars.CardInfo, "BNS", "S", "T"));
        }

        [Fact]
        public void ExtensionParamsAreReadByIndexAndName()
        {
            _Dextensions ext = new SylaRiaCtrl().CreateExtension();
            ext.Type = "PURCHASE_EXT_PARAMS";
            // AddParam returns the new count, while GetParamName and GetParamValue take zero-based
            // indexes.
            Assert.Equal(1, ext.AddParam("RECEIPT", "42"));
            Assert.Equal(2, ext.AddParam("SHIFT", "7"));
            Assert.Equal(2, ext.GetParamCount());
            Assert.Equal("SHIFT", ext.GetParamName(1));
            Assert.Equal("42", ext.GetParamValue(0));
            Assert.Equal("7", ext.GetParamByName("SHIFT"));
            // An unknown name gives an empty string, not null.
            Assert.Equal("", ext.GetParamByName("NONE"));
            ext.ClearParams();
            Assert.Equal(0, ext.GetParamCount());
        }
    }
}
