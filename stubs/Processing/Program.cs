// Stand-in for the loyalty processing centre, a server that can't be had here. It listens on
// 127.0.0.1 only, takes the XML requests of SylaRia.XSF over HTTP POST, and keeps cards, balances,
// the registered POS, transactions, returns and contracts in memory, seeded from processing.txt.
// Usage: Processing.exe PORT [DATAFILE]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using SylaRia.XSF;

namespace Processing
{
    /// <summary>
    /// Main takes the port from the first argument and the data file from the second, or
    /// processing.txt beside the executable, starts the Server, then sleeps forever so the
    /// background listener thread keeps running. The Server constructor reads name=value lines,
    /// skipping lines that start with # or lack an =, and splits card values on ; into number,
    /// lowercased hash, balance and an active flag. A request must carry Basic credentials built
    /// from the configured user and password, or it gets 401. Otherwise Execute runs under a lock
    /// on the Server, checks the organisation;unit;POS triple and the card, and numbers the
    /// operation. Each balance change is kept as the transaction's Delta, so cancel and rollback
    /// can subtract it again.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string sData = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "processing.txt");
            Server server = new Server(sData);
            server.Start(int.Parse(args[0]));
            Console.WriteLine("Processing stand-in on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Card
    {
        public string Number;
        public string Hash;
        public decimal Balance;
        public bool Active;
    }

    /// <summary>
    /// An operation on a card: Charged is what it put on the card, Writeoff what it took off (for a
    /// return: the written-off points given back and the accrual taken back).
    /// </summary>
    public class Tx
    {
        public string ID;
        public string Kind;
        public string POS;
        public Card Card;
        public string Cheque;
        public DateTime Date;
        public string Contract;
        public decimal Summ;
        public decimal Writeoff;
        public decimal Charged;
        public decimal Returned;
        public decimal Delta;
        public bool Cancelled;
    }

    public class Server
    {
        public readonly List<Card> Cards = new List<Card>();
        public readonly List<Tx> Txs = new List<Tx>();
        private readonly List<string> pos = new List<string>();
        private string sUser = "";
        private string sPassword = "";
        private decimal dPercent;
        private HttpListener listener;
        private int iNextId = 1;

        public Server(string sDataFile)
        {
            foreach (string sLine in File.ReadAllLines(sDataFile))
            {
                int i = sLine.IndexOf('=');
                if (sLine.TrimStart().StartsWith("#") || i < 0)
                {
                    continue;
                }
                string sName = sLine.Substring(0, i).Trim();
                string sValue = sLine.Substring(i + 1).Trim();
                string[] s = sValue.Split(';');
                switch (sName)
                {
                    case "user": sUser = sValue; break;
                    case "password": sPassword = sValue; break;
                    case "percent": dPercent = decimal.Parse(sValue, CultureInfo.InvariantCulture); break;
                    case "pos": pos.Add(sValue); break;
                    case "card":
                        Cards.Add(new Card { Number = s[0], Hash = s[1].ToLower(), Balance = decimal.Parse(s[2], CultureInfo.InvariantCulture), Active = s[3] == "active" });
                        break;
                }
            }
        }

        public void Start(int iPort)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
            listener.Start();
            HttpListener l = listener;
            Thread t = new Thread(() => Listen(l));
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = l.GetContext();
                }
                catch
                {
                    return;
                }
                try
                {
                    Answer(ctx);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    try
                    {
                        ctx.Response.StatusCode = 500;
                        ctx.Response.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string sAuth = ctx.Request.Headers["Authorization"] ?? "";
            string sExpected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(sUser + ":" + sPassword));
            if (sAuth != sExpected)
            {
                ctx.Response.StatusCode = 401;
                ctx.Response.Close();
                return;
            }
            string sBody = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            Response rs;
            lock (this)
            {
                rs = Execute(Xml.FromXml<Request>(sBody));
            }
            byte[] b = Encoding.UTF8.GetBytes(Xml.ToXml(rs));
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        public Card FindCard(string sNumber)
        {
            string s = (sNumber ?? "").ToLower();
            return Cards.Find(c => c.Number == s || (c.Hash != "" && c.Hash == s));
        }

        private static Response Fail(int iCode, string sMessage)
        {
            Response rs = new Response();
            rs.Code = iCode;
            rs.Message = sMessage;
            return rs;
        }

        private Response Execute(Request rq)
        {
            string sPos = rq.Organization + ";" + rq.BusinessUnit + ";" + rq.POS;
            if (!pos.Contains(sPos))
            {
                return Fail(-2, "Касса не зарегистрирована в программе");
            }
            Card card = FindCard(rq.CardNumber);
            if (card == null)
            {
                return Fail(-6, "Карта не найдена");
            }
            Response rs = new Response();
            rs.CardNumber = card.Number;
            rs.Active = card.Active;
            rs.DateTime = DateTime.Now;
            rs.TransactionID = (iNextId++).ToString();
            if (!card.Active)
            {
                rs.Code = -1;
                rs.Message = "Карта заблокирована";
            }
            else
            {
                Tx tx = new Tx { ID = rs.TransactionID, Kind = rq.Operation, POS = sPos, Card = card, Cheque = rq.ChequeNumber ?? "", Date = rq.ChequeDate, Contract = rq.Contract, Summ = rq.Summ };
                switch (rq.Operation)
                {
                    case "balance":
                    case "get":
                        rs.Message = "Баланс карты, баллов: " + card.Balance.ToString(CultureInfo.InvariantCulture);
                        break;
                    case "purchase":
                    case "writeoff":
                        if (tx.Cheque != "" && Txs.Exists(t => t.Kind == "purchase" && !t.Cancelled && t.POS == sPos && t.Cheque == tx.Cheque && t.Date.Date == tx.Date.Date))
                        {
                            return Fail(-4, "Чек с этим номером уже проведен сегодня");
                        }
                        if (rq.Writeoff > card.Balance || rq.Writeoff < 0)
                        {
                            return Fail(-5, "Списание больше баланса карты");
                        }
                        tx.Writeoff = rq.Writeoff;
                        if (rq.Operation == "purchase")
                        {
                            tx.Charged = Math.Round((rq.Summ - rq.Writeoff) * dPercent / 100, 2);
                        }
                        Apply(tx, tx.Charged - tx.Writeoff);
                        break;
                    case "cancel":
                    case "rollback":
                        List<Tx> list = Txs.FindAll(t => !t.Cancelled && t.Card == card && (rq.Contract == null || t.Contract == rq.Contract) &&
                            (rq.Operation == "rollback" || t.ID == rq.TransactionID ||
                             (string.IsNullOrEmpty(rq.TransactionID) && t.Cheque == tx.Cheque && t.Date.Date == rq.PurchaseDate.Date)));
                        if (list.Count == 0 || (rq.Operation == "cancel" && list.Count > 1))
                        {
                            return Fail(-7, "Операция не найдена");
                        }
                        foreach (Tx t in list)
                        {
                            t.Cancelled = true;
                            card.Balance -= t.Delta;
                        }
                        break;
                    case "return":
                        string sOrig = string.IsNullOrEmpty(rq.PurchasePOS) ? sPos : rq.Organization + ";" + rq.BusinessUnit + ";" + rq.PurchasePOS;
                        Tx p = Txs.Find(t => t.Kind == "purchase" && !t.Cancelled && t.Card == card && t.POS == sOrig && t.Cheque == rq.PurchaseNumber &&
                            t.Date.Date == rq.PurchaseDate.Date && t.Contract == rq.Contract);
                        if (p == null)
                        {
                            return Fail(-7, "Покупка не найдена");
                        }
                        decimal dShare = p.Summ == 0 ? 0 : Math.Min(rq.Summ, p.Summ - p.Returned) / p.Summ;
                        p.Returned += Math.Min(rq.Summ, p.Summ - p.Returned);
                        tx.Charged = Math.Round(p.Writeoff * dShare, 2);
                        tx.Writeoff = Math.Round(p.Charged * dShare, 2);
                        rs.Returned = tx.Writeoff;
                        Apply(tx, tx.Charged - tx.Writeoff);
                        break;
                    default:
                        return Fail(-7, "Неизвестная операция " + rq.Operation);
                }
                rs.Charged = tx.Charged;
                rs.ActiveCharged = rs.Charged;
                rs.Writeoff = tx.Writeoff;
            }
            rs.Balance = card.Balance;
            return rs;
        }

        private void Apply(Tx tx, decimal dDelta)
        {
            tx.Delta = dDelta;
            tx.Card.Balance += dDelta;
            Txs.Add(tx);
        }
    }
}
