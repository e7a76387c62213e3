/*
 * Handles one POS's part of loyalty operations against a processing centre. Each operation starts
 * a fresh Sale through NewSale, builds a Request from it with NewRequest, and posts it as XML
 * through Send and Post. Check then copies the answer's card state and totals into Sale and a new
 * Transaction and hands back the answer's code. A write-off query computes the cap locally, and
 * Cheque(decimal) completes the pending sale within that cap. A purchase with no write-off that
 * can't be sent is appended to a queue file under cmn.mxqueue, and SendQueue resends it later.
 * Readers and Slip report the last Sale and Transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using SylaRia.XSF;

namespace SylaRia
{
    /// <summary>
    /// The client of the processing centre: XML over HTTP POST to «URL процессинга». Everything one
    /// POS's operation needs between calls lives in Sale and Transaction.
    /// </summary>
    internal class SylaRiaThread
    {
        /// <summary>
        /// Settings shared with the caller: endpoint, credentials, POS identity, limits, slip
        /// layout, working directory and the locks for the log and the queue.
        /// </summary>
        internal Common cmn;
        /// <summary>
        /// NewSale replaces this at the start of each card operation; the readers, Split and Slip
        /// all work from it.
        /// </summary>
        internal Sale Sale;
        /// <summary>
        /// Rebuilt by Check from each answer and by an offline purchase; it holds the transaction
        /// ID and the point totals that the readers return.
        /// </summary>
        internal Transaction Transaction;

        /// <summary>
        /// XML of the last attempted request and raw text of the last answer, for GetRequestString
        /// and GetResponseString; Send empties the answer when posting fails.
        /// </summary>
        private string sRequest = "";
        private string sResponse = "";
        /// <summary>
        /// Starts true and becomes false whenever Send gets no answer; SendQueue posts without
        /// touching it.
        /// </summary>
        private bool bOnline = true;

        /// <summary>
        /// Keyed by business unit and POS joined with ';', so each POS served through the same
        /// settings sees only its own last message.
        /// </summary>
        private Dictionary<string, string> messages = new Dictionary<string, string>();

        /// <summary>
        /// The operator message of the last operation on each POS, so that two POS's messages do not mix.
        /// </summary>
        internal string sMessage
        {
            get
            {
                string s;
                // A POS with no message stored yet reads as an empty string.
                return messages.TryGetValue(cmn.sBusinessUnit + ";" + cmn.sPOS, out s) ? s : "";
            }
            set
            {
                messages[cmn.sBusinessUnit + ";" + cmn.sPOS] = value;
            }
        }

        internal SylaRiaThread(Common cmnIn)
        {
            cmn = cmnIn;
        }

        /// <summary>
        /// The operations kept while the processing was unreachable; read from the queue file, so
        /// every SylaRiaThread of the process sees the same queue.
        /// </summary>
        internal Queue[] queue
        {
            get
            {
                // The lock is held only while the file is read, so the returned array is a
                // snapshot that later AddQueue or SendQueue calls do not update.
                cmn.mxqueue.WaitOne();
                try
                {
                    return LoadQueue();
                }
                finally
                {
                    cmn.mxqueue.ReleaseMutex();
                }
            }
        }

        #region Exchange
        /// <summary>
        /// Fills the header from cmn and, when a sale is pending, adds the card, cheque, sum,
        /// contract and lines; ChequeDate is the local time of building, which an offline purchase
        /// also keeps as its date.
        /// </summary>
        private Request NewRequest(string sOperation)
        {
            Request rq = new Request();
            rq.Operation = sOperation;
            rq.Program = cmn.sOrgName;
            rq.Organization = cmn.sOrganization;
            rq.BusinessUnit = cmn.sBusinessUnit;
            rq.POS = cmn.sPOS;
            rq.ChequeDate = DateTime.Now;
            if (Sale != null)
            {
                // The hash takes precedence, so a card given as a 16-digit PAN or as a
                // 40-character hash is sent only as its hash.
                rq.CardNumber = Sale.Card.CardHash != "" ? Sale.Card.CardHash : Sale.Card.CardNumber;
                rq.ChequeNumber = Sale.ChequeNumber;
                rq.Summ = Sale.ChequeSumm;
                rq.Contract = Sale.Contract;
                if (Sale.Items != null)
                {
                    rq.Items = new Position[Sale.Items.Length];
                    for (int i = 0; i < Sale.Items.Length; i++)
                    {
                        Item it = Sale.Items[i];
                        rq.Items[i] = new Position();
                        rq.Items[i].Number = it.PositionNumber;
                        rq.Items[i].Article = it.Article;
                        rq.Items[i].Name = it.ArticleName;
                        rq.Items[i].Price = it.Price;
                        rq.Items[i].Quantity = it.Quantity;
                        // Line sums go through ItemSumm, so a line with only price 12.50 and
                        // quantity 2 is sent with sum 25.00.
                        rq.Items[i].Summ = ItemSumm(it);
                        rq.Items[i].MinPayment = it.MinPayment;
                    }
                }
            }
            return rq;
        }

        /// <summary>
        /// Sends the request; null when the processing can't be reached.
        /// </summary>
        private Response Send(Request rq)
        {
            // sRequest is set before posting, so it holds the request even when the post fails.
            sRequest = Xml.ToXml(rq);
            string s = Post(sRequest);
            // No answer marks the client offline; any text at all marks it online again, whatever
            // its content.
            bOnline = s != null;
            if (s == null)
            {
                sResponse = "";
                return null;
            }
            sResponse = s;
            return Xml.FromXml<Response>(s);
        }

        private string Post(string sXml)
        {
            try
            {
                // Any exception here, including the WebException that GetResponse throws for an
                // HTTP error status, is logged and turned into null, so Send treats it exactly
                // like no connection.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(cmn.sURL);
                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                // iTimeout is in seconds: 30 gives 30000 ms for both the whole request and each
                // read or write.
                req.Timeout = cmn.iTimeout * 1000;
                req.ReadWriteTimeout = cmn.iTimeout * 1000;
                // Basic credentials are the UTF-8 bytes of domain, backslash, user, colon,
                // password, encoded in Base64.
                req.Headers["Authorization"] = "Basic " + Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(cmn.sDomain + "\\" + cmn.sUser + ":" + cmn.sPassword));
                if (cmn.bUseProxy)
                {
                    WebProxy myProxy = new WebProxy(cmn.sHttpProxy, cmn.iHttpPort);
                    myProxy.Credentials = new NetworkCredential(cmn.sProxyUser, cmn.sProxyPassword, cmn.sProxyDomain);
                    req.Proxy = myProxy;
                }
                else if (cmn.bDeleteProxy)
                {
                    // A null Proxy bypasses the system default proxy; with neither flag set the
                    // default proxy stays in use.
                    req.Proxy = null;
                }
                byte[] b = Encoding.UTF8.GetBytes(sXml);
                req.ContentLength = b.Length;
                using (Stream st = req.GetRequestStream())
                {
                    st.Write(b, 0, b.Length);
                }
                using (WebResponse resp = req.GetResponse())
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                WriteLog(Now() + " Нет связи с процессингом " + cmn.sURL + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Takes the card and the transaction from an answer; returns 0 or the code.
        /// </summary>
        private int Check(Response rs)
        {
            // No answer keeps the card counted as active and yields -1, the code every operation
            // returns when the processing can't be reached.
            if (rs == null)
            {
                Sale.Card.CardActive = true;
                sMessage = "Нет связи с процессингом";
                return -1;
            }
            // An empty card number in the answer keeps the number already known, e.g. when only a
            // hash was sent.
            if (rs.CardNumber != null && rs.CardNumber != "")
            {
                Sale.Card.CardNumber = rs.CardNumber;
            }
            Sale.Card.CardActive = rs.Active;
            Sale.Card.CardActiveBalance = rs.Balance;
            sMessage = rs.Message ?? "";
            // Every answer replaces Transaction, even one with a nonzero code, so the previous
            // transaction ID is no longer available to Cancel().
            Transaction = new Transaction();
            Transaction.Sale = Sale;
            Transaction.TransactionID = rs.TransactionID ?? "";
            Transaction.DateTime = rs.DateTime;
            Transaction.ChargedBonus = rs.Charged;
            Transaction.ActiveChargedBonus = rs.ActiveCharged;
            Transaction.WriteoffBonus = rs.Writeoff;
            Transaction.ReturnedBonus = rs.Returned;
            // Zero means success; any other code is passed through unchanged as the caller's
            // result.
            return rs.Code;
        }

        /// <summary>
        /// Starts a new sale for the card; false when the number is no programme card.
        /// </summary>
        private bool NewSale(string sCardNumber)
        {
            // Sale and Transaction are reset before the number is checked, so a rejected number
            // still clears the previous sale.
            Sale = new Sale();
            Transaction = new Transaction();
            Transaction.Sale = Sale;
            // A trimmed 40-character string is taken as a ready hash with no further check; 40 hex
            // characters is also what GetSHA1 produces.
            if (sCardNumber != null && sCardNumber.Trim().Length == 40)
            {
                Sale.Card.CardHash = sCardNumber.Trim();
                return true;
            }
            if (!CorrectNumber(ref sCardNumber))
            {
                sMessage = "Карта не является картой Польза";
                return false;
            }
            // After CorrectNumber only 13 or 16 digits remain: 16 digits are kept as the PAN and
            // sent as their SHA-1 hash, 13 digits are sent as the card number.
            if (sCardNumber.Length == 16)
            {
                Sale.Card.CardPAN = sCardNumber;
                Sale.Card.CardHash = GetSHA1(sCardNumber);
            }
            else
            {
                Sale.Card.CardNumber = sCardNumber;
            }
            return true;
        }
        #endregion

        #region Operations
        /// <summary>
        /// Balance query: the card's balance on success, otherwise the nonzero code, e.g. -3 for a
        /// number NewSale rejects or -1 with no connection.
        /// </summary>
        internal decimal Cheque(string sCardNumber)
        {
            if (!NewSale(sCardNumber))
            {
                return -3;
            }
            int code = Check(Send(NewRequest("balance")));
            if (code != 0)
            {
                return code;
            }
            return Sale.Card.CardActiveBalance;
        }

        internal decimal Cheque(string sCardNumber, string sChequeNumber, decimal dChequeSum, string sDiscountMode)
        {
            return ChequeItems(sCardNumber, sChequeNumber, sDiscountMode, null, dChequeSum, null);
        }

        internal decimal ChequeItems(string sCardNumber, string sChequeNumber, string sDiscountMode, Item[] itItems)
        {
            return ChequeItems(sCardNumber, sChequeNumber, sDiscountMode, itItems, ItemsSumm(itItems), null);
        }

        /// <summary>
        /// Common path of the public cheque methods: creates the cheque, then either completes it
        /// at once or queries the balance and caps the write-off.
        /// </summary>
        private decimal ChequeItems(string sCardNumber, string sChequeNumber, string sDiscountMode, Item[] itItems, decimal dSumm, string sContract)
        {
            if (!CreateCheque(sCardNumber, sChequeNumber, itItems, dSumm))
            {
                return -3;
            }
            Sale.Contract = sContract;
            // Mode "no" completes at once with no write-off and no "get" request; MaxWriteoff is
            // still 0 from the new Sale, so Cheque(0) passes its cap check.
            if (sDiscountMode == "no")
            {
                return Cheque(0);
            }
            Response rs = Send(NewRequest("get"));
            int code = Check(rs);
            if (code != 0)
            {
                return code;
            }
            // The cap is computed here from the balance in the answer, not read from the answer.
            Sale.MaxWriteoff = MaxWriteoff(rs.Balance);
            // Mode "max" completes immediately with the whole cap; any other mode returns the cap
            // and leaves the cheque pending for Cheque(decimal).
            if (sDiscountMode == "max")
            {
                return Cheque(Sale.MaxWriteoff);
            }
            sMessage = "Можно списать баллов: " + Decimal2StrPoint(Sale.MaxWriteoff);
            return Sale.MaxWriteoff;
        }

        /// <summary>
        /// The most that may be written off the pending cheque: within the balance, leaving the
        /// minimum payment of the cheque and of each item.
        /// </summary>
        private decimal MaxWriteoff(decimal dBalance)
        {
            // Minimum payment is the larger of the fixed minimum and the percentage: with dMinSumm
            // 1, dMinPercent 10 and a cheque of 1000 it is 100; bRound then rounds up to whole
            // units, otherwise to cents.
            decimal dMinPay = Math.Max(cmn.dMinSumm, Sale.ChequeSumm * cmn.dMinPercent / 100);
            dMinPay = cmn.bRound ? Math.Ceiling(dMinPay) : Math.Round(dMinPay, 2);
            // Continuing the example with a balance of 300: min(1000 - 100, 300) = 300.
            decimal dMax = Math.Min(Sale.ChequeSumm - dMinPay, dBalance);
            if (Sale.Items != null)
            {
                decimal dItems = 0;
                foreach (Item it in Sale.Items)
                {
                    dItems += Allowance(it);
                }
                // With lines, the sum of their allowances also limits the cap: allowances
                // totalling 250 bring 300 down to 250.
                dMax = Math.Min(dMax, dItems);
            }
            // A negative result becomes 0, and the rest is cut down, not rounded, to cents:
            // 123.456 gives 123.45.
            return dMax < 0 ? 0 : Math.Floor(dMax * 100) / 100;
        }

        internal bool CreateCheque(string sCardNumber, string sChequeNumber, decimal dChequeSum)
        {
            return CreateCheque(sCardNumber, sChequeNumber, null, dChequeSum);
        }

        internal bool CreateCheque(string sCardNumber, string sChequeNumber, Item[] itItems)
        {
            return CreateCheque(sCardNumber, sChequeNumber, itItems, ItemsSumm(itItems));
        }

        private bool CreateCheque(string sCardNumber, string sChequeNumber, Item[] itItems, decimal dSumm)
        {
            if (!NewSale(sCardNumber))
            {
                return false;
            }
            // A null cheque number is stored as an empty string.
            Sale.ChequeNumber = sChequeNumber ?? "";
            Sale.ChequeSumm = dSumm;
            // The caller's array is stored by reference, so Split later writes PaidByBonus into
            // the caller's own Item objects.
            Sale.Items = itItems;
            return true;
        }

        /// <summary>
        /// Completes the pending cheque with this write-off; returns the points written off (of a
        /// completed cheque or return: what it wrote off). With no link it is kept in the queue,
        /// with no write-off and an estimated accrual.
        /// </summary>
        internal decimal Cheque(decimal dDiscount)
        {
            // With no sale, or a sale without card (e.g. after FakeCN), there is nothing to
            // complete.
            if (Sale == null || (Sale.Card.CardNumber == "" && Sale.Card.CardHash == ""))
            {
                sMessage = "Нет чека для завершения";
                return -1;
            }
            // Completing an already completed sale sends nothing and returns the write-off
            // recorded before.
            if (Sale.Done)
            {
                return Transaction.WriteoffBonus;
            }
            // Sale.MaxWriteoff is set only by the "get" in ChequeItems; a cheque made with
            // CreateCheque alone keeps a cap of 0, so any positive write-off on it gets -5.
            if (dDiscount > Sale.MaxWriteoff)
            {
                sMessage = "Списание больше допустимого: " + Decimal2StrPoint(Sale.MaxWriteoff);
                return -5;
            }
            Request rq = NewRequest("purchase");
            rq.Writeoff = dDiscount;
            Response rs = Send(rq);
            if (rs == null)
            {
                // A write-off is not kept offline, so it ends as no connection (-1) and the cheque
                // stays pending for another try.
                if (dDiscount > 0)
                {
                    return Check(rs);
                }
                // Only a purchase with zero write-off is queued; it carries the request XML built
                // above, so resending repeats this cheque unchanged.
                AddQueue(rq, "Покупка, карта " + rq.CardNumber + ", чек " + rq.ChequeNumber);
                Transaction = new Transaction();
                Transaction.Sale = Sale;
                Transaction.DateTime = rq.ChequeDate;
                // Accrual is only estimated from dOffPercent: a cheque of 1234.56 at 5 gives
                // 61.728, rounded to 61.73; the queued transaction has no ID, so Cancel() returns
                // false for it.
                Transaction.ChargedBonus = Math.Round(Sale.ChequeSumm * cmn.dOffPercent / 100, 2);
                Transaction.ActiveChargedBonus = Transaction.ChargedBonus;
                Split(Sale.Items, 0);
                Sale.Done = true;
                sMessage = "Нет связи с процессингом, покупка будет отправлена позже";
                return 0;
            }
            // A nonzero code leaves Done false, so the same cheque may be completed again.
            int code = Check(rs);
            if (code != 0)
            {
                return code;
            }
            // Lines are split by the write-off the processing reports, which is what the caller
            // gets back.
            Split(Sale.Items, rs.Writeoff);
            Sale.Done = true;
            sMessage = "Списано баллов: " + Decimal2StrPoint(rs.Writeoff) + "\r\nНачислено баллов: " +
                Decimal2StrPoint(rs.Charged) + "\r\nБаланс: " + GetBalanceForPrint();
            return rs.Writeoff;
        }

        internal bool Cancel()
        {
            // Needs a transaction ID from the processing; an offline purchase has none.
            if (Transaction == null || Transaction.TransactionID == "")
            {
                return false;
            }
            // The card is read before Rollback runs, because NewSale inside it replaces Sale and
            // Transaction; a hash goes through NewSale's 40-character path.
            return Cancel(Transaction.Sale.Card.CardHash != "" ? Transaction.Sale.Card.CardHash : Transaction.Sale.Card.CardNumber,
                Transaction.TransactionID) == 0;
        }

        internal int Cancel(string sCardNumber, string sTransactionID)
        {
            return Rollback(sCardNumber, null, sTransactionID, null, DateTime.Now, "cancel");
        }

        /// <summary>
        /// Operation "cancel" undoes one transaction by its ID; "rollback" is sent with a contract
        /// and no ID. The result is Check's code, or -3 for a rejected card.
        /// </summary>
        private int Rollback(string sCardNumber, string sContract, string sTransactionID, string sChequeNumber, DateTime dtDateTime, string sOperation)
        {
            if (!NewSale(sCardNumber))
            {
                return -3;
            }
            Sale.ChequeNumber = sChequeNumber;
            Sale.Contract = sContract;
            Request rq = NewRequest(sOperation);
            rq.TransactionID = sTransactionID;
            rq.PurchaseDate = dtDateTime;
            return Check(Send(rq));
        }

        internal decimal GoodsReturn(string sCardNumber, string sReturnNumber, decimal dReturnSum, string sPurchaseNumber, DateTime dtPurchaseDate)
        {
            return Return(sCardNumber, null, sReturnNumber, sPurchaseNumber, dtPurchaseDate, null, dReturnSum, "");
        }

        internal decimal Refund(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, decimal dReturnSum, string pos)
        {
            return Return(sCardNumber, null, sReturnNumber, sPurchaseNumber, dtPurchaseDate, null, dReturnSum, pos);
        }

        internal decimal GoodsReturnItems(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, Item[] itItems)
        {
            return Return(sCardNumber, null, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems, ItemsSumm(itItems), "");
        }

        internal decimal GoodsReturnItemsDiff(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, Item[] itItems, string pos)
        {
            return Return(sCardNumber, null, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems, ItemsSumm(itItems), pos);
        }

        /// <summary>
        /// Return of (part of) the purchase with this number and date, made on this POS or on POS
        /// pos; returns the points taken back.
        /// </summary>
        private decimal Return(string sCardNumber, string sContract, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, Item[] itItems, decimal dSumm, string pos)
        {
            // The return is built as a new cheque carrying the return's number and sum; the
            // original purchase is named by its number, date and POS.
            if (!CreateCheque(sCardNumber, sReturnNumber, itItems, dSumm))
            {
                return -3;
            }
            Sale.Contract = sContract;
            Request rq = NewRequest("return");
            rq.PurchaseNumber = sPurchaseNumber;
            rq.PurchaseDate = dtPurchaseDate;
            // Empty pos means the purchase was made on this POS.
            rq.PurchasePOS = pos;
            Response rs = Send(rq);
            int code = Check(rs);
            if (code != 0)
            {
                return code;
            }
            // Done is set, so a later Cheque(decimal) on this sale returns
            // Transaction.WriteoffBonus without sending anything.
            Sale.Done = true;
            sMessage = "Возврат: списано с карты баллов: " + Decimal2StrPoint(rs.Returned) + "\r\nБаланс: " + GetBalanceForPrint();
            return rs.Returned;
        }
        #endregion

        #region Contract
        /// <summary>
        /// Direct write-off under a contract; it is not bounded by MaxWriteoff, and the result is
        /// the write-off the answer reports.
        /// </summary>
        internal decimal ContractWriteoff(string sCardNumber, string sContractNumber, decimal dWriteoffSumm)
        {
            if (!NewSale(sCardNumber))
            {
                return -3;
            }
            Sale.Contract = sContractNumber;
            Request rq = NewRequest("writeoff");
            rq.Writeoff = dWriteoffSumm;
            int code = Check(Send(rq));
            if (code != 0)
            {
                return code;
            }
            return Transaction.WriteoffBonus;
        }

        /// <summary>
        /// Contract cheques use mode "no", so they are completed at once with no write-off.
        /// </summary>
        internal decimal ContractCheque(string sCardNumber, string sContractNumber, string sChequeNumber, decimal dSumm)
        {
            return ChequeItems(sCardNumber, sChequeNumber, "no", null, dSumm, sContractNumber);
        }

        internal decimal ContractChequeItems(string sCardNumber, string sContractNumber, string sChequeNumber, Item[] itItems)
        {
            return ChequeItems(sCardNumber, sChequeNumber, "no", itItems, ItemsSumm(itItems), sContractNumber);
        }

        /// <summary>
        /// The int code from Rollback is returned as a decimal.
        /// </summary>
        internal decimal ContractRollback(string sCardNumber, string sContractNumber, string sTransactionID, string sChequeNumber, DateTime dtDateTime)
        {
            return Rollback(sCardNumber, sContractNumber, sTransactionID, sChequeNumber, dtDateTime, "cancel");
        }

        internal decimal ContractFullRollback(string sCardNumber, string sContractNumber)
        {
            return Rollback(sCardNumber, sContractNumber, null, null, DateTime.Now, "rollback");
        }

        internal decimal ContractReturn(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, Item[] itItems)
        {
            return Return(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, itItems, ItemsSumm(itItems), "");
        }

        internal decimal ContractReturn(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, decimal dSumm)
        {
            return Return(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, null, dSumm, "");
        }
        #endregion

        #region Items
        /// <summary>
        /// What the line costs: the discounted sum, else the sum, else price times quantity.
        /// </summary>
        private static decimal ItemSumm(Item it)
        {
            // A zero field counts as unset and falls through: with SummDiscounted 0, Summ 0, price
            // 12.50 and quantity 2 the line costs 25.00. A line really discounted to 0 therefore
            // falls back to Summ.
            return it.SummDiscounted != 0 ? it.SummDiscounted : it.Summ != 0 ? it.Summ : it.Price * it.Quantity;
        }

        private static decimal Allowance(Item it)
        {
            // Never negative: a line costing 100 with MinPayment 120 allows 0.
            return Math.Max(0, ItemSumm(it) - it.MinPayment);
        }

        private static decimal ItemsSumm(Item[] itItems)
        {
            decimal d = 0;
            if (itItems != null)
            {
                foreach (Item it in itItems)
                {
                    d += ItemSumm(it);
                }
            }
            return d;
        }

        /// <summary>
        /// Spreads the write-off over the items in proportion to what each may have paid by points.
        /// </summary>
        private static Item[] Split(Item[] itItems, decimal dDiscount)
        {
            // A null array yields an empty one, so a cheque without lines is split into nothing.
            if (itItems == null)
            {
                return new Item[0];
            }
            decimal dAll = 0;
            foreach (Item it in itItems)
            {
                dAll += Allowance(it);
            }
            decimal dRest = dDiscount;
            for (int i = 0; i < itItems.Length; i++)
            {
                // Each line's share is rounded to cents: a write-off of 10 over three equal
                // allowances gives 3.33 and 3.33.
                decimal d = dAll == 0 ? 0 : Math.Round(dDiscount * Allowance(itItems[i]) / dAll, 2);
                // The last line takes what remains (3.34 in that example), so the shares always
                // add up to the write-off; Min stops earlier lines from taking more than is left.
                itItems[i].PaidByBonus = i == itItems.Length - 1 ? dRest : Math.Min(d, dRest);
                dRest -= itItems[i].PaidByBonus;
            }
            return itItems;
        }

        internal Item[] GetBonusByItems()
        {
            if (Sale == null || Sale.Items == null)
            {
                return new Item[0];
            }
            // Shallow copies, so changing the returned items does not change the sale's lines.
            return Array.ConvertAll(Sale.Items, it => it.Copy());
        }

        internal Item[] PreGetBonusByItems(decimal dDiscount)
        {
            if (Sale == null)
            {
                return new Item[0];
            }
            // The preview writes PaidByBonus into the pending lines themselves; completing the
            // cheque overwrites them with the actual split.
            return Split(Sale.Items, dDiscount);
        }
        #endregion

        #region Readers
        internal decimal GetPoints()
        {
            return Transaction == null ? 0 : Transaction.ChargedBonus;
        }

        internal decimal GetPointsRet()
        {
            return Transaction == null ? 0 : Transaction.ReturnedBonus;
        }

        internal string GetBalanceForPrint()
        {
            return Sale == null ? "0.00" : Sale.Card.CardActiveBalance.ToString("0.00", CultureInfo.InvariantCulture);
        }

        internal string GetMessage()
        {
            return sMessage;
        }

        internal string GetTransactionID()
        {
            return Transaction == null ? "" : Transaction.TransactionID;
        }

        internal Transaction GetTransaction()
        {
            return Transaction;
        }

        internal string GetCardNumber()
        {
            return Sale == null ? "" : Sale.Card.CardNumber;
        }

        internal string GetCardHASH()
        {
            return Sale == null ? "" : Sale.Card.CardHash;
        }

        internal string GetCardPAN()
        {
            return Sale == null ? "" : Sale.Card.CardPAN;
        }

        internal bool IsCardActive()
        {
            // Reports active when there is no sale at all.
            return Sale == null || Sale.Card.CardActive;
        }

        internal bool GetOnline()
        {
            return bOnline;
        }

        internal string GetRequestString()
        {
            return sRequest;
        }

        internal string GetResponseString()
        {
            return sResponse;
        }

        internal string GetPrint()
        {
            return Slip(false);
        }

        internal string GetPrintItems()
        {
            return Slip(true);
        }

        /// <summary>
        /// The slip of the last operation: as wide as «Слип 30 символов» or «Ширина чека, мм» allow,
        /// with the POS's name and address as its header.
        /// </summary>
        private string Slip(bool bItems)
        {
            if (Transaction == null)
            {
                return "";
            }
            // Without bWideSlip the width scales from paper millimetres, 32 characters per 58 mm:
            // 58 gives 32, 80 gives 2560 / 58 = 44.
            int w = cmn.bWideSlip ? 30 : cmn.iSlipWidth * 32 / 58;
            StringBuilder sb = new StringBuilder();
            foreach (string s in new string[] { cmn.sPOSName, cmn.sPOSAddress, "Программа \"ПОЛЬЗА\"" })
            {
                if (s != null && s != "")
                {
                    // Longer header lines are cut to the width; shorter ones are centred: width 32
                    // and length 10 pad to 21, i.e. 11 spaces.
                    sb.Append(s.Length >= w ? s.Substring(0, w) : s.PadLeft((w + s.Length) / 2)).Append("\r\n");
                }
            }
            sb.Append(SlipLine("Карта", GetCardNumber() != "" ? GetCardNumber() : GetCardPAN(), w));
            sb.Append(SlipLine("Чек", Sale.ChequeNumber, w));
            sb.Append(SlipLine("Операция", Transaction.TransactionID, w));
            if (bItems)
            {
                foreach (Item it in GetBonusByItems())
                {
                    sb.Append(SlipLine(it.ArticleName != null && it.ArticleName != "" ? it.ArticleName : it.Article, Decimal2StrPoint(it.PaidByBonus), w));
                }
            }
            sb.Append(SlipLine("Списано баллов", Decimal2StrPoint(Transaction.WriteoffBonus), w));
            sb.Append(SlipLine("Начислено баллов", Decimal2StrPoint(Transaction.ChargedBonus), w));
            sb.Append(SlipLine("Баланс", GetBalanceForPrint(), w));
            // The operator message goes on the slip only when bPrintMessage is set.
            if (cmn.bPrintMessage && sMessage != "")
            {
                sb.Append(sMessage).Append("\r\n");
            }
            return sb.ToString();
        }

        private static string SlipLine(string sLeft, string sRight, int w)
        {
            sRight = sRight ?? "";
            sLeft = (sLeft ?? "") + ":";
            // Label and value share a line, value right-aligned: width 32 and label "Чек:" pad the
            // value to 28. If they don't fit with one space between, the value moves right-aligned
            // to its own line; PadLeft doesn't cut, so an overlong value stays overlong.
            if (sLeft.Length + sRight.Length + 1 > w)
            {
                return sLeft + "\r\n" + sRight.PadLeft(w) + "\r\n";
            }
            return sLeft + sRight.PadLeft(w - sLeft.Length) + "\r\n";
        }
        #endregion

        #region Card
        /// <summary>
        /// Normalises the number (spaces dropped) and checks it: 13 digits with a right EAN-13 check
        /// digit, or a 16-digit bank card number.
        /// </summary>
        internal bool CorrectNumber(ref string sCardNumber)
        {
            if (sCardNumber == null)
            {
                return false;
            }
            // Only spaces are removed; other whitespace is trimmed from the ends, and any
            // remaining non-digit fails the check.
            string s = sCardNumber.Replace(" ", "").Trim();
            foreach (char c in s)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            if (s.Length == 13)
            {
                int iSum = 0;
                // Weights 1 and 3 alternate from the first digit; e.g. "000000000001" sums to 3,
                // so the check digit must be (10 - 3) % 10 = 7, giving "0000000000017".
                for (int i = 0; i < 12; i++)
                {
                    iSum += (s[i] - '0') * (i % 2 == 0 ? 1 : 3);
                }
                if ((10 - iSum % 10) % 10 != s[12] - '0')
                {
                    return false;
                }
            }
            else if (s.Length != 16)
            {
                // Any length other than 13 or 16, including an empty string, fails.
                return false;
            }
            // The caller's number is replaced by the normalised digits only when the check passes.
            sCardNumber = s;
            return true;
        }

        internal void FakeCN()
        {
            // Leaves an empty sale with no card and no transaction, so Cheque(decimal) reports no
            // cheque and Slip prints nothing.
            Sale = new Sale();
            Transaction = null;
        }

        internal string GetSHA1(string s)
        {
            byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(s));
            // BitConverter gives uppercase hex pairs with dashes; removing the dashes leaves 40
            // characters, lowercased unless bHashUpperCase.
            string sHash = BitConverter.ToString(hash).Replace("-", "");
            return cmn.bHashUpperCase ? sHash : sHash.ToLower();
        }
        #endregion

        #region Queue
        private string QueueFile()
        {
            // sWorkDir is joined without a separator, so it must end with one.
            return cmn.sWorkDir + "queue.dat";
        }

        private Queue[] LoadQueue()
        {
            if (!File.Exists(QueueFile()))
            {
                return new Queue[0];
            }
            using (FileStream fs = new FileStream(QueueFile(), FileMode.Open))
            {
                return (Queue[])new BinaryFormatter().Deserialize(fs);
            }
        }

        private void SaveQueue(Queue[] q)
        {
            using (FileStream fs = new FileStream(QueueFile(), FileMode.Create))
            {
                new BinaryFormatter().Serialize(fs, q);
            }
        }

        private void AddQueue(Request rq, string sLog)
        {
            cmn.mxqueue.WaitOne();
            try
            {
                // Load, append and save all run under cmn.mxqueue, so appends from other holders
                // of that lock can't lose each other's entries.
                Queue[] q = LoadQueue();
                Queue[] q2 = new Queue[q.Length + 1];
                q.CopyTo(q2, 0);
                q2[q.Length].sMode = rq.Operation;
                q2[q.Length].sXMLData = Xml.ToXml(rq);
                q2[q.Length].sLog = sLog;
                // sTransaction keeps the cheque number, since an offline purchase has no
                // transaction ID.
                q2[q.Length].sTransaction = rq.ChequeNumber;
                SaveQueue(q2);
                WriteLog(Now() + " Операция сохранена для отправки: " + sLog);
            }
            finally
            {
                cmn.mxqueue.ReleaseMutex();
            }
        }

        /// <summary>
        /// Sends the kept operations in their order and drops the sent ones; stops at the first that
        /// can't be sent. Runs on the queue thread, so it never throws.
        /// </summary>
        internal void SendQueue()
        {
            try
            {
                cmn.mxqueue.WaitOne();
                try
                {
                    Queue[] q = LoadQueue();
                    int iSent = 0;
                    while (iSent < q.Length)
                    {
                        // Posts directly instead of through Send, so bOnline, sRequest and
                        // sResponse keep describing the last live operation.
                        string s = Post(q[iSent].sXMLData);
                        if (s == null)
                        {
                            // The error count is saved because the failed entry is the first one
                            // kept in the rest.
                            q[iSent].iErrors++;
                            break;
                        }
                        Response rs = Xml.FromXml<Response>(s);
                        WriteLog(Now() + " Отправлена сохраненная операция: " + q[iSent].sLog + ", код " + rs.Code);
                        // Any answer counts as sent whatever its code; the code is only logged.
                        iSent++;
                    }
                    Queue[] rest = new Queue[q.Length - iSent];
                    Array.Copy(q, iSent, rest, 0, rest.Length);
                    // An empty queue is not written back, so no file is created for it.
                    if (q.Length > 0)
                    {
                        SaveQueue(rest);
                    }
                }
                finally
                {
                    cmn.mxqueue.ReleaseMutex();
                }
            }
            catch (Exception e)
            {
                // An exception before SaveQueue, e.g. from parsing an answer, leaves the file as
                // it was, so no entry is dropped; the inner finally has already released the lock.
                try
                {
                    WriteLog(Now() + " Ошибка отправки очереди: " + e.Message);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Utils
        internal void WriteLog(string sText)
        {
            cmn.mx.WaitOne();
            try
            {
                // Entries are separated by a blank line, and the lock keeps concurrent writers
                // from interleaving.
                File.AppendAllText(cmn.sWorkDir + "sylaria.log", sText + "\r\n\r\n");
            }
            finally
            {
                cmn.mx.ReleaseMutex();
            }
        }

        private static string Now()
        {
            return DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
        }

        private static string Decimal2StrPoint(decimal d)
        {
            // Invariant culture always uses a dot, and the decimal's own scale is kept: 12.5
            // prints as "12.5", 12.50 as "12.50".
            return d.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
