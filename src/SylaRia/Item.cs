using System;
using System.Runtime.InteropServices;

namespace SylaRia
{
    /// <summary>
    /// A cheque line. Money is in currency units, the quantity in pieces; PaidByBonus is the part
    /// of the line paid with points.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Item
    {
        public int PositionNumber;
        public string Article, ArticleName;
        public decimal Price, Quantity, Summ, Discount, SummDiscounted, MinPayment, PaidByBonus;
        public Item()
        {
            Article = "";
            ArticleName = "";
        }

        internal Item Copy()
        {
            return (Item)MemberwiseClone();
        }
    }

    /// <summary>
    /// The cheque line that GetBonusByItems100 hands back: money in hundredths, quantity in thousandths.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Item100
    {
        public int PositionNumber;
        public string Article, ArticleName;
        public int Price, Quantity, Summ, Discount, SummDiscounted, MinPayment, PaidByBonus;
        public Item100()
        {
            Article = "";
            ArticleName = "";
        }
    }
}
