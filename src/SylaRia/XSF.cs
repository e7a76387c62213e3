using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace SylaRia.XSF
{
    /// <summary>
    /// One request to the processing centre, sent as XML in the body of an HTTP POST.
    /// Operation is balance, get, purchase, writeoff, cancel, return or rollback.
    /// </summary>
    public class Request
    {
        public string Operation;
        public string Program;
        public string Organization;
        public string BusinessUnit;
        public string POS;
        public string CardNumber;
        public string ChequeNumber;
        public DateTime ChequeDate;
        public decimal Summ;
        public decimal Writeoff;
        public string TransactionID;
        public string Contract;
        public string PurchaseNumber;
        public DateTime PurchaseDate;
        public string PurchasePOS;
        public Position[] Items;
    }

    public class Position
    {
        public int Number;
        public string Article;
        public string Name;
        public decimal Price;
        public decimal Quantity;
        public decimal Summ;
        public decimal MinPayment;
        public decimal PaidByBonus;
    }

    /// <summary>
    /// The processing centre's answer. Code is 0 or one of the negative codes that SylaRia
    /// returns: -1 blocked card, -2 unknown POS, -4 cheque already completed today, -5 write-off
    /// above the balance, -6 card not found; -7 purchase, transaction or contract not found.
    /// </summary>
    public class Response
    {
        public int Code;
        public string Message;
        public string CardNumber;
        public bool Active;
        public decimal Balance;
        public string TransactionID;
        public DateTime DateTime;
        public decimal Charged;
        public decimal ActiveCharged;
        public decimal Writeoff;
        public decimal Returned;
    }

    public static class Xml
    {
        public static string ToXml(object o)
        {
            StringWriter sw = new StringWriter();
            new XmlSerializer(o.GetType()).Serialize(sw, o);
            return sw.ToString();
        }
        public static T FromXml<T>(string s)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(s));
        }
    }
}
