/*
 * Adapts a loyalty-card interface exposed to COM callers onto a SylaRia.SylaRia service object
 * held in lc. Each protocol method turns request collections into service calls and fills the
 * response object with card-info items, operator and cheque messages and transaction data. Init or
 * Initialize must run first to create lc, and Finalize closes and clears it. The AuthPoints
 * methods either query the balance for a points payment, or send the cheque with action "get" and
 * then make a one-argument Cheque call with the "N" payment total. The _Dloycon AuthPoints
 * variants then append a line to a transaction file, and the Refund methods search that file by
 * original transaction ID for the receipt and date to return against. Amounts cross the caller
 * boundary as integer hundredths and are divided or multiplied by 100 at each service call.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

namespace profit
{
    /// <summary>
    /// COM-visible class with no generated class interface. Callers reach it only through _Dloycon
    /// and ISylaRiaCtrl. Amounts exchanged with callers are integer hundredths; amounts exchanged
    /// with the service are in currency units.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class SylaRiaCtrl : _Dloycon, ISylaRiaCtrl
    {
        /// <summary>
        /// The transaction log file; Initialize puts it in the work directory, Init leaves it in
        /// the process's current directory.
        /// </summary>
        string sTransactFile = "tr.sav";

        public string ConnectionString { get; set; }
        /// <summary>
        /// Terminal, Location and PartnerID are copied into the Transaction of every successful
        /// AuthPoints and Refund response. Nothing in this class assigns them, so they hold
        /// whatever the caller set, or null.
        /// </summary>
        public string Terminal { get; set; }
        public string Location { get; set; }
        public string PartnerID { get; set; }
        public int FlushTimeout { get; set; }
        public int BackgndFlushPeriod { get; set; }
        public int ConnectTimeout { get; set; }
        public int SendRecvTimeout { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserId { get; set; }
        public string ProxyUserPass { get; set; }
        public string CertSubjectName { get; set; }
        public string CertIssuerName { get; set; }
        public string CertFilePath { get; set; }
        public string KeyFilePath { get; set; }
        public string KeyPassword { get; set; }

        /// <summary>
        /// Null until Init or Initialize runs, and null again after Finalize. The protocol methods,
        /// Flush, GetVersion and SHA1 dereference it, so an initializer has to be called first. The
        /// factories, the Find helpers and GetErrorMessage do not touch it.
        /// </summary>
        internal SylaRia.SylaRia lc;

        /// <summary>
        /// Leaves lc null. Construction does no work, so a COM caller can create the object and set
        /// properties before choosing Init or Initialize.
        /// </summary>
        public SylaRiaCtrl()
        {
            
        }

        /// <summary>
        /// Creates the service object only when none exists, giving it a fixed working directory. A
        /// second call, or a call after Initialize, returns 0 and changes nothing. sTransactFile is
        /// not touched here, so the transaction file stays relative to the process's current
        /// directory.
        /// </summary>
        public int Init()
        {
            if (lc == null)
            {
                lc = new SylaRia.SylaRia();
                // SetWorkDir is called before lc.Init, so the directory is already set when the
                // service object initialises.
                lc.SetWorkDir("c:\\temp");
                lc.Init();
                // Logging happens only inside the guard, so repeated Init calls leave a single
                // "Initialize" entry per created object.
                lc.WriteLog("Initialize");
            }
            return 0;
        }

        /// <summary>
        /// Like Init, this acts only when lc is null and otherwise returns 0 with no change.
        /// Because the guard wraps everything, the transaction file location can change only at the
        /// first initialization or after Finalize has cleared lc.
        /// </summary>
        public int Initialize(string sWorkDir)
        {
            if (lc == null) {
                // A null or empty sWorkDir leaves sTransactFile at its relative default. The same
                // value is still passed on to lc.Initialize below.
                if (!String.IsNullOrEmpty(sWorkDir))
                {
                    // Path.Combine inserts the separator when it is needed. For example, "work"
                    // gives "work\tr.sav", so SaveTransactionData and FindDataByTrId both use the
                    // file inside the work directory.
                    sTransactFile = System.IO.Path.Combine(sWorkDir, "tr.sav");
                }
                lc = new SylaRia.SylaRia();
                // Unlike Init, the working directory goes to the service object through
                // Initialize(sWorkDir) rather than SetWorkDir followed by Init().
                lc.Initialize(sWorkDir);
                lc.WriteLog("Initialize");                
            }
            return 0;
        }

        /// <summary>
        /// Closes the service object and clears lc, so Init or Initialize called afterwards
        /// creates a new one. Calling this before either initializer throws
        /// NullReferenceException.
        /// </summary>
        public int Finalize()
        {
            lc.WriteLog("Finalize");
            lc.Close();
            lc = null;
            return 0;
        }

        /// <summary>
        /// Looks up the balance for ClientID. On a non-negative result it sets
        /// arsResponse.TransactionID and appends five items, AB, BNS, BNS_DELAY, CS and EAN13, all
        /// with Type "S" and Relation "T". On a negative code it returns early and leaves
        /// arsResponse untouched. Returns 0 on success.
        /// </summary>
        public int GetInfo(string ClientID, int ClientIDType, _DloyconAuthResponseData arsResponse)
        {
            lc.WriteLog("GetInfo: Begin");
            // GetBalance100 returns hundredths, or a negative code. Codes -1, -2 and -3 are
            // translated as in GetInfo_V1, and any other code to -991.
            int Balance = lc.GetBalance100(ClientID);
            lc.WriteLog("GetInfo: GetBalance = " + Balance.ToString());
            // Only negative values are codes. Zero is a valid balance and goes on to fill the
            // response like any other.
            if (Balance < 0)
            {
                switch (Balance)
                {
                    case -1:
                        // Code -1 is split by card state: an inactive card gives -162 and an
                        // active one gives the generic -991. Each translated code has its own text
                        // in GetErrorMessage.
                        if (!lc.IsCardActive())
                        {
                            return -162;
                        }
                        return -991;
                    case -2: return -258;
                    case -3: return -214;
                    default: return -991;
                }
            }

            // GetTransaction is reached only after a non-negative balance. The card balance and
            // number below come from tr, not from the Balance value returned above.
            SylaRia.Transaction tr = lc.GetTransaction();
            lc.WriteLog("GetInfo: TransactionID = " + lc.GetTransactionID());
            // The response carries the service's transaction ID. GetTransactionID is called again
            // here instead of reusing the value just logged.
            arsResponse.TransactionID = lc.GetTransactionID();

            _DloyconCardInfoItem newItem;

            // Each item is a fresh DCardInfoItem. Reassigning newItem for the next entry therefore
            // does not change items already added to CardInfo.
            newItem = new DCardInfoItem();
            newItem.Name = "AB";
            // Whole hundredths, as BNS in GetInfo_V1: 12.345 becomes "1234".
            newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new DCardInfoItem();
            newItem.Name = "BNS";
            // BNS carries exactly the same truncated hundredths as AB, computed a second time from
            // the same field.
            newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new DCardInfoItem();
            newItem.Name = "BNS_DELAY";
            // BNS_DELAY is always "0" in the info methods. Only the AuthPoints and Refund methods
            // put amounts into it.
            newItem.Value = "0";
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new DCardInfoItem();
            newItem.Name = "CS";
            // CS is "A" for an active card and "R" otherwise. IsCardActive is asked again here,
            // separately from the -1 branch above.
            if (lc.IsCardActive())
            {
                newItem.Value = "A";
            }
            else
            {
                newItem.Value = "R";
            }
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new DCardInfoItem();
            newItem.Name = "EAN13";
            // EAN13 comes from the transaction's card number, not from the ClientID argument, so
            // the two can differ in form.
            newItem.Value = tr.Sale.Card.CardNumber;
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            lc.WriteLog("GetInfo: exit OK");

            return 0;
        }

        /// <summary>
        /// Same result as GetInfo, but ClientID comes from arqRequest, and the request and its
        /// ClientID are checked for null first. In the switch below, a negative code other than -1,
        /// -2 or -3 has no case, so execution leaves the switch and the response is filled from the
        /// transaction as on success.
        /// </summary>
        public int GetInfo_V1(_DloyconAuthRequestData arqRequest, _DloyconAuthResponseData arsResponse)
        {
            lc.WriteLog("GetInfo_V1: Begin");
            // Both null checks return -911 after the Begin log line and before any service call.
            // GetErrorMessage has no case for -911, so callers get its default text.
            if (arqRequest == null)
            {
                return -911;
            }
            if (arqRequest.ClientID == null)
            {
                return -911;
            }

            int Balance = lc.GetBalance100(arqRequest.ClientID);
            lc.WriteLog("GetInfo_V1: GetBalance = " + Balance.ToString());
            // Codes -1, -2 and -3 map exactly as in GetInfo. Only the treatment of unlisted
            // negative codes differs.
            if (Balance < 0)
            {
                switch (Balance)
                {
                    case -1: 
                        if (!lc.IsCardActive())
                        {
                            return -162;
                        }
                        return -991;

                    case -2: return -258;
                    case -3: return -214;
                }
            }

            // As in GetInfo, the transaction is read only after the balance check, and the items
            // take their values from tr.
            SylaRia.Transaction tr = lc.GetTransaction();
            lc.WriteLog("GetInfo_V1: TransactionID = " + lc.GetTransactionID());
            // заполнить Card-InfoItem
            arsResponse.TransactionID = lc.GetTransactionID();

            _DloyconCardInfoItem newItem;

            newItem = new DCardInfoItem();
            newItem.Name = "AB";
            // Same truncation as the BNS line below. For example, 0.999 currency units becomes
            // "99".
            newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new DCardInfoItem();
            newItem.Name = "BNS";
            // The int cast truncates to a whole number of hundredths. For example, 12.345 becomes 1234.
            newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new DCardInfoItem();
            // A constant zero, as in GetInfo. The AuthPoints methods put amounts in BNS_DELAY
            // instead.
            newItem.Name = "BNS_DELAY";
            newItem.Value = "0";
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new DCardInfoItem();
            newItem.Name = "CS";
            // The card state is queried again rather than taken from the earlier -1 branch, so a
            // card that passed the balance check can still report "R" here.
            if (lc.IsCardActive())
            {
                newItem.Value = "A";
            }
            else
            {
                newItem.Value = "R";
            }
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new DCardInfoItem();
            newItem.Name = "EAN13";
            // The EAN13 value is the service's card number, so it is not guaranteed to equal
            // arqRequest.ClientID.
            newItem.Value = tr.Sale.Card.CardNumber;
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            lc.WriteLog("GetInfo_V1: exit OK");

            return 0;
        }

        /// <summary>
        /// Handles a purchase in one of two ways, chosen by the payment list. If an item has
        /// PayMeans "P", the first such item decides the whole call: the balance is queried, and
        /// either write-off items are returned with 0 or -151 is returned, with no cheque sent and
        /// nothing saved. Otherwise the cheque is sent with action "get", the "N" payment total
        /// goes to a second Cheque call, and SaveTransactionData records the transaction. Returns 0
        /// or 1 on success and -991 on a negative service result.
        /// </summary>
        public int AuthPoints(_DloyconAuthRequestData arqRequest, _DloyconAuthResponseData arsResponse)
        {
            lc.WriteLog("AuthPoints: Begin");

            // The Payment, Cheque and Extensions collections are all read by index from 0 to
            // GetCount() - 1. An empty Payment list skips straight to the cheque path.
            int PaymentCount = arqRequest.Payment.GetCount();
            // FullPayed sums the Amounts of "N" payments in hundredths, and CurPayed sums every
            // non-"P" payment. For example, "N" items of 1000 and 250 give FullPayed 1250.
            int FullPayed = 0;
            int CurPayed = 0;
            int Balance;
            // Writeoff is the request total in hundredths. Convert.ToInt32 throws when Amount
            // cannot be converted to an Int32.
            int Writeoff = Convert.ToInt32(arqRequest.Amount);

            // RECEIPT starts empty. A RECEIPT parameter in the extensions may set it, and
            // otherwise lc.Now() supplies a value before the request is sent.
            string RECEIPT = "";

            _DloyconPaymentItem pm;

            for (int i = 0; i < PaymentCount; i++)
            {
                pm = (_DloyconPaymentItem)arqRequest.Payment.GetItem(i);

                lc.WriteLog("AuthPoints: PayMeans: " + pm.PayMeans + " Amount: " + pm.Amount);

                // Both outcomes of this branch return, so payment items after the first "P" one
                // are never read, and "N" amounts gathered before it are not used.
                if (pm.PayMeans == "P")
                {
                    lc.WriteLog("AuthPoints: Writeoff");

                    // The service reports amounts in currency units with fractions. Multiplying by
                    // 100 converts to hundredths, and the int cast truncates toward zero. For
                    // example, 12.34 becomes 1234 and 12.349 becomes 1234. The 1000000 * 100
                    // limit (100,000,000) is sent with action "get" and an empty receipt to query
                    // the available balance.
                    Balance = (int)(lc.Cheque(arqRequest.ClientID, "", 1000000 * 100, "get") * 100);
                    // MaxChequePoints is set from the query even when the balance then proves too
                    // small and -151 is returned.
                    arsResponse.MaxChequePoints = (Balance).ToString();

                    // The check uses this item's own Amount, and both sides are hundredths; equal
                    // values pass. For example, Balance 5000 with Amount 5000 continues, and
                    // Amount 5001 returns -151.
                    if (Balance >= Convert.ToInt32(pm.Amount))
                    {
                        SylaRia.Transaction tr = lc.GetTransaction();

                        arsResponse.Transaction.ID = tr.TransactionID;
                        arsResponse.Transaction.Location = Location;
                        arsResponse.Transaction.Terminal = Terminal;
                        arsResponse.Transaction.PartnerID = PartnerID;
                        arsResponse.Transaction.ClientID = arqRequest.ClientID;
                        arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                        // The format gives a 14-digit timestamp, from year down to seconds, in
                        // 24-hour time.
                        arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                        arsResponse.TransactionID = tr.TransactionID;

                        _DloyconCardInfoItem newItem;

                        newItem = new DCardInfoItem();
                        newItem.Name = "AB";
                        // AB and BNS report the balance left after the request total, not after
                        // the P item's Amount. For example, Balance 50000 and Writeoff 12000 give
                        // "38000".
                        newItem.Value = (Balance - Writeoff).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = (Balance - Writeoff).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS_DELAY";
                        // BNS_DELAY takes the P item's Amount exactly as given, for both the "S"
                        // entry and the "C" entry below.
                        newItem.Value = pm.Amount.ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "AB";
                        // Multiplying by -1 marks the change as a decrease: Writeoff 12000 gives
                        // "-12000" for the "C" items of AB and BNS.
                        newItem.Value = (-1 * Writeoff).ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = (-1 * Writeoff).ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS_DELAY";
                        newItem.Value = pm.Amount.ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "CS";
                        // CS is "A" here without calling IsCardActive. The balance query
                        // succeeding is the only check made.
                        newItem.Value = "A";
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "EAN13";
                        // The card number comes from GetCardEAN13 rather than from tr.Sale.Card,
                        // as it does in GetInfo.
                        newItem.Value = lc.GetCardEAN13();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        // The request's Cheque and Extensions are handed back unchanged in the
                        // response.
                        arsResponse.Cheque = arqRequest.Cheque;

                        arsResponse.Extensions = arqRequest.Extensions;

                        string szMessage = "С Карты Программы \"ПОЛЬЗА\"\r\n";
                        szMessage += "№ " + arqRequest.ClientID + "\r\n";
                        // Writeoff is shown in currency units using the current culture. For
                        // example, 12000 prints as "120" and 12050 as "120.5" or "120,5".
                        szMessage += "Списано баллов: " + (Writeoff / 100.0).ToString() + "\r\n";

                        arsResponse.OperatorMessage = szMessage;
                        // The same text goes into both OperatorMessage and ChequeMessage.
                        arsResponse.ChequeMessage = szMessage;

                        return 0;
                    }
                    else
                    {
                        // Both messages take their text from GetErrorMessage(-151), so the text
                        // always agrees with the code returned.
                        arsResponse.OperatorMessage = GetErrorMessage(-151);
                        arsResponse.ChequeMessage = GetErrorMessage(-151);
                        return -151;
                    }
                }
                else
                {
                    // Any PayMeans other than "P" and "N" adds to CurPayed only, and FullPayed
                    // stays unchanged.
                    if (pm.PayMeans == "N")
                    {
                        FullPayed += Convert.ToInt32(pm.Amount);
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                    else
                    {
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                }
            }

            // Analize Cheque
            lc.WriteLog("AuthPoints: Fill Items");
            int ChequeCount = arqRequest.Cheque.GetCount();
            // One service Item is built per cheque line, numbered from 1 in request order. An
            // empty cheque gives an empty array and selects the Amount-based request below.
            SylaRia.Item[] Items = new SylaRia.Item[ChequeCount];

            for (int i = 0; i < ChequeCount; i++)
            {
                _DloyconChequeItem val = (_DloyconChequeItem)arqRequest.Cheque.GetItem(i);
                Items[i] = new SylaRia.Item();

                Items[i].PositionNumber = i + 1;

                string ss = val.Product;
                // Product codes longer than 12 characters are cut to their first 12. A null
                // Product throws NullReferenceException at the Length check.
                if (ss.Length > 12)
                {
                    ss = ss.Substring(0, 12);
                }
                Items[i].Article = ss;

                // The line amount goes from hundredths to currency units through double. For
                // example, 12345 becomes 123.45, which the decimal cast then holds.
                Items[i].Summ = (Decimal)(Convert.ToDouble(val.Amount) / 100.0);
                Items[i].Quantity = (Decimal)val.Quantity;
                // Price is derived, not read from the request. Summ 123.45 over Quantity 3 gives
                // 41.15, and a Quantity of zero makes this decimal division throw
                // DivideByZeroException.
                Items[i].Price = Items[i].Summ / Items[i].Quantity;
                // SummDiscounted starts equal to Summ, so no discount is applied on this side.
                Items[i].SummDiscounted = Items[i].Summ;
            }

            // Analize extentions
            lc.WriteLog("AuthPoints: Analize extensions");
            int ExtentionCount = arqRequest.Extensions.GetCount();
            for (int i = 0; i < ExtentionCount; i++)
            {
                _Dextensions val = (_Dextensions)arqRequest.Extensions.GetItem(i);
                lc.WriteLog("Extentions: " + val.Type);
                // Only PURCHASE_EXT_PARAMS extensions are searched. When several RECEIPT
                // parameters appear, the last one read wins.
                if (val.Type == "PURCHASE_EXT_PARAMS")
                {
                    int ParamCount = val.GetParamCount();
                    for (int j = 0; j < ParamCount; j++)
                    {
                        string s1 = val.GetParamName(j);
                        string s2 = val.GetParamValue(j);
                        lc.WriteLog("Params: " + s1 + " = " + s2);
                        if (s1 == "RECEIPT")
                        {
                            RECEIPT = s2;
                        }
                    }
                }
            }
            // Only an empty string is replaced by lc.Now(). A null value returned by GetParamValue
            // does not equal String.Empty and is passed on as null.
            if (RECEIPT == String.Empty)
            {
                RECEIPT = lc.Now();
            }

            lc.WriteLog("AuthPoints: Send Request");
            // With cheque lines, the itemised request is sent. With none, the request Amount is
            // sent, converted from hundredths as the lines are. Either way, action "get" returns
            // points in currency units, which are then scaled to hundredths.
            if (ChequeCount > 0)
            {
                // ChequeItems returns currency units, and a negative result means failure. For
                // example, 85.5 becomes 8550 hundredths after the cast truncates.
                Balance = (int)(lc.ChequeItems(arqRequest.ClientID, RECEIPT, "get", Items) * 100);
            }
            else
            {
                int Amt = Convert.ToInt32(arqRequest.Amount);
                // Dividing by 100.0 rather than 100 keeps the fraction: Amt 5050 becomes 50.5,
                // where integer division would give 50.
                Balance = (int)(lc.Cheque(arqRequest.ClientID, RECEIPT, (Decimal)(Amt / 100.0), "get") * 100);
            }

            lc.WriteLog("AuthPoints: Analize Response: " + Balance.ToString());

            // Zero counts as success, so a purchase that earns no points still gets a response and
            // a saved record.
            if (Balance >= 0)
            {
                lc.WriteLog("AuthPoints: Result OK");

                // MaxChequePoints takes the "get" result before Balance is reused for the next
                // call.
                arsResponse.MaxChequePoints = (Balance).ToString();

                // FullPayed is sent in currency units, so 1250 becomes 12.5. The result only
                // decides the 0 or 1 return below, and tr is read after this call.
                Balance = (int)(lc.Cheque((Decimal)(FullPayed / 100.0)) * 100);
                SylaRia.Transaction tr = lc.GetTransaction();

                arsResponse.Transaction.ID = tr.TransactionID;
                arsResponse.Transaction.Location = Location;
                arsResponse.Transaction.Terminal = Terminal;
                arsResponse.Transaction.PartnerID = PartnerID;
                arsResponse.Transaction.ClientID = arqRequest.ClientID;
                arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                arsResponse.TransactionID = tr.TransactionID;

                string szMessage = "На Карту Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";
                // ActiveChargedBonus is concatenated with its default string form, so it appears
                // in currency units, not hundredths.
                szMessage += "Начислено баллов: " + tr.ActiveChargedBonus + "\r\n";

                arsResponse.OperatorMessage = szMessage;
                arsResponse.ChequeMessage = szMessage;

                _DloyconCardInfoItem newItem;
                newItem = new DCardInfoItem();
                newItem.Name = "BNS";
                // The BNS and AB "S" items both carry the card's active balance from tr in
                // truncated hundredths.
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS_DELAY";
                // The BNS_DELAY item and all three "C" items use the positive ChargedBonus. For
                // example, 15.678 gives "1567".
                newItem.Value = ((int)(tr.ChargedBonus * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS";
                newItem.Value = ((int)(tr.ChargedBonus * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)(tr.ChargedBonus * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS_DELAY";
                newItem.Value = ((int)(tr.ChargedBonus * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "CS";
                newItem.Value = "A";
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "EAN13";
                newItem.Value = lc.GetCardEAN13();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                arsResponse.Cheque = arqRequest.Cheque;

                arsResponse.Extensions = arqRequest.Extensions;

                // At this point Balance holds the result of the FullPayed call. A non-negative
                // result maps to 0 and a negative one to 1.
                if (Balance >= 0)
                {
                    Balance = 0;
                }
                else
                {
                    Balance = 1;
                }

                // The record is written only on this path, after the response is filled. It uses
                // the local clock rather than tr.DateTime, in the layout that Refund later passes
                // through lc.Str2DateTime.
                SaveTransactionData(tr.TransactionID, RECEIPT, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            }
            else
            {
                lc.WriteLog("AuthPoints: Result FAIL");

                // On failure MaxChequePoints becomes "0" and only OperatorMessage is set.
                // ChequeMessage and CardInfo keep whatever they held before.
                arsResponse.MaxChequePoints = "0";

                string szMessage = "Ошибка начисления баллов\r\n";
                szMessage += "На Карту Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";

                arsResponse.OperatorMessage = szMessage;

                // Any negative service result becomes -991, and the service's own value is
                // discarded.
                Balance = -991;
            }

            return Balance;
        }

        /// <summary>
        /// Appends one line, "transaction;cheque;date" followed by CRLF, to sTransactFile.
        /// StreamWriter in append mode creates the file if it is missing. FindDataByTrId splits at
        /// the first two semicolons, so a semicolon inside the transaction ID or the receipt shifts
        /// the fields it reads back.
        /// </summary>
        internal void SaveTransactionData(string Transaction, string Cheque, string Date)
        {
            System.IO.StreamWriter sw = new System.IO.StreamWriter(sTransactFile, true);

            sw.Write(Transaction + ";" + Cheque + ";" + Date + "\r\n");

            sw.Close();
        }

        /// <summary>
        /// Returns the cheque and date saved for the first line whose text before the first ';'
        /// equals Transaction. When the file is missing or no line matches, it returns false and
        /// both outputs stay "". Lines without a ';' are skipped.
        /// </summary>
        internal bool FindDataByTrId(string Transaction, out string Cheque, out string Date)
        {
            // Starting from an empty array means a missing file leads straight to the search loop,
            // which finds nothing and returns false.
            string[] sa = new string[0];

            Cheque = "";
            Date = "";

            if (System.IO.File.Exists(sTransactFile))
            {
                string line;

                System.IO.TextReader tr = new System.IO.StreamReader(sTransactFile);

                while ((line = tr.ReadLine()) != null)
                {
                    // sa grows by one element per line, copying the whole array each time, so the
                    // entire file is in memory before matching starts.
                    string[] sa2 = new string[(sa.Length + 1)];
                    sa.CopyTo(sa2, 0);
                    sa = sa2;
                    sa[sa.Length - 1] = line;
                }
                tr.Close();
            }

            string TrId;

            int Pos;

            for (int i = 0; i < sa.Length; i++)
            {
                string s = sa[i];

                // For the line "T7;R1;D1", TrId becomes "T7" and s becomes "R1;D1".
                Pos = s.IndexOf(";");

                if (Pos != -1)
                {
                    TrId = s.Substring(0, Pos);

                    s = s.Remove(0, Pos + 1);

                    // The comparison is ordinal and case-sensitive. The first match in file order
                    // wins, so an ID saved twice returns its earliest record.
                    if (TrId == Transaction)
                    {
                        Pos = s.IndexOf(";");

                        // If there is no second ';', Cheque stays "" and the whole remainder
                        // becomes Date. With it, "R1;D1" splits into Cheque "R1" and Date "D1".
                        if (Pos != -1)
                        {
                            Cheque = s.Substring(0, Pos);

                            s = s.Remove(0, Pos + 1);
                        }

                        Date = s;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the same steps and returns the same codes as the _Dloycon AuthPoints; only the log
        /// text differs. The transaction it saves can likewise be found by Refund through OrigID.
        /// </summary>
        public int AuthPoints_V1(_DloyconAuthRequestData arqRequest, _DloyconAuthResponseData arsResponse, int nFlags)
        {
            lc.WriteLog("AuthPoints_V1: Begin");

            int PaymentCount = arqRequest.Payment.GetCount();
            int FullPayed = 0;
            int CurPayed = 0;
            int Balance;
            // The request total in hundredths, used for the AB and BNS write-off values, while the
            // balance check uses the P item's Amount.
            int Writeoff = Convert.ToInt32(arqRequest.Amount);

            string RECEIPT = "";

            _DloyconPaymentItem pm;

            for (int i = 0; i < PaymentCount; i++)
            {
                pm = (_DloyconPaymentItem)arqRequest.Payment.GetItem(i);

                lc.WriteLog("AuthPoints_V1: PayMeans: " + pm.PayMeans + " Amount: " + pm.Amount);
                if (pm.PayMeans == "P")
                {
                    lc.WriteLog("AuthPoints_V1: Writeoff");

                    // 1000000 * 100 is the constant 100000000, sent as the limit with an empty
                    // receipt. The reply is scaled to hundredths as in AuthPoints.
                    Balance = (int)(lc.Cheque(arqRequest.ClientID, "", 1000000 * 100, "get") * 100);
                    arsResponse.MaxChequePoints = (Balance).ToString();

                    // The balance check uses the P item's Amount, so a request total larger than
                    // that item can still pass.
                    if (Balance >= Convert.ToInt32(pm.Amount))
                    {
                        SylaRia.Transaction tr = lc.GetTransaction();

                        arsResponse.Transaction.ID = tr.TransactionID;
                        arsResponse.Transaction.Location = Location;
                        arsResponse.Transaction.Terminal = Terminal;
                        arsResponse.Transaction.PartnerID = PartnerID;
                        arsResponse.Transaction.ClientID = arqRequest.ClientID;
                        arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                        arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                        arsResponse.TransactionID = tr.TransactionID;

                        _DloyconCardInfoItem newItem;

                        newItem = new DCardInfoItem();
                        newItem.Name = "AB";
                        // Balance minus the request total. For example, 30000 - 5000 gives
                        // "25000".
                        newItem.Value = (Balance-Writeoff).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = (Balance - Writeoff).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS_DELAY";
                        newItem.Value = pm.Amount.ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "AB";
                        // The "C" AB and BNS values are the negated request total. For example,
                        // 5000 gives "-5000".
                        newItem.Value = (-1 * Writeoff).ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = (-1 * Writeoff).ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS_DELAY";
                        newItem.Value = pm.Amount.ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "CS";
                        newItem.Value = "A";
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "EAN13";
                        newItem.Value = lc.GetCardEAN13();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        arsResponse.Cheque = arqRequest.Cheque;

                        arsResponse.Extensions = arqRequest.Extensions;

                        string szMessage = "С Карты Программы \"ПОЛЬЗА\"\r\n";
                        szMessage += "№ " + arqRequest.ClientID + "\r\n";
                        // Integer hundredths become currency units only for display. For example,
                        // 5000 shows as "50".
                        szMessage += "Списано баллов: " + (Writeoff / 100.0).ToString() + "\r\n";

                        arsResponse.OperatorMessage = szMessage;
                        arsResponse.ChequeMessage = szMessage;

                        return 0;
                    }
                    else
                    {
                        arsResponse.OperatorMessage = GetErrorMessage(-151);
                        arsResponse.ChequeMessage = GetErrorMessage(-151);
                        return -151;
                    }
                }
                else
                {
                    // "N" payments feed both totals; every other non-"P" kind feeds CurPayed
                    // alone.
                    if (pm.PayMeans == "N")
                    {
                        FullPayed += Convert.ToInt32(pm.Amount);
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                    else
                    {
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                }
            }

            // Analize Cheque
            lc.WriteLog("AuthPoints_V1: Fill Items");
            int ChequeCount = arqRequest.Cheque.GetCount();
            SylaRia.Item[] Items = new SylaRia.Item[ChequeCount];

            for (int i = 0; i < ChequeCount; i++)
            {
                _DloyconChequeItem val = (_DloyconChequeItem)arqRequest.Cheque.GetItem(i);
                Items[i] = new SylaRia.Item();

                Items[i].PositionNumber = i + 1;

                string ss = val.Product;
                // Same 12-character cut as AuthPoints, so both send identical Article codes for
                // the same products.
                if (ss.Length > 12)
                {
                    ss = ss.Substring(0, 12);
                }
                Items[i].Article = ss;

                Items[i].Summ = (Decimal)(Convert.ToDouble(val.Amount) / 100.0);
                Items[i].Quantity = (Decimal)val.Quantity;
                // The same derived price rule applies. A zero Quantity throws here before any
                // request is sent.
                Items[i].Price = Items[i].Summ / Items[i].Quantity;
                Items[i].SummDiscounted = Items[i].Summ;
            }

            // Analize extentions
            lc.WriteLog("AuthPoints_V1: Analize extensions");
            int ExtentionCount = arqRequest.Extensions.GetCount();
            for (int i = 0; i < ExtentionCount; i++)
            {
                _Dextensions val = (_Dextensions)arqRequest.Extensions.GetItem(i);
                lc.WriteLog("Extentions_V1: " + val.Type);
                if (val.Type == "PURCHASE_EXT_PARAMS")
                {
                    int ParamCount = val.GetParamCount();
                    for (int j = 0; j < ParamCount; j++)
                    {
                        string s1 = val.GetParamName(j);
                        string s2 = val.GetParamValue(j);
                        lc.WriteLog("Params: " + s1 + " = " + s2);
                        if (s1 == "RECEIPT")
                        {
                            RECEIPT = s2;
                        }
                    }
                }
            }
            // Only the empty string triggers the lc.Now() fallback. The extension loop runs before
            // this check, so its RECEIPT value always takes priority.
            if (RECEIPT == String.Empty)
            {
                RECEIPT = lc.Now();
            }

            lc.WriteLog("AuthPoints_V1: Send Request");
            if (ChequeCount > 0)
            {
                // The itemised request goes out with the chosen RECEIPT. The scaled result is
                // treated as a point count, and a negative value means failure.
                Balance = (int)(lc.ChequeItems(arqRequest.ClientID, RECEIPT, "get", Items) * 100);
            }
            else
            {
                int Amt = Convert.ToInt32(arqRequest.Amount);
                Balance = (int)(lc.Cheque(arqRequest.ClientID, RECEIPT, (Decimal)(Amt / 100.0), "get") * 100);
            }

            lc.WriteLog("AuthPoints_V1: Analize Response: " + Balance.ToString());

            if (Balance >= 0)
            {
                lc.WriteLog("AuthPoints: Result OK");

                arsResponse.MaxChequePoints = (Balance).ToString();

                // The FullPayed call runs only after a successful "get". Its sign alone selects
                // the 0 or 1 returned below.
                Balance = (int)(lc.Cheque((Decimal)(FullPayed / 100.0)) * 100);
                SylaRia.Transaction tr = lc.GetTransaction();

                arsResponse.Transaction.ID = tr.TransactionID;
                arsResponse.Transaction.Location = Location;
                arsResponse.Transaction.Terminal = Terminal;
                arsResponse.Transaction.PartnerID = PartnerID;
                arsResponse.Transaction.ClientID = arqRequest.ClientID;
                arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                arsResponse.TransactionID = tr.TransactionID;

                string szMessage = "На Карту Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";
                szMessage += "Начислено баллов: " + tr.ActiveChargedBonus + "\r\n";

                arsResponse.OperatorMessage = szMessage;
                arsResponse.ChequeMessage = szMessage;

                _DloyconCardInfoItem newItem;
                newItem = new DCardInfoItem();
                newItem.Name = "BNS";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS_DELAY";
                // ChargedBonus is scaled and truncated: 2.009 gives "200".
                newItem.Value = ((int)(tr.ChargedBonus * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS";
                newItem.Value = ((int)(tr.ChargedBonus * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)(tr.ChargedBonus * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS_DELAY";
                newItem.Value = ((int)(tr.ChargedBonus * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "CS";
                newItem.Value = "A";
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "EAN13";
                newItem.Value = lc.GetCardEAN13();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                arsResponse.Cheque = arqRequest.Cheque;

                arsResponse.Extensions = arqRequest.Extensions;

                if (Balance >= 0)
                {
                    Balance = 0;
                }
                else
                {
                    Balance = 1;
                }

                // The save happens after every response field is set. The transaction ID recorded
                // here is what Refund later expects in OrigID.
                SaveTransactionData(tr.TransactionID, RECEIPT, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            }
            else
            {
                lc.WriteLog("AuthPoints_V1: Result FAIL");

                arsResponse.MaxChequePoints = "0";

                string szMessage = "Ошибка начисления баллов\r\n";
                szMessage += "На Карту Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";

                arsResponse.OperatorMessage = szMessage;

                // A failed purchase leaves no record in the transaction file, so Refund cannot
                // find it and returns -212.
                Balance = -991;
            }

            return Balance;
        }

        /// <summary>
        /// Asks the service to cancel by the transaction's ClientID and ID. It returns 0 whenever
        /// CancelTransaction does not throw. A null Transaction throws NullReferenceException
        /// before the call.
        /// </summary>
        public int Reverse(_DloyconTransaction Transaction)
        {
            lc.CancelTransaction(Transaction.ClientID, Transaction.ID);
            return 0;
        }

        /// <summary>
        /// Makes the same cancel call as Reverse and returns 0 on the same terms.
        /// </summary>
        public int Reverse_V1(_DloyconTransaction Transaction, int nFlags)
        {
            lc.CancelTransaction(Transaction.ClientID, Transaction.ID);
            return 0;
        }

        /// <summary>
        /// The IDispatch argument must cast to _DloyconTransaction. Otherwise InvalidCastException
        /// is thrown after the "Reverse" log line is written.
        /// </summary>
        public int Reverse(IDispatch tObj)
        {
            lc.WriteLog("Reverse");
            _DloyconTransaction dtObj = (_DloyconTransaction)tObj;
            lc.CancelTransaction(dtObj.ClientID, dtObj.ID);
            return 0;
        }

        /// <summary>
        /// Logs, casts and cancels exactly as the IDispatch overload of Reverse does.
        /// </summary>
        public int Reverse_V1(IDispatch tObj, int nFlags)
        {
            lc.WriteLog("Reverse_V1");
            _DloyconTransaction dtObj = (_DloyconTransaction)tObj;
            lc.CancelTransaction(dtObj.ClientID, dtObj.ID);
            return 0;
        }

        /// <summary>
        /// Takes AuthResponse by ref and fills CardInfoItem objects: AB, BNS, CS fixed at "A", and
        /// constant A_DATE and E_DATE strings. It sets no TransactionID. On a negative balance it
        /// returns without touching arsResponse.
        /// </summary>
        public int GetInfo(string ClientID, int ClientIDType, ref AuthResponse arsResponse)
        {
            lc.WriteLog("GetInfo2");
            int Balance = lc.GetBalance100(ClientID);
            if (Balance < 0) {
                switch (Balance)
                {
                    // In this overload, -1 and -2 are both reported as 1, -3 as -214 and any
                    // other code as -991.
                    case -1: return 1;
                    case -2: return 1;
                    case -3: return -214;
                    default: return -991;
                }            
            }

            // tr is fetched only after the balance check. Only the card's active balance is taken
            // from it.
            SylaRia.Transaction tr = lc.GetTransaction();
            lc.WriteLog("GetInfo2 - 1");
            // заполнить Card-InfoItem

            CardInfoItem newItem;

            newItem = new CardInfoItem();
            newItem.Name = "AB";
            // Truncated hundredths of the active balance. For example, 10.5 gives "1050", and BNS
            // repeats the same value.
            newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
            newItem.Type = "S";
            newItem.Relation = "T";
            lc.WriteLog("GetInfo2 - 2");
            // These checks only write log lines. Execution continues to AddItem in every case.
            if (arsResponse == null)
            {
                lc.WriteLog("GetInfo2 - null");
            }
            if (arsResponse.CardInfo == null)
            {
                lc.WriteLog("GetInfo2 - ci null");
            }
            arsResponse.CardInfo.AddItem(newItem);

            lc.WriteLog("GetInfo2 - 3");
            newItem = new CardInfoItem();
            newItem.Name = "BNS";
            newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new CardInfoItem();
            newItem.Name = "CS";
            // CS is "A" without calling IsCardActive, unlike the _Dloycon GetInfo.
            newItem.Value = "A";
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new CardInfoItem();
            newItem.Name = "A_DATE";
            // A_DATE and E_DATE are constant strings in the yyyyMMddHHmmss layout and are not read
            // from the card or the service.
            newItem.Value = "20000101000000";
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            newItem = new CardInfoItem();
            newItem.Name = "E_DATE";
            newItem.Value = "20301231000000";
            newItem.Type = "S";
            newItem.Relation = "T";
            arsResponse.CardInfo.AddItem(newItem);

            lc.WriteLog("GetInfo2 - end");

            return 0;
        }

        /// <summary>
        /// Linear search for the first item whose Name, Type and Relation all match exactly, using
        /// ordinal comparison; returns null when none does. The three-part key matters because the
        /// same Name appears with both Type "S" and Type "C" in the responses built above. ciiObj
        /// must cast to CollectionCtrl and each item to CardInfoItem, otherwise
        /// InvalidCastException is thrown.
        /// </summary>
        public CardInfoItem FindCardInfoItem(object ciiObj, string Name, string Type, string Relation)
        {
            CollectionCtrl cii = (CollectionCtrl)ciiObj;

            int Count = cii.GetCount();
            for (int i = 0; i < Count; i++)
            {
                CardInfoItem val = (CardInfoItem)cii.GetItem(i);

                if (val.Name == Name && val.Type == Type && val.Relation == Relation)
                {
                    return val;
                }
            }
            return null;
        }

        /// <summary>
        /// Queries available points for irRequest.ClientID with the receipt fixed at "1". The
        /// request is itemised when there are cheque lines, and otherwise uses the 1000000 * 100
        /// limit. A negative result returns -1 and leaves the response untouched. On success it
        /// fills the transaction ID, a balance message, five items with Relation "N",
        /// MaxChequePoints and the request's Cheque and Extensions.
        /// </summary>
        public int GetInfo_V1(InfoRequest irRequest, AuthResponse arsResponse)
        {
            int Count = irRequest.Cheque.GetCount();
            SylaRia.Item[] Items = new SylaRia.Item[Count];
            for (int i = 0; i < Count; i++)
            {
                ChequeItem val = (ChequeItem)irRequest.Cheque.GetItem(i);
                Items[i] = new SylaRia.Item();
                Items[i].PositionNumber = i + 1;
                // Product is passed whole here, without the 12-character cut that the AuthPoints
                // and Refund methods apply.
                Items[i].Article = val.Product;
                Items[i].Summ = (Decimal)(Convert.ToDouble(val.Amount) / 100.0);
                Items[i].Quantity = (Decimal)val.Quantity;
                // The derived price rule is the same as in AuthPoints: Summ over Quantity,
                // throwing DivideByZeroException when Quantity is zero.
                Items[i].Price = Items[i].Summ / Items[i].Quantity;
                Items[i].SummDiscounted = Items[i].Summ;
            }

            int Balance;

            if (Count > 0)
            {
                // The receipt value "1" is fixed for this query, so no RECEIPT extension is read
                // here.
                Balance = (int)(lc.ChequeItems(irRequest.ClientID, "1", "get", Items) * 100);
            }
            else
            {
                Balance = (int)(lc.Cheque(irRequest.ClientID, "1", 1000000 * 100, "get") * 100);
            }

            lc.lct.WriteLog("GetInfoResultBalanceRequest: " + Balance.ToString());

            if (Balance < 0)
            {
                // Any negative result becomes -1, which GetErrorMessage has no case for.
                return -1;
            }
            else
            {
                SylaRia.Transaction tr = lc.GetTransaction();

                arsResponse.TransactionID = tr.TransactionID;
                // Balance 12345 shows as "123.45", or with the current culture's separator.
                // Dividing by 100.0 keeps the fraction.
                arsResponse.OperatorMessage = "Баланс карты: " + Convert.ToString(Balance / 100.0);
                arsResponse.ChequeMessage = "";

                lc.lct.WriteLog("GetInfo: Begin Fill Items");

                CardInfoItem newItem;

                newItem = new CardInfoItem();
                newItem.Name = "BNS";
                // Balance is already in hundredths, as AB below.
                newItem.Value = Balance.ToString();
                newItem.Type = "S";
                // Every item in this response uses Relation "N", while the other info and auth
                // methods use "T". FindCardInfoItem has to be given the matching Relation.
                newItem.Relation = "N";
                arsResponse.CardInfo.AddItem(newItem);


                newItem = new CardInfoItem();
                newItem.Name = "CS";
                newItem.Value = "A";
                newItem.Type = "S";
                newItem.Relation = "N";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new CardInfoItem();
                newItem.Name = "BNS_DELAY";
                newItem.Value = "0";
                newItem.Type = "S";
                newItem.Relation = "N";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new CardInfoItem();
                newItem.Name = "AB";
                newItem.Value = Balance.ToString();
                newItem.Type = "S";
                newItem.Relation = "N";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new CardInfoItem();
                newItem.Name = "EAN13";
                // EAN13 echoes the request's ClientID rather than a number from the service.
                newItem.Value = irRequest.ClientID;
                newItem.Type = "S";
                newItem.Relation = "N";
                arsResponse.CardInfo.AddItem(newItem);

                lc.lct.WriteLog("GetInfo: End Fill Items");

                // MaxChequePoints, BNS and AB all hold the same hundredths value.
                arsResponse.MaxChequePoints = Balance.ToString();

                arsResponse.Cheque = irRequest.Cheque;

                arsResponse.Extensions = irRequest.Extensions;
            }
            return 0;
        }

        /// <summary>
        /// Follows the same two-way flow as the _Dloycon AuthPoints, with differences a caller
        /// sees. The "P" branch sets AB to "0" and sets no messages on success. A missing RECEIPT
        /// returns -1 instead of falling back to lc.Now(). The success message adds WriteoffBonus
        /// when it is positive, failure returns 1 with both messages set, and no transaction line
        /// is saved.
        /// </summary>
        public int AuthPoints(AuthRequest arqRequest, AuthResponse arsResponse)
        {
            int PaymentCount = arqRequest.Payment.GetCount();
            int FullPayed = 0;
            int CurPayed = 0;
            int Balance;

            string RECEIPT = "";

            PaymentItem pm;

            for (int i = 0; i < PaymentCount; i++)
            {
                pm = (PaymentItem)arqRequest.Payment.GetItem(i);

                if (pm.PayMeans == "P")
                {
                    // The same balance query as the other AuthPoints overloads: empty receipt,
                    // 1000000 * 100 limit, action "get".
                    Balance = (int)(lc.Cheque(arqRequest.ClientID, "", 1000000 * 100, "get") * 100);
                    arsResponse.MaxChequePoints = (Balance).ToString();

                    if (Balance >= Convert.ToInt32(pm.Amount))
                    {
                        SylaRia.Transaction tr = lc.GetTransaction();
                        arsResponse.Transaction.ID = tr.TransactionID;
                        arsResponse.Transaction.Location = Location;
                        arsResponse.Transaction.Terminal = Terminal;
                        // this.PartnerID and PartnerID name the same property, as in the other
                        // overloads.
                        arsResponse.Transaction.PartnerID = this.PartnerID;
                        arsResponse.Transaction.ClientID = arqRequest.ClientID;
                        arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                        arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                        arsResponse.TransactionID = tr.TransactionID;

                        CardInfoItem newItem;

                        newItem = new CardInfoItem();
                        newItem.Name = "AB";
                        // AB is the constant "0" here, while BNS carries the balance from tr in
                        // truncated hundredths.
                        newItem.Value = "0";
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new CardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new CardInfoItem();
                        newItem.Name = "CS";
                        newItem.Value = "A";
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        arsResponse.Cheque = arqRequest.Cheque;

                        arsResponse.Extensions = arqRequest.Extensions;

                        return 0;
                    }
                    else
                    {
                        arsResponse.OperatorMessage = GetErrorMessage(-151);
                        arsResponse.ChequeMessage = GetErrorMessage(-151);
                        return -151;
                    }
                }
                else
                {
                    if (pm.PayMeans == "N")
                    {
                        FullPayed += Convert.ToInt32(pm.Amount);
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                    else
                    {
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                }
            }

            int Count = arqRequest.Cheque.GetCount();
            SylaRia.Item[] Items = new SylaRia.Item[Count];
            for (int i = 0; i < Count; i++)
            {
                ChequeItem val = (ChequeItem)arqRequest.Cheque.GetItem(i);
                Items[i] = new SylaRia.Item();
                Items[i].PositionNumber = i + 1;
                // Product is passed whole, as in the InfoRequest GetInfo_V1.
                Items[i].Article = val.Product;
                Items[i].Summ = (Decimal)(Convert.ToDouble(val.Amount) / 100.0);
                Items[i].Quantity = (Decimal)val.Quantity;
                Items[i].Price = Items[i].Summ / Items[i].Quantity;
                Items[i].SummDiscounted = Items[i].Summ;
            }

            int ExtentionCount = arqRequest.Extensions.GetCount();
            for (int i = 0; i < ExtentionCount; i++)
            {
                Extension val = (Extension)arqRequest.Extensions.GetItem(i);
                lc.lct.WriteLog("Extentions: " + val.Type);
                if (val.Type == "PURCHASE_EXT_PARAMS")
                {
                    int ParamCount = val.GetParamCount();
                    for (int j = 0; j < ParamCount; j++)
                    {
                        string s1 = val.GetParamName(j);
                        string s2 = val.GetParamValue(j);
                        // Name and value are logged with no separator. For example, "RECEIPT" and
                        // "77" are logged as "RECEIPT77".
                        lc.lct.WriteLog("Params: " + s1 + s2);
                        if (s1 == "RECEIPT")
                        {
                            RECEIPT = s2;
                        }
                    }
                }
            }
            // This check runs after the cheque and extension loops but before any service call
            // that uses the receipt, so a -1 here means nothing has been sent for this cheque.
            if (RECEIPT == String.Empty)
            {
                return -1;
            }

            if (Count > 0)
            {
                Balance = (int)(lc.ChequeItems(arqRequest.ClientID, RECEIPT, "get", Items) * 100);
            }
            else
            {
                int Amt = Convert.ToInt32(arqRequest.Amount);
                Balance = (int)(lc.Cheque(arqRequest.ClientID, RECEIPT, (Decimal)(Amt / 100.0), "get") * 100);
            }

            if (Balance >= 0)
            {
                arsResponse.MaxChequePoints = (Balance).ToString();

                Balance =(int)(lc.Cheque((Decimal)(FullPayed / 100.0)) * 100);
                SylaRia.Transaction tr = lc.GetTransaction();
                arsResponse.Transaction.ID = tr.TransactionID;
                arsResponse.Transaction.Location = Location;
                arsResponse.Transaction.Terminal = Terminal;
                arsResponse.Transaction.PartnerID = PartnerID;
                arsResponse.Transaction.ClientID = arqRequest.ClientID;
                arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                arsResponse.TransactionID = tr.TransactionID;

                string szMessage = "На Карту Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";
                szMessage += "Начислено баллов: " + tr.ActiveChargedBonus + "\r\n";
                // WriteoffBonus is appended only when it is positive, in currency units and
                // without a trailing line break.
                if (tr.WriteoffBonus > 0)
                {
                    szMessage += "Списано баллов: " + tr.WriteoffBonus;
                }

                arsResponse.OperatorMessage = szMessage;
                arsResponse.ChequeMessage = szMessage;

                CardInfoItem newItem;
                newItem = new CardInfoItem();
                newItem.Name = "BNS";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new CardInfoItem();
                newItem.Name = "CS";
                newItem.Value = "A";
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new CardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                arsResponse.Cheque = arqRequest.Cheque;

                arsResponse.Extensions = arqRequest.Extensions;

                // A non-negative FullPayed result gives 0 and a negative one gives 1. A negative
                // "get" result below also gives 1, so a return of 1 does not tell the two cases
                // apart.
                if (Balance >= 0)
                {
                    Balance = 0;
                }
                else
                {
                    Balance = 1;
                }
            }
            else
            {
                arsResponse.MaxChequePoints = "0";

                string szMessage = "Ошибка начисления баллов\r\n";
                szMessage += "На Карту Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";

                arsResponse.OperatorMessage = szMessage;
                arsResponse.ChequeMessage = szMessage;

                // Failure returns 1, the value GetErrorMessage maps to its case 1 text, instead of
                // -991.
                Balance = 1;
            }

            return Balance;
        }

        /// <summary>
        /// Casts both objects and forwards to the typed AuthPoints_V1. An object of another type
        /// throws InvalidCastException here.
        /// </summary>
        public int AuthPoints_V1(object arqObj, object arsObj, int nFlags)
        {
            return AuthPoints_V1((_DloyconAuthRequestData)arqObj, (_DloyconAuthResponseData)arsObj, nFlags);
        }

        /// <summary>
        /// Casts and forwards to Reverse(_DloyconTransaction), so nothing is logged on this path.
        /// </summary>
        public int Reverse(object tObj)
        {
            return Reverse((_DloyconTransaction)tObj);
        }

        /// <summary>
        /// Forwards to Reverse(object), which casts and cancels the same way.
        /// </summary>
        public int Reverse_V1(object tObj, int nFlags)
        {
            return Reverse(tObj);
        }

        /// <summary>
        /// Handles returns, mirroring AuthPoints. A "P" item gives points back: the balance is
        /// queried, and AB and BNS report it plus the request Amount. Otherwise the cheque lines,
        /// or the request Amount, are returned against the original purchase, whose receipt and
        /// date are looked up by arqRequest.OrigID. An unknown OrigID returns -212 before anything
        /// is sent. Returns 0 or 1 on success, and -151 or -991 on failure.
        /// </summary>
        public int Refund(_DloyconRefundRequest arqRequest, _DloyconRefundResponse arsResponse)
        {
            lc.WriteLog("Refund: Begin");

            int PaymentCount = arqRequest.Payments.GetCount();
            int FullPayed = 0;
            int CurPayed = 0;
            int Balance;
            // Refund is the request total in hundredths. The "P" branch adds it to the balance
            // instead of subtracting it.
            int Refund = Convert.ToInt32(arqRequest.Amount);

            string RECEIPT = "";

            _DloyconPaymentItem pm;

            for (int i = 0; i < PaymentCount; i++)
            {
                pm = (_DloyconPaymentItem)arqRequest.Payments.GetItem(i);

                lc.WriteLog("Refund: PayMeans: " + pm.PayMeans + " Amount: " + pm.Amount);

                if (pm.PayMeans == "P")
                {
                    lc.WriteLog("Refund: Writeoff");

                    // The balance is queried with "get" before giving points back; only a failed
                    // query answers -151.
                    Balance = (int)(lc.Cheque(arqRequest.ClientID, "", 1000000 * 100, "get") * 100);

                    if (Balance >= 0)
                    {
                        SylaRia.Transaction tr = lc.GetTransaction();

                        arsResponse.Transaction.ID = tr.TransactionID;
                        arsResponse.Transaction.Location = Location;
                        arsResponse.Transaction.Terminal = Terminal;
                        arsResponse.Transaction.PartnerID = PartnerID;
                        arsResponse.Transaction.ClientID = arqRequest.ClientID;
                        arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                        arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                        arsResponse.TransactionID = tr.TransactionID;

                        _DloyconCardInfoItem newItem;

                        newItem = new DCardInfoItem();
                        newItem.Name = "AB";
                        // Balance 50000 and Refund 12000 give "62000". The "C" AB and BNS items
                        // carry a positive "12000".
                        newItem.Value = (Balance + Refund).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = (Balance + Refund).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS_DELAY";
                        // BNS_DELAY takes the P item's Amount for both the "S" and the "C" entry,
                        // as in AuthPoints.
                        newItem.Value = pm.Amount.ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "AB";
                        newItem.Value = Refund.ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = Refund.ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS_DELAY";
                        newItem.Value = pm.Amount.ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "CS";
                        newItem.Value = "A";
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "EAN13";
                        newItem.Value = lc.GetCardEAN13();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        arsResponse.Extensions = arqRequest.Extensions;

                        string szMessage = "На карту Программы \"ПОЛЬЗА\"\r\n";
                        szMessage += "№ " + arqRequest.ClientID + "\r\n";
                        // Refund is shown in currency units. For example, 12000 prints as "120".
                        szMessage += "Начислено баллов: " + (Refund / 100.0).ToString() + "\r\n";

                        arsResponse.OperatorMessage = szMessage;
                        arsResponse.ChequeMessage = szMessage;

                        return 0;
                    }
                    else
                    {
                        arsResponse.OperatorMessage = GetErrorMessage(-151);
                        arsResponse.ChequeMessage = GetErrorMessage(-151);
                        return -151;
                    }
                }
                else
                {
                    if (pm.PayMeans == "N")
                    {
                        FullPayed += Convert.ToInt32(pm.Amount);
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                    else
                    {
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                }
            }

            // Analize Cheque
            lc.WriteLog("Refund: Fill Items");
            int ChequeCount = arqRequest.Cheque.GetCount();
            SylaRia.Item[] Items = new SylaRia.Item[ChequeCount];

            for (int i = 0; i < ChequeCount; i++)
            {
                _DloyconChequeItem val = (_DloyconChequeItem)arqRequest.Cheque.GetItem(i);
                Items[i] = new SylaRia.Item();

                Items[i].PositionNumber = i + 1;

                string ss = val.Product;
                // The 12-character cut matches AuthPoints, so the returned lines carry the same
                // Article codes as the original purchase.
                if (ss.Length > 12)
                {
                    ss = ss.Substring(0, 12);
                }
                Items[i].Article = ss;

                Items[i].Summ = (Decimal)(Convert.ToDouble(val.Amount) / 100.0);
                Items[i].Quantity = (Decimal)val.Quantity;
                Items[i].Price = Items[i].Summ / Items[i].Quantity;
                Items[i].SummDiscounted = Items[i].Summ;
            }

            // Analize extentions
            lc.WriteLog("Refund: Analize extensions");
            int ExtentionCount = arqRequest.Extensions.GetCount();
            for (int i = 0; i < ExtentionCount; i++)
            {
                _Dextensions val = (_Dextensions)arqRequest.Extensions.GetItem(i);
                lc.WriteLog("Extentions_V1: " + val.Type);
                if (val.Type == "PURCHASE_EXT_PARAMS")
                {
                    int ParamCount = val.GetParamCount();
                    for (int j = 0; j < ParamCount; j++)
                    {
                        string s1 = val.GetParamName(j);
                        string s2 = val.GetParamValue(j);
                        lc.WriteLog("Params: " + s1 + " = " + s2);
                        if (s1 == "RECEIPT")
                        {
                            RECEIPT = s2;
                        }
                    }
                }
            }
            // As in AuthPoints, an empty RECEIPT falls back to lc.Now(), so the return itself
            // always has a receipt value.
            if (RECEIPT == String.Empty)
            {
                RECEIPT = lc.Now();
            }

            lc.WriteLog("Refund: Send Request");
            string Cheque;
            string Date;

            // OrigID has to match a transaction ID saved by AuthPoints or AuthPoints_V1 through
            // SaveTransactionData.
            if (FindDataByTrId(arqRequest.OrigID, out Cheque, out Date))
            {
                if (ChequeCount > 0)
                {
                    // The saved Cheque and Date identify the original purchase. lc.Str2DateTime
                    // turns the saved date text back into a DateTime, and this request's RECEIPT
                    // is passed alongside them.
                    Balance = (int)(lc.GoodsReturnItemsExt(arqRequest.ClientID, RECEIPT, Cheque, lc.Str2DateTime(Date), Items) * 100);
                }
                else
                {
                    int Amt = Convert.ToInt32(arqRequest.Amount);
                    // Without cheque lines, Amount goes in currency units, so 5050 becomes 50.5.
                    // The last argument is an empty string.
                    Balance = (int)(lc.Refund(arqRequest.ClientID, RECEIPT, Cheque, lc.Str2DateTime(Date), (Decimal)(Amt / 100.0), "") * 100);
                }
            }
            else
            {
                // -212 has its own "transaction not found" text in GetErrorMessage.
                return -212; /* invalid transaction */
            }

            lc.WriteLog("Refund: Analize Response: " + Balance.ToString());

            if (Balance >= 0)
            {
                lc.WriteLog("Refund: Result OK");
                // The "N" total goes to the one-argument Cheque call exactly as in AuthPoints. Its
                // sign selects the 0 or 1 returned below.
                Balance = (int)(lc.Cheque((Decimal)(FullPayed / 100.0)) * 100);
                SylaRia.Transaction tr = lc.GetTransaction();

                arsResponse.Transaction.ID = tr.TransactionID;
                arsResponse.Transaction.Location = Location;
                arsResponse.Transaction.Terminal = Terminal;
                arsResponse.Transaction.PartnerID = PartnerID;
                arsResponse.Transaction.ClientID = arqRequest.ClientID;
                arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                arsResponse.TransactionID = tr.TransactionID;

                string szMessage = "С карты Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";
                // WriteoffBonus, not ChargedBonus, supplies the points shown here and the item
                // values below.
                szMessage += "Списано баллов: " + tr.WriteoffBonus + "\r\n";

                arsResponse.OperatorMessage = szMessage;
                arsResponse.ChequeMessage = szMessage;

                _DloyconCardInfoItem newItem;
                newItem = new DCardInfoItem();
                newItem.Name = "BNS";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS_DELAY";
                newItem.Value = ((int)(tr.WriteoffBonus * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS";
                // Negating before scaling gives negative "C" values. For example, WriteoffBonus
                // 12.5 gives "-1250", while BNS_DELAY keeps "1250".
                newItem.Value = ((int)((-tr.WriteoffBonus) * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)((-tr.WriteoffBonus) * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS_DELAY";
                newItem.Value = ((int)(tr.WriteoffBonus * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "CS";
                newItem.Value = "A";
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "EAN13";
                newItem.Value = lc.GetCardEAN13();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                arsResponse.Extensions = arqRequest.Extensions;

                if (Balance >= 0)
                {
                    Balance = 0;
                }
                else
                {
                    Balance = 1;
                }
            }
            else
            {
                lc.WriteLog("Refund: Result FAIL");

                // On failure only OperatorMessage is set. ChequeMessage, CardInfo and Transaction
                // keep whatever they held before.
                string szMessage = "Ошибка списания баллов\r\n";
                szMessage += "с карты Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";

                arsResponse.OperatorMessage = szMessage;

                Balance = -991;
            }

            return Balance;
        }

        /// <summary>
        /// Runs the same steps and returns the same codes as Refund; only the log text differs.
        /// </summary>
        public int Refund_V1(_DloyconRefundRequest arqRequest, _DloyconRefundResponse arsResponse, int nFlags)
        {
            lc.WriteLog("Refund_V1: Begin");

            int PaymentCount = arqRequest.Payments.GetCount();
            int FullPayed = 0;
            int CurPayed = 0;
            int Balance;
            // The request total in hundredths, added to the queried balance in the "P" branch
            // below.
            int Refund = Convert.ToInt32(arqRequest.Amount);

            string RECEIPT = "";

            _DloyconPaymentItem pm;

            for (int i = 0; i < PaymentCount; i++)
            {
                pm = (_DloyconPaymentItem)arqRequest.Payments.GetItem(i);

                lc.WriteLog("Refund_V1: PayMeans: " + pm.PayMeans + " Amount: " + pm.Amount);
                if (pm.PayMeans == "P")
                {
                    lc.WriteLog("Refund_V1: Writeoff");
                    

                    // Only a negative reply to this query leads to -151. No amount comparison is
                    // made before points are given back.
                    Balance = (int)(lc.Cheque(arqRequest.ClientID, "", 1000000 * 100, "get") * 100);

                    if (Balance >= 0)
                    {
                        SylaRia.Transaction tr = lc.GetTransaction();

                        arsResponse.Transaction.ID = tr.TransactionID;
                        arsResponse.Transaction.Location = Location;
                        arsResponse.Transaction.Terminal = Terminal;
                        arsResponse.Transaction.PartnerID = PartnerID;
                        arsResponse.Transaction.ClientID = arqRequest.ClientID;
                        arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                        arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                        arsResponse.TransactionID = tr.TransactionID;

                        _DloyconCardInfoItem newItem;

                        newItem = new DCardInfoItem();
                        newItem.Name = "AB";
                        // For example, Balance 1000 and Refund 500 give "1500".
                        newItem.Value = (Balance + Refund).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = (Balance + Refund).ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS_DELAY";
                        newItem.Value = pm.Amount.ToString();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "AB";
                        newItem.Value = Refund.ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS";
                        newItem.Value = Refund.ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "BNS_DELAY";
                        newItem.Value = pm.Amount.ToString();
                        newItem.Type = "C";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "CS";
                        newItem.Value = "A";
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        newItem = new DCardInfoItem();
                        newItem.Name = "EAN13";
                        newItem.Value = lc.GetCardEAN13();
                        newItem.Type = "S";
                        newItem.Relation = "T";
                        arsResponse.CardInfo.AddItem(newItem);

                        arsResponse.Extensions = arqRequest.Extensions;

                        string szMessage = "На карту Программы \"ПОЛЬЗА\"\r\n";
                        szMessage += "№ " + arqRequest.ClientID + "\r\n";
                        szMessage += "Начислено баллов: " + (Refund / 100.0).ToString() + "\r\n";

                        arsResponse.OperatorMessage = szMessage;
                        arsResponse.ChequeMessage = szMessage;

                        return 0;
                    }
                    else
                    {
                        arsResponse.OperatorMessage = GetErrorMessage(-151);
                        arsResponse.ChequeMessage = GetErrorMessage(-151);
                        return -151;
                    }
                }
                else
                {
                    if (pm.PayMeans == "N")
                    {
                        FullPayed += Convert.ToInt32(pm.Amount);
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                    else
                    {
                        // Payments other than "N" and "P" count only toward CurPayed.
                        CurPayed += Convert.ToInt32(pm.Amount);
                    }
                }
            }

            // Analize Cheque
            lc.WriteLog("Refund_V1: Fill Items");
            int ChequeCount = arqRequest.Cheque.GetCount();
            SylaRia.Item[] Items = new SylaRia.Item[ChequeCount];

            for (int i = 0; i < ChequeCount; i++)
            {
                _DloyconChequeItem val = (_DloyconChequeItem)arqRequest.Cheque.GetItem(i);
                Items[i] = new SylaRia.Item();

                Items[i].PositionNumber = i + 1;

                string ss = val.Product;
                if (ss.Length > 12)
                {
                    ss = ss.Substring(0, 12);
                }
                Items[i].Article = ss;

                Items[i].Summ = (Decimal)(Convert.ToDouble(val.Amount) / 100.0);
                Items[i].Quantity = (Decimal)val.Quantity;
                Items[i].Price = Items[i].Summ / Items[i].Quantity;
                Items[i].SummDiscounted = Items[i].Summ;
            }

            // Analize extentions
            lc.WriteLog("Refund_V1: Analize extensions");
            int ExtentionCount = arqRequest.Extensions.GetCount();
            for (int i = 0; i < ExtentionCount; i++)
            {
                _Dextensions val = (_Dextensions)arqRequest.Extensions.GetItem(i);
                lc.WriteLog("Extentions_V1: " + val.Type);
                if (val.Type == "PURCHASE_EXT_PARAMS")
                {
                    int ParamCount = val.GetParamCount();
                    for (int j = 0; j < ParamCount; j++)
                    {
                        string s1 = val.GetParamName(j);
                        string s2 = val.GetParamValue(j);
                        lc.WriteLog("Params: " + s1 + " = " + s2);
                        if (s1 == "RECEIPT")
                        {
                            RECEIPT = s2;
                        }
                    }
                }
            }
            if (RECEIPT == String.Empty)
            {
                RECEIPT = lc.Now();
            }

            lc.WriteLog("Refund_V1: Send Request");
            string Cheque;
            string Date;

            // The first saved record with this OrigID supplies the original receipt and date. If
            // none matches, -212 is returned before any return request is sent.
            if (FindDataByTrId(arqRequest.OrigID, out Cheque, out Date))
            {
                if (ChequeCount > 0)
                {
                    Balance = (int)(lc.GoodsReturnItemsExt(arqRequest.ClientID, RECEIPT, Cheque, lc.Str2DateTime(Date), Items) * 100);
                }
                else
                {
                    int Amt = Convert.ToInt32(arqRequest.Amount);
                    // The request Amount goes in currency units with an empty last argument, as in
                    // Refund.
                    Balance = (int)(lc.Refund(arqRequest.ClientID, RECEIPT, Cheque, lc.Str2DateTime(Date), (Decimal)(Amt / 100.0), "") * 100);
                }
            }
            else
            {
                return -212;
            }

            lc.WriteLog("Refund_V1: Analize Response: " + Balance.ToString());

            if (Balance >= 0)
            {
                lc.WriteLog("Refund_V1: Result OK");

                Balance = (int)(lc.Cheque((Decimal)(FullPayed / 100.0)) * 100);
                SylaRia.Transaction tr = lc.GetTransaction();

                arsResponse.Transaction.ID = tr.TransactionID;
                arsResponse.Transaction.Location = Location;
                arsResponse.Transaction.Terminal = Terminal;
                arsResponse.Transaction.PartnerID = PartnerID;
                arsResponse.Transaction.ClientID = arqRequest.ClientID;
                arsResponse.Transaction.ClientIDType = arqRequest.ClientIDType;
                arsResponse.Transaction.DateTime = tr.DateTime.ToString("yyyyMMddHHmmss");

                arsResponse.TransactionID = tr.TransactionID;

                string szMessage = "С карты Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";
                szMessage += "Списано баллов: " + tr.WriteoffBonus + "\r\n";

                arsResponse.OperatorMessage = szMessage;
                arsResponse.ChequeMessage = szMessage;

                _DloyconCardInfoItem newItem;
                newItem = new DCardInfoItem();
                newItem.Name = "BNS";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)(tr.Sale.Card.CardActiveBalance * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS_DELAY";
                // WriteoffBonus 3.333 gives "333" for BNS_DELAY, and "-333" for the "C" BNS and AB
                // entries.
                newItem.Value = ((int)(tr.WriteoffBonus * 100)).ToString();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS";
                newItem.Value = ((int)((-tr.WriteoffBonus) * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "AB";
                newItem.Value = ((int)((-tr.WriteoffBonus) * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "BNS_DELAY";
                newItem.Value = ((int)(tr.WriteoffBonus * 100)).ToString();
                newItem.Type = "C";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "CS";
                newItem.Value = "A";
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                newItem = new DCardInfoItem();
                newItem.Name = "EAN13";
                newItem.Value = lc.GetCardEAN13();
                newItem.Type = "S";
                newItem.Relation = "T";
                arsResponse.CardInfo.AddItem(newItem);

                arsResponse.Extensions = arqRequest.Extensions;

                if (Balance >= 0)
                {
                    Balance = 0;
                }
                else
                {
                    Balance = 1;
                }
            }
            else
            {
                lc.WriteLog("Refund_V1: Result FAIL");

                string szMessage = "Ошибка списания баллов\r\n";
                szMessage += "с карты Программа \"ПОЛЬЗА\"\r\n";
                szMessage += "№ " + arqRequest.ClientID + "\r\n";

                arsResponse.OperatorMessage = szMessage;

                // Any negative service result becomes -991, with the failure message in
                // OperatorMessage only.
                Balance = -991;
            }

            return Balance;
        }

        /// <summary>
        /// Casts to RefundRequest and RefundResponse before the call. An argument of another type
        /// throws InvalidCastException here, before any logging.
        /// </summary>
        public int Refund(object rrqObj, object rrsObj)
        {
            RefundRequest rrq = (RefundRequest)rrqObj;
            RefundResponse rrs = (RefundResponse)rrsObj;
            return Refund(rrq, rrs);
        }

        /// <summary>
        /// Forwards to Refund(object, object), which does the casting.
        /// </summary>
        public int Refund_V1(object rrqObj, object rrsObj, int nFlags)
        {
            return Refund(rrqObj, rrsObj);
        }

        /// <summary>
        /// Maps a numeric result code to a fixed message text. A code without a case, such as -911
        /// or -1 from the methods above, gets the default text. Codes 0, 1 and 2 also have entries,
        /// so a return of 1 from the AuthPoints methods maps to the case 1 text.
        /// </summary>
        public string GetErrorMessage(int errCode)
        {
            string strErr="";
            switch (errCode)
            {
                case 2:
                    strErr = "Сеанс связи с ПЦ выполнен успешно, но истек лимит времени";
                    break;
                case 1:
                    strErr = "Не удалось выполнить операцию по причине отсутствия доступа к ПЦ";
                    break;
                case 0:
                    strErr = "Функция выполнена успешно";
                    break;
                case -151:
                    strErr = "Сумма списания превышает остаток на счете карты";
                    break;
                case -152:
                    strErr = "Недопустимое списание";
                    break;
                case -157:
                    strErr = "Карта ограничена. Списание запрещено";
                    break;
                case -162:
                    strErr = "Карта заблокирована";
                    break;
                case -163:
                    strErr = "Карта не активирована";
                    break;
                case -164:
                    strErr = "Карта просрочена";
                    break;
                case -165:
                    strErr = "Карта уже активирована";
                    break;
                case -171:
                    strErr = "Превышен лимит";
                    break;
                case -172:
                    strErr = "Сервис временно недоступен";
                    break;
                case -181:
                    strErr = "Невозможно погасить купон(ы)";
                    break;
                case -203:
                    strErr = "Неизвестный идентификатор партнера";
                    break;
                case -212:
                    strErr = "Транзакция с указанным идентификатором не найдена";
                    break;
                case -141:
                    strErr = "Начисление по акции невозможно";
                    break;
                case -136:
                    strErr = "Счет карты заблокирован";
                    break;
                case -137:
                    strErr = "Набор счетов уже используется";
                    break;
                case -214:
                    strErr = "Неизвестная (незарегистрированная в ПЦ) карта";
                    break;
                case -258:
                    strErr = "Неизвестный терминал (касса)";
                    break;
                case -294:
                    strErr = "Транзакция с таким идентификатором уже зарегистрирована в ПЦ для данного POS.";
                    break;
                case -320:
                    strErr = "Неизвестное критическое расширение в запросе";
                    break;
                case -321:
                    strErr = "Плохой формат известного расширения";
                    break;
                case -330:
                    strErr = "Некорректное значение аргумента операции";
                    break;
                case -340:
                    strErr = "Запрошенная операция не поддерживается ПЦ";
                    break;
                case -389:
                    strErr = "Ошибка аутентификации";
                    break;
                case -479:
                    strErr = "Ошибка SSL при подключении к ПЦ. ";
                    break;
                case -481:
                    strErr = "Истек таймаут при подключении к ПЦ";
                    break;
                case -509:
                    strErr = "Истек таймаут при ожидании ответа от ПЦ";
                    break;
                case -517:
                    strErr = "Не удается получить закрытый ключ соответствующий сертификату";
                    break;
                case -518:
                    strErr = "Неверный формат сертификата";
                    break;
                case -519:
                    strErr = "Не найден заданный сертификат";
                    break;
                case -525:
                    strErr = "PCX уже был инициализирован";
                    break;
                case -529:
                    strErr = "Не удалось загрузить библиотеку gcframework.dll";
                    break;
                case -569:
                    strErr = "Для пользователя PCX отсутствуют права на запись (чтение) к файлам профиля PCX.";
                    break;
                case -578:
                    strErr = "Неверные аргументы ";
                    break;
                case -579:
                    strErr = "PCX не инициализирован";
                    break;
                case -584:
                    strErr = "Неверный формат данных запроса";
                    break;
                case -585:
                    strErr = "Ошибка при инициализации модуля SSL";
                    break;
                case -586:
                    strErr = "Не задано ни одно из свойств (CertSubjectName, CertFilePath, KeyFilePath, KeyPassword)";
                    break;
                case -587:
                    strErr = "Неверный тип идентификатора карты";
                    break;
                case -594:
                    strErr = "Не правильная инициализация объекта, не задаются свойства Terminal, Location, PartnerID";
                    break;
                case -595:
                    strErr = "Вызвана функция Flush в момент выполнения автоматического сеанса связи";
                    break;
                case -598:
                    strErr = "Для пользователя PCX отсутствуют права доступа на запись (чтение) к файлам профиля PCX. ";
                    break;
                case -991:
                    strErr = "Другая ошибка. Состояние счета не было изменено, откат не требуется.";
                    break;
                default:
                    strErr = "Ошибка PCX";
                    break;
            }
            
            return strErr;
        }

        /// <summary>
        /// Returns the same text as GetErrorMessage for every code.
        /// </summary>
        public string GetErrorInfo(int errCode)
        {
            return GetErrorMessage(errCode);
        }

        /// <summary>
        /// These factories let COM callers obtain concrete request, response and item objects
        /// through their interface types instead of creating the classes themselves.
        /// </summary>
        public _DloyconAuthRequestData CreateAuthRequest()
        {
            _DloyconAuthRequestData adr = new DAuthRequest();
            return adr;
        }

        public _DloyconAuthResponseData CreateAuthResponse()
        {
            _DloyconAuthResponseData ad = new DAuthResponse();
            return ad;
        }

        public _DloyconPaymentItem CreatePaymentItem()
        {
            _DloyconPaymentItem pm = new DPaymentItem();
            return pm;
        }

        public _DloyconChequeItem CreateChequeItem()
        {
            _DloyconChequeItem nCi = new DChequeItem();
            return nCi;
        }

        public int Echo()
        {
            return 0;
        }

        public int Activate(AuthRequest oarq, AuthResponse oars)
        {
            return 0;
        }

        public int AuthGift(AuthRequest arq, AuthResponse ars)
        {
            return 0;
        }

        public int LinkCard(LinkRequest lr, AuthResponse ars)
        {
            return 0;
        }

        public int ReplaceCard(ReplaceRequest rrq, AuthResponse ars)
        {
            return 0;
        }

        public int EnableBkgndFlush(int enable)
        {
            return 0;
        }

        /// <summary>
        /// Sends the service object's queue and returns 0 whenever SendQueue does not throw.
        /// </summary>
        public int Flush()
        {
            lc.lctQueue.SendQueue();
            return 0;
        }

        /// <summary>
        /// Passes through the service object's version string, so an initializer has to run first.
        /// </summary>
        public string GetVersion()
        {
            return lc.GetVersion();
        }
        public int SetCardMapping(string Mask)
        {
            return 0;
        }

        public int ResetCardMapping()
        {
            return 0;
        }

        public int CommitOfflineOperations()
        {
            return 0;
        }

        public int CancelOfflineOperations()
        {
            return 0;
        }

        /// <summary>
        /// Returns the first item with this Name, compared ordinally, or null when none matches.
        /// c.GetCount() is evaluated again on each pass.
        /// </summary>
        public FmtCardInfo FindFmtCardInfoItem(CollectionCtrl c, string Name)
        {
            for (int i = 0; i < c.GetCount(); i++)
            {
                FmtCardInfo ci = (FmtCardInfo)c.GetItem(i);
                if (ci.Name == Name)
                {
                    return ci;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first payment item whose PayMeans equals Mean, such as the "P" or "N" values
        /// the AuthPoints methods test for, or null when none matches.
        /// </summary>
        public PaymentItem FindPaymentItem(CollectionCtrl c, string Mean)
        {
            for (int i = 0; i < c.GetCount(); i++)
            {
                PaymentItem pi = (PaymentItem)c.GetItem(i);
                if (pi.PayMeans == Mean)
                {
                    return pi;
                }
            }
            return null;
        }

        /// <summary>
        /// Both Type and Critical must match. An extension of the right Type but a different
        /// Critical value is skipped.
        /// </summary>
        public _Dextensions FindExtension(CollectionCtrl c, string Type, int Critical)
        {
            for (int i = 0; i < c.GetCount(); i++)
            {
                _Dextensions exts = (_Dextensions)c.GetItem(i);
                if (exts.Type == Type && exts.Critical == Critical)
                {
                    return exts;
                }
            }
            return null;
        }

        /// <summary>
        /// Delegates hashing to lc.lct.GetSHA1, so lc has to exist first.
        /// </summary>
        public string SHA1(string str)
        {
            return lc.lct.GetSHA1(str);
        }

        public int GetInfoDeals(string ClientID, int ClientIDType, InfoDealsResponse id)
        {
            return 0;
        }

        public int AuthDeals(AuthDealsRequest arq, AuthResponse ars)
        {
            return 0;
        }

        public int DirectPoints(DirectRequest drq, AuthResponse ars)
        {
            return 0;
        }

        public int IssueDeal(IssueDealRequest idrq, IssueDealResponse idrs)
        {
            return 0;
        }

        public LinkRequest CreateLinkRequest()
        {
            LinkRequest dLr = new LinkRequest();
            return dLr;
        }
        public ReplaceRequest CreateReplaceRequest()
        {
            ReplaceRequest rq = new ReplaceRequest();
            return rq;
        }

        public _DloyconTransaction CreateTransaction()
        {
            _DloyconTransaction t = new DTransaction();
            return t;
        }
        /// <summary>
        /// RefundRequest and RefundResponse from these factories are the types Refund(object,
        /// object) casts its arguments to.
        /// </summary>
        public RefundRequest CreateRefundRequest()
        {
            RefundRequest r = new RefundRequest();
            return r;
        }
        public RefundResponse CreateRefundResponse()
        {
            RefundResponse r = new RefundResponse();
            return r;
        }

        public _Dextensions CreateExtension()
        {
            _Dextensions e = new DExtension();
            return e;
        }
        public InfoRequest CreateInfoRequest()
        {
            InfoRequest e = new InfoRequest();
            return e;
        }
        public InfoDealsResponse CreateInfoDealsResponse()
        {
            InfoDealsResponse e = new InfoDealsResponse();
            return e;
        }
        public AuthDealsRequest CreateAuthDealsRequest()
        {
            AuthDealsRequest t = new AuthDealsRequest();
            return t;
        }
        public Deal CreateDeal()
        {
            Deal e = new Deal();
            return e;
        }
        public DirectRequest CreateDirectRequest()
        {
            DirectRequest e = new DirectRequest();
            return e;
        }
        public IssueDealRequest CreateIssueDealRequest()
        {
            IssueDealRequest e = new IssueDealRequest();
            return e;
        }
        public IssueDealResponse CreateIssueDealResponse()
        {
            IssueDealResponse e = new IssueDealResponse();
            return e;
        }

        /// <summary>
        /// CreateCardInfoItemt returns CardInfoItem, the type FindCardInfoItem searches for.
        /// CreateCardInfoItem below returns FmtCardInfo, the type FindFmtCardInfoItem searches for.
        /// </summary>
        public CardInfoItem CreateCardInfoItemt()
        {
            CardInfoItem e = new CardInfoItem();
            return e;
        }
        public FmtCardInfo CreateCardInfoItem()
        {
            FmtCardInfo e = new FmtCardInfo();
            return e;
        }
	}

}
