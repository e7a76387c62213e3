using System;
using System.Runtime.InteropServices;

namespace SylaRia
{
    /// <summary>
    /// The card of the current sale as the processing last described it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Card
    {
        public string CardNumber = "";
        public string CardHash = "";
        public string CardPAN = "";
        public decimal CardActiveBalance;
        public bool CardActive = true;
        public Card() { }
    }

    /// <summary>
    /// The cheque of one POS between the write-off query and its completion.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Sale
    {
        public Card Card = new Card();
        public string ChequeNumber = "";
        public decimal ChequeSumm;
        public Item[] Items;
        public decimal MaxWriteoff;
        public string Contract;
        public bool Done;
        public Sale() { }
    }

    /// <summary>
    /// The result of the last completed operation of one POS.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Transaction
    {
        public string TransactionID = "";
        public DateTime DateTime;
        public decimal ChargedBonus, ActiveChargedBonus, WriteoffBonus, ReturnedBonus;
        public Sale Sale;
        public Transaction() { }
    }
}
