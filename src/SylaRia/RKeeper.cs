/*
 * Connects point-of-sale callbacks to a loyalty service reached through a SylaRia object. Card
 * lookups turn a scanned number into a cached RKData entry, receipt callbacks scan or parse the
 * check XML and post it, and cancellation callbacks reverse a posting saved earlier. Card state
 * lives in a static RKDataArray searched by card number or by account. Entries are copied out,
 * changed and written back with RewriteData; they are refreshed after 30 seconds or after a posted
 * receipt, and evicted after iDelay seconds. Each successful receipt is appended to a
 * semicolon-separated file, and a file last written on an earlier day is moved into a Transactions
 * folder. Static fields carry the cheque number, restaurant and unit codes, online flag, slip text
 * and a one-shot error from the receipt callback to later calls.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Threading;

namespace SylaRia
{
    
    /// <summary>
    /// Bridges POS callbacks to the loyalty service through a SylaRia instance; per-card state lives
    /// in a static list shared by all instances.
    /// </summary>
    public class RKeeper
    {
        /// <summary>
        /// Thin wrapper over SylaRia.Collection holding RKData values; items are boxed structs, so
        /// callers get copies and must write changes back with RewriteData.
        /// </summary>
        internal class RKDataArray
        {
            public RKDataArray()
            {
                Items = new SylaRia.Collection();
            }
        
            public int AddItem(object piItem)
            {
                return this.Items.AddItem(piItem);
            }
        
            /// <summary>
            /// Always reports 0, so the return value carries no status.
            /// </summary>
            public int ClearItems()
            {
                this.Items.Clear();
                return 0;
            }
        
            public int GetCount()
            {
                return this.Items.GetCount();
            }
        
            public RKData GetItemAt(int nIndex)
            {
                return (RKData)this.Items.GetItem(nIndex);
            }
        
            public bool RemoveItem(int nIndex)
            {
                return this.Items.RemoveItem(nIndex);
            }
        
            private SylaRia.Collection Items;
        }
        
        /// <summary>
        /// One cached card: the lookup keys, the figures last read from the service, and the texts
        /// shown or printed for it.
        /// </summary>
        internal struct RKData
        {
            /// <summary>
            /// Chooses the identifier sent to the service: sCardNumber when true, sCardHash when
            /// false.
            /// </summary>
            public bool bEANPresent;
            /// <summary>
            /// Key for FindDataByCard and RewriteData; it holds the number exactly as the POS
            /// passed it.
            /// </summary>
            public long Card;
            /// <summary>
            /// Key for the account-based callbacks. It is taken from characters 3–11 of the service
            /// card number, or made from 700000000 plus the static counter when the card can't be
            /// resolved.
            /// </summary>
            public uint Account;
            public string sCardNumber;
            public string sCardPAN;
            public string sCardHash;
            /// <summary>
            /// Balance, maximum discount, earned points and written-off points are kept in
            /// hundredths, so 12.34 points is stored as 1234.
            /// </summary>
            public int iBalance;
            public int iMaxDiscount;
            public int iBonus;
            public int iWriteoff;
            public bool bTransactionStarted;
            /// <summary>
            /// Set after a receipt is posted, so the next card lookup reads from the service
            /// instead of using the cache.
            /// </summary>
            public bool bTransactionComplete;
            public bool CardActive;
            /// <summary>
            /// Time of the last service read. It drives the 30-second refresh in NewQuery and the
            /// eviction in RKFreeOldStructs.
            /// </summary>
            public DateTime lastCall;
            /// <summary>
            /// Time of the last posted receipt. GetCardInfoEx shows the stored slip for 30 seconds
            /// after it, and GetCardMessage2L shows the full slip for 10 seconds.
            /// </summary>
            public DateTime lastTransaction;
            public string sMessage;
            /// <summary>
            /// Slip text built by ParseAndExecEx after a successful posting.
            /// </summary>
            public string sPrintInfo;
            public string sDopInfo;
        }
        
        /// <summary>
        /// One line of the transaction file, stored as cheque;card;transaction;date.
        /// </summary>
        [Serializable()]
        internal struct RKStTransaction
        {
            public string sChequeNumber;
            public string sTransaction;
            public string sCardNumber;
            public string sDate;
        }
        
        internal string sRKCardNumber = "";
        /// <summary>
        /// A relative path, so it resolves against the process's current directory; the archive
        /// folder is created beside it.
        /// </summary>
        internal string sTransactionFile = "transact.sav";
        /// <summary>
        /// Cache lifetime in seconds for RKFreeOldStructs. At 1200, an entry not read from the
        /// service for 20 minutes is dropped.
        /// </summary>
        internal long iDelay = 1200;
        
        private SylaRia lc;
        /// <summary>
        /// Reset to 0 only by a Kind 3 call in Transaction.
        /// </summary>
        internal int iRKDiscount;
        internal bool bRKTransStarted;
        internal bool bRKTransComplete;
        internal int iRKBalance;
        internal int iRKMaxDiscount;
        /// <summary>
        /// Static counter for made-up accounts, shared by every instance. It is incremented before
        /// use, so the first such account is 700000002.
        /// </summary>
        private static int iAccount = 1;
        internal decimal iRKBonus;
        internal long tmpCard64;
        internal int tmpCard32;
        /// <summary>
        /// Set by TransactionL after a cancellation; CheckInfoL ignores receipts that arrive within
        /// 20 seconds of it.
        /// </summary>
        internal DateTime TransactCall;
        /// <summary>
        /// Static, so every RKeeper instance shares one card cache, and Init replaces it with an
        /// empty list.
        /// </summary>
        private static RKDataArray rkArray;
        
        /// <summary>
        /// Must run before the account-based callbacks, which use lc and rkArray without creating
        /// them. Calling it again discards every cached card.
        /// </summary>
        internal void Init(SylaRia lcIn)
        {
            lc = lcIn;
            rkArray = new RKDataArray();
        }
        internal void Close()
        {
            lc.Close();
        }
        
        /// <summary>
        /// Archives a transaction file last written on an earlier calendar day, so each day's file
        /// starts empty; a file from today stays in place. File.Move throws if an archive with the
        /// same name already exists.
        /// </summary>
        internal void RKMoveTransactions()
        {
            if (File.Exists(sTransactionFile))
            {
                // Compares calendar dates only, so a file written late the previous day is
                // archived on the first call today.
                DateTime FileDate = File.GetLastWriteTime(sTransactionFile);
                if (FileDate.Date < System.DateTime.Now.Date)
                {
                    string dirPath = "Transactions";
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    // The archive name comes from lc.Date2Str applied to the file's last write
                    // time.
                    File.Move(sTransactionFile, dirPath + "\\" + lc.Date2Str(FileDate) + ".sav");
                }
            }
        }
        
        internal RKStTransaction[] ReadTransactions()
        {
            RKMoveTransactions();
            
            // Starts empty, so a missing file gives an empty array.
            string[] sLines = new string[0];
            string str;
            if (File.Exists(sTransactionFile))
            {
                TextReader textReader = new StreamReader(sTransactionFile);
                while (true)
                {
                    str = textReader.ReadLine();
                    if (str == null)
                    {
                        break;
                    }
                    string[] sLines1 = new string[sLines.Length + 1];
                    sLines.CopyTo(sLines1, 0);
                    sLines = sLines1;
                    sLines[sLines.Length - 1] = str;
                }
                textReader.Close();
            }
            // Each line is split on its first three semicolons: "12;2550000012346;T9; " gives
            // cheque 12, card 2550000012346, transaction T9 and date " ". Fields whose semicolon
            // is missing stay null and the rest goes to sDate, so "12;X" gives cheque 12 and date
            // X.
            RKStTransaction[] storage = new RKStTransaction[sLines.Length];
            for (int i = 0; i < sLines.Length; i++)
            {
                str = sLines[i];
                storage[i] = new RKStTransaction();
                int index = str.IndexOf(";");
                if (index != -1)
                {
                    storage[i].sChequeNumber = str.Substring(0, index);
                    str = str.Remove(0, index + 1);
                }
                index = str.IndexOf(";");
                if (index != -1)
                {
                    storage[i].sCardNumber = str.Substring(0, index);
                    str = str.Remove(0, index + 1);
                }
                index = str.IndexOf(";");
                if (index != -1)
                {
                    storage[i].sTransaction = str.Substring(0, index);
                    str = str.Remove(0, index + 1);
                }
                storage[i].sDate = str;
            }
            return storage;
        }
        /// <summary>
        /// Overwrites the whole file with every entry whose cheque number and transaction are not
        /// string.Empty. Null fields pass that test and are written as empty text.
        /// </summary>
        internal void WriteTransactions(RKStTransaction[] tr)
        {
            StreamWriter streamWriter = new StreamWriter(sTransactionFile,false);
            for (int i = 0; i < tr.Length; i++)
            {
                if (tr[i].sChequeNumber != string.Empty & tr[i].sTransaction != string.Empty)
                {
                    streamWriter.WriteLine(tr[i].sChequeNumber + ";" + tr[i].sCardNumber + ";" + tr[i].sTransaction + ";" + tr[i].sDate);
                }
            }
            streamWriter.Close();
        }
        /// <summary>
        /// Appends by reading every line, adding one entry and rewriting the file. ReadTransactions
        /// archives a stale file first, so the entry lands in today's file.
        /// </summary>
        internal void RKSaveTransaction(RKStTransaction RKStTransaction)
        {
            RKStTransaction[] storage = ReadTransactions();
            RKStTransaction[] storage2 = new RKStTransaction[storage.Length + 1];
            storage.CopyTo(storage2, 0);
            storage2[(storage2.Length - 1)].sChequeNumber = RKStTransaction.sChequeNumber;
            storage2[(storage2.Length - 1)].sTransaction = RKStTransaction.sTransaction;
            storage2[(storage2.Length - 1)].sCardNumber = RKStTransaction.sCardNumber;
            storage2[(storage2.Length - 1)].sDate = RKStTransaction.sDate;
            storage = storage2;
            WriteTransactions(storage);
        }
        
        /// <summary>
        /// Scans every entry without stopping, so when a cheque number repeats, the last match
        /// wins. With no match the result is a default struct whose fields are null.
        /// </summary>
        internal RKStTransaction RKFindTransaction(string sChequeNumber)
        {
            RKStTransaction[] storage = this.ReadTransactions();
            RKStTransaction result = new RKStTransaction();
            for (int i = 0; i < storage.Length; i++)
            {
                if (storage[i].sChequeNumber == sChequeNumber)
                {
                    result = storage[i];
                }
            }
            return result;
        }
        
        /// <summary>
        /// Rebuilds the list without the entries whose cheque number matches, then rewrites the
        /// file. Only the cheque number is compared; the card and transaction of the argument are
        /// ignored.
        /// </summary>
        internal void RKDeleteTransaction(RKStTransaction RKStTransaction)
        {
            RKStTransaction[] storage = this.ReadTransactions();
            bool changed = false;
            RKStTransaction[] storage2 = new RKStTransaction[storage.Length];
            int index = 0;
            for (int i = 0; i < storage.Length; i++)
            {
                if (storage[i].sChequeNumber == RKStTransaction.sChequeNumber)
                {
                    changed = true;
                }
                else
                {
                    storage2[index] = new RKStTransaction();
                    storage2[index].sChequeNumber = storage[i].sChequeNumber;
                    storage2[index].sTransaction = storage[i].sTransaction;
                    storage2[index].sCardNumber = storage[i].sCardNumber;
                    storage2[index].sDate = storage[i].sDate;
                    index++;
                }
            }
            // With one match, storage2 has one unused slot at the end, and this trims it by
            // copying the first Length-1 entries. With no match the file is rewritten unchanged.
            if (changed)
            {
                RKStTransaction[] storage3 = new RKStTransaction[storage.Length - 1];
                Array.Copy(storage2, 0, storage3, 0, storage3.Length);
                storage2 = storage3;
            }
            storage = storage2;
            this.WriteTransactions(storage);
        }
        
        /// <summary>
        /// Creates the shared cache only when it is missing, so cards cached through another
        /// instance survive.
        /// </summary>
        internal void CreateRKDataArray() {
            if (rkArray == null)
            {
                rkArray = new RKDataArray();
            }
        }

        internal RKData CreateRKDataItem()
        {
            return new RKData();
        }

        /// <summary>
        /// Returns 0 before the cache exists instead of failing.
        /// </summary>
        internal int GetDataCount()
        {
            if (rkArray != null) 
            {
                return rkArray.GetCount();
            }
            return 0;
        }

        /// <summary>
        /// Linear scan by card number that returns a copy of the first match; it expects the cache
        /// to exist. Every compared entry is logged.
        /// </summary>
        internal bool FindDataByCard(long Card,out RKData data)
        {
            data = new RKData();
            for (int i = 0; i < rkArray.GetCount();i++ )
            {
                RKData tmpData = rkArray.GetItemAt(i);
                lc.WriteLog("1: " + tmpData.Card.ToString() + " 2: " + Card.ToString());
                if (tmpData.Card == Card)
                {
                    data = tmpData;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same scan as FindDataByCard but on Account. Entries not yet resolved all have Account 0,
        /// so a lookup for 0 returns the first of them.
        /// </summary>
        internal bool FindDataByAccount(int Account, out RKData data)
        {
            data = new RKData();
            for (int i = 0; i < rkArray.GetCount(); i++)
            {
                RKData tmpData = rkArray.GetItemAt(i);
                if (tmpData.Account == Account)
                {
                    data = tmpData;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the cached entry with the same Card by removing it and appending the new copy,
        /// so the entry moves to the end of the list. A card that isn't cached is ignored, which is
        /// why NewData adds the entry before any RewriteData.
        /// </summary>
        internal void RewriteData(RKData data) {
            if (rkArray == null)
            {
                return;
            }
            for (int i = 0; i < rkArray.GetCount(); i++)
            {
                RKData tmpData = rkArray.GetItemAt(i);
                if (tmpData.Card == data.Card)
                {
                    rkArray.RemoveItem(i);
                    rkArray.AddItem(data);
                    return;
                }
            }
        }

        /// <summary>
        /// Fills a fresh entry from the raw card number and adds it to the cache even when it
        /// returns false, so a rejected card keeps its error message until it expires. The digit
        /// count picks the handling: 13 digits are used as the card number as they are. Longer
        /// numbers must match a prefix in the BIN file and are then identified by lc.lct.GetSHA1.
        /// Shorter ones are expanded by GenCardNumber.
        /// </summary>
        internal bool NewData(long Card, ref RKData data)
        {
            bool result = true;
            data.sMessage = "";
            data.sPrintInfo = "";
            data.sDopInfo = "";
            data.Card = Card;
            data.bTransactionStarted = false;
            data.bTransactionComplete = false;
            // With lastCall set to now, NewQuery treats the entry as fresh for the next 30
            // seconds.
            data.lastCall = DateTime.Now;
            data.CardActive = true;
            data.Account = 0;
            string sCard = Card.ToString();
            data.sCardNumber = "";
            if (sCard.Length == 13)
            {
                data.sCardNumber = sCard;
                data.bEANPresent = true;
            }
            else if (sCard.Length > 13)
            {
                data.sCardPAN = sCard;
                data.bEANPresent = false;
                if (ChequeBIN(sCard))
                {
                    // From here the hash identifies the card to the service, until GetInfoByCard
                    // swaps in the card number the service returns.
                    data.sCardHash = lc.lct.GetSHA1(sCard);
                }
                else
                {
                    data.sMessage = "Польза (Библиотека): Карта не является картой \"Польза\"";
                    result = false;
                }
            }
            else
            {
                data.sCardNumber = GenCardNumber(sCard);
                data.bEANPresent = true;
            }
            lc.WriteLog("GetCardInfo: sCardNumber: " + data.sCardNumber);
            rkArray.AddItem(data);
            return result;
        }
        /// <summary>
        /// True when more than 30 seconds have passed since lastCall. An entry never stamped has
        /// DateTime.MinValue and is always stale.
        /// </summary>
        internal bool NewQuery(RKData data)
        {
            DateTime now = DateTime.Now;
            long diff = now.Ticks - data.lastCall.Ticks;
            TimeSpan sDiff = new TimeSpan(diff);
            if (sDiff.TotalSeconds > 30)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Reads the balance and discount limit for the card into data. The GetBalance results -1,
        /// -3 and -6 select separate branches, and any other negative value gets the settings-error
        /// message. Only paths that reach the end stamp lastCall and write the entry back; the
        /// early false returns leave the write-back to the caller.
        /// </summary>
        internal bool GetInfoByCard(ref RKData data)
        {
            decimal resb = 0;
            if (data.bEANPresent)
            {
                resb = lc.GetBalance(data.sCardNumber);
            }
            else
            {
                resb = lc.GetBalance(data.sCardHash);
            }
            if (resb >= 0)
            {
                lc.WriteLog("b >= 0");
                // Converts the balance to hundredths by truncation, so 12.345 becomes 1234.
                data.iBalance = (int)(resb * 100);
                // Replaces the number with the one the service returned and takes Account from its
                // nine characters after the first three. For 2550000012346 that is 000001234, so
                // the account is 1234. From here the entry is addressed by card number, even if it
                // started as a PAN.
                data.sCardNumber = lc.lct.Sale.Card.CardNumber;
                data.Account = Convert.ToUInt32(data.sCardNumber.Substring(3, 9));
                data.bEANPresent = true;
                data.bTransactionComplete = false;
                if (lc.IsCardActive())
                {
                    data.CardActive = true;
                    // The "1" cheque number and 999999999 sum are passed as shown. A 0 result sets
                    // the message that points can only be earned, a positive one clears the texts,
                    // and a negative one is handled below.
                    data.iMaxDiscount = lc.GetMaxDiscount100(data.sCardNumber, "1", 999999999);
                    if (data.iMaxDiscount == 0)
                    {
                        data.sMessage = "Польза (Процессинг): Нет доступных баллов для списания. Возможно только начисление";
                    }
                    else
                    if (data.iMaxDiscount > 0)
                    {
                        data.sMessage = "";
                        data.sDopInfo = "";
                    }
                    else
                    {
                        // The activity check is repeated to choose the message. An active card
                        // gets the service's own message; an inactive one is marked inactive with
                        // no discount.
                        if (lc.IsCardActive())
                        {
                            data.sMessage = "Польза (Библиотека): " + lc.GetMessage();
                        }
                        else
                        {
                            data.CardActive = false;
                            data.iMaxDiscount = 0;
                            data.sMessage = "Польза (Процессинг): Карта не активна";
                            data.sDopInfo = "Польза (Процессинг): Карта не активна";
                        }
                    }
                }
                else
                {
                    data.CardActive = false;
                    data.iMaxDiscount = 0;
                    data.sMessage = "Польза (Процессинг): Карта не активна";
                    data.sDopInfo = "Польза (Процессинг): Карта не активна";
                }
            }
            else if (resb == -1){
                if (!lc.IsCardActive()) {
                    data.CardActive = false;
                    data.iMaxDiscount = 0;
                    data.sMessage = "Польза (Процессинг): Карта не активна";
                    data.sDopInfo = "Польза (Процессинг): Карта не активна";
                    return false;
                }
                // When a receipt was posted and the balance call now returns -1, the figures are
                // zeroed. The flag is cleared so the next lookup doesn't refresh again at once.
                if (data.bTransactionComplete == true)
                {
                    data.iBalance = 0;
                    data.CardActive = true;
                    data.iMaxDiscount = 0;
                    data.sMessage = "Польза (Библиотека): Нет доступа к процессингу";
                    data.sDopInfo = "Возможно только начисление";
                    data.bTransactionComplete = false;
                }
                else
                {
                    // An entry with no account gets a made-up one so the POS can still address it.
                    // An entry that already has an account keeps its values.
                    if (data.Account == 0)
                    {
                        lc.WriteLog("Offline");
                        data.iBalance = 0;
                        data.iMaxDiscount = 0;
                        data.CardActive = true;
                        iAccount++;
                        data.Account = Convert.ToUInt32(700000000 + iAccount);
                        data.sMessage = "Польза (Библиотека): Нет доступа к процессингу";
                        data.sDopInfo = "Возможно только начисление";
                    }
                }
            }
            else if (resb == -3) {
                data.iMaxDiscount = 0;
                iAccount++;
                data.Account = Convert.ToUInt32(700000000 + iAccount);
                data.sMessage = "Польза (Библиотека): Карта не является картой \"Польза\"";
                return false;
            }
            else if (resb == -6)
            {
                data.iMaxDiscount = 0;
                iAccount++;
                data.Account = Convert.ToUInt32(700000000 + iAccount);
                data.sMessage = "Польза (Процессинг): Карта не найдена";
                return false;
            }
            else {
                data.sMessage = "Польза (Библиотека): Ошибка получения информации по карте. Проверьте настройки sylaria.ini";
                return false;
            }
            data.lastCall = DateTime.Now;
            RewriteData(data);
            return true;
        }
        
        /// <summary>
        /// Drops entries whose lastCall is older than iDelay seconds. It works on the array passed
        /// in, which callers pass as the shared cache.
        /// </summary>
        internal void RKFreeOldStructs(RKDataArray array) {
            DateTime now = DateTime.Now;
            for (int i = 0; i < array.GetCount(); i++)
            {
                RKData data = array.GetItemAt(i);
                long diff = now.Ticks - data.lastCall.Ticks;
                TimeSpan sDiff = new TimeSpan(diff);
                if (sDiff.TotalSeconds > iDelay)
                {
                    array.RemoveItem(i);
                }
            }
        }        

        /// <summary>
        /// Returns true when the card starts with any prefix in SylaRiaBins.ini. Reading stops at
        /// the first empty line or at a prefix longer than the card, so later lines go unchecked.
        /// </summary>
        internal bool ChequeBIN(string sCard)
        {
            string sBINsFile = "SylaRiaBins.ini";
            if (!File.Exists(sBINsFile))
            {
                return false;
            }
            TextReader textReader = new StreamReader(sBINsFile);
            string str = "";
            while (true)
            {
                str = textReader.ReadLine();
                if (str == null | str == string.Empty)
                {
                    break;
                }
                str = str.Trim();
                if (sCard.Length >= str.Length)
                {
                    // The line is trimmed first, so spaces around a prefix in the file don't
                    // affect the match.
                    if (sCard.Substring(0, str.Length) == str.Trim())
                    {
                        textReader.Close();
                        return true;
                    }
                }
                else
                {
                    break;
                }
            }
            textReader.Close();
            return false;
        }
        
        internal string GenPAN(string sCard)
        {
            return sCard + "0";
        }
        /// <summary>
        /// Builds a 13-digit number: it pads the input to 9 digits, prefixes 255 and appends an
        /// EAN-13 check digit. For 1234 the first 12 digits are 255000001234. Odd positions give
        /// 2+5+0+0+1+3=11, even positions give (5+0+0+0+2+4)×3=33, the sum is 44, and the result is
        /// 2550000012346. A non-digit among the first 12 characters, such as a minus sign, returns
        /// an empty string. Digits after the 12th are not used.
        /// </summary>
        internal string GenCardNumber(string sCard)
        {
            while (sCard.Length < 9)
            {
                sCard = "0" + sCard;
            }
            sCard = "255" + sCard;
            int[] digits = new int[13];
            int i;
            try
            {
                for (i = 0; i <= 11; i++)
                {
                    digits[i] = Convert.ToInt16(sCard.Substring(i, 1));
                }
            }
            catch
            {
                return "";
            }
            int sum = digits[0] + digits[2] + digits[4] + digits[6] + digits[8] + digits[10] + (digits[1] + digits[3] + digits[5] + digits[7] + digits[9] + digits[11]) * 3;
            // Rounds the sum up to the next multiple of 10 and takes the difference: 44 gives 6,
            // and a sum already divisible by 10, such as 40, gives 0.
            int checkDigit = (int)(Math.Ceiling((decimal)sum / 10) * 10) - sum;
            sCard = "";
            for (i = 0; i <= 11; i++)
            {
                sCard += digits[i];
            }
            sCard = sCard + checkDigit.ToString();
            return sCard;
        }
        
        /// <summary>
        /// Logs the call and returns 0 without filling rkInfo. Its only other work is creating lc
        /// on first use.
        /// </summary>
        internal int GetCardInfo(int Card, ref RKCardInfo rkInfo)
        {
            
            if (lc == null)
            {
                lc = new SylaRia();
                lc.Init();
            }
            lc.lct.WriteLog("GetCardInfo");
            return 0;
        }
        
        /// <summary>
        /// Card lookup: creates lc and the cache if needed, evicts stale entries, resolves the card
        /// through the cache or the service, and fills rkInfo. It always returns 0; a failure shows
        /// as Locked = 1 with the message in DopInfo.
        /// </summary>
        internal int GetCardInfoL(long Card, uint Restaurant, uint UnitNo, ref RKCardInfoL rkInfo)
        {
            bool Err = false;
            if (lc == null)
            {
                lc = new SylaRia();
                lc.Init();
            }
            CreateRKDataArray();

            RKFreeOldStructs(rkArray);

            RKData rkData;
            // rkData is a copy, so every change must be written back with RewriteData before later
            // calls can see it.
            bool bResult = FindDataByCard(Card, out rkData);
            // A new card is added by NewData and read from the service once. Both steps stamp
            // lastCall, so the refresh below is skipped for it.
            if (bResult == false)
            {
                if (NewData(Card, ref rkData))
                {
                    lc.WriteLog("New Card");
                    if (!GetInfoByCard(ref rkData))
                    {
                        Err = true;
                    }
                    RewriteData(rkData);
                }
                else
                {
                    Err = true;
                }
            }                      
             
            // Refreshes when the entry is older than 30 seconds or a receipt was posted since the
            // last read.
            if (NewQuery(rkData) | (rkData.bTransactionComplete))
            {
                if (rkData.bTransactionComplete)
                {
                    lc.WriteLog("First query after transaction by card");
                }
                lc.WriteLog("NewQuery");
                if (!GetInfoByCard(ref rkData))
                {
                    Err = true;
                }
                RewriteData(rkData);
            }
            else
            {
                lc.WriteLog("Cashed data");
            }

            string Holder = "";
            rkInfo.Deleted = 0;
            rkInfo.Seize = 0;
            rkInfo.StopDate = 0;
            rkInfo.Holy = 0;
            rkInfo.Manager = 0;
            // The discount code comes from an additional parameter whose name depends on whether
            // any points can be written off. The numbers are the defaults used when the parameter
            // is absent.
            if (rkData.iMaxDiscount == 0)
            {
                rkInfo.Discount = (ushort)lc.GetAddParameter("ТМК нулевой скидки", 55);
            }
            else
            {
                rkInfo.Discount = (ushort)lc.GetAddParameter("ТМК максимальной скидки", 77);
            }
            rkInfo.Summa = 0;
            rkInfo.Holder = Holder;
            rkInfo.Bonus = 0;
            if (rkData.CardActive)
            {
                rkInfo.Locked = 0;
            }
            else
            {
                rkInfo.Locked = 1;
            }
            // Any failure in this call locks the card, even if the entry says it is active.
            if (Err)
            {
                rkInfo.Locked = 1;            
            }          
            // The cached maximum discount is in hundredths.
            rkInfo.DiscLimit = rkData.iMaxDiscount;
            rkInfo.Unpay = 0;
            rkInfo.DopInfo = rkData.sMessage;
            rkInfo.Sum2 = 0;
            rkInfo.Sum3 = 0;
            rkInfo.Sum4 = 0;
            rkInfo.Sum5 = 0;
            // The POS receives Account, not the scanned number, as the card number, and passes it
            // back in the account-based callbacks.
            rkInfo.CardNumber = rkData.Account;
            rkInfo.Sum6 = 0;
            rkInfo.Sum7 = 0;
            rkInfo.Sum8 = 0;
            return 0;
        }
        
        /// <summary>
        /// Same lookup as GetCardInfoL, but it also returns the balance and the screen and print
        /// texts. The Inp parameters are not read, the Out values are always empty, and it returns
        /// 0.
        /// </summary>
        internal int GetCardInfoEx(long Card, uint Restaurant, uint UnitNo, ref RKCardInfoEx rkInfo, string InpBuf, uint InpLen, ushort InpKind, out string OutBuf, out uint OutLen, out ushort OutKind)
        {
            OutBuf = "";
            OutLen = 0;
            OutKind = 0;
            bool Err = false;
            if (lc == null)
            {
                lc = new SylaRia();
                lc.Init();
            }
            CreateRKDataArray();

            RKFreeOldStructs(rkArray);
            
            RKData rkData;
            bool bResult = FindDataByCard(Card, out rkData);
            if (bResult == false)
            {
                lc.WriteLog("Card Finded");
                if (NewData(Card, ref rkData))
                {
                    if (!GetInfoByCard(ref rkData))
                    {
                        Err = true;
                    }
                    RewriteData(rkData);
                }
                else
                {
                    Err = true;
                }
            }
            
            if (NewQuery(rkData) | (rkData.bTransactionComplete))
            {
                lc.WriteLog("New query");
                if (!GetInfoByCard(ref rkData))
                {
                    Err = true;
                }
                RewriteData(rkData);
            }            
            
            string Holder = "";
            rkInfo.Deleted = 0;
            rkInfo.Seize = 0;
            rkInfo.StopDate = 0;
            rkInfo.Holy = 0;
            rkInfo.Manager = 0;
            if (rkData.iMaxDiscount == 0)
            {
                rkInfo.Discount = (ushort)lc.GetAddParameter("ТМК нулевой скидки", 55);
            }
            else
            {
                rkInfo.Discount = (ushort)lc.GetAddParameter("ТМК максимальной скидки", 77);
            }
            rkInfo.Summa = rkData.iBalance;
            rkInfo.Holder = Holder;
            rkInfo.Bonus = 0;
            if (rkData.CardActive)
            {
                rkInfo.Locked = 0;
            }
            else
            {
                rkInfo.Locked = 1;
            }
            if (Err)
            {
                rkInfo.Locked = 1;
            }
            rkInfo.DiscLimit = rkData.iMaxDiscount;
            rkInfo.Unpay = 0;
            rkInfo.DopInfo = rkData.sMessage;
            rkInfo.Sum2 = 0;
            rkInfo.Sum3 = 0;
            rkInfo.Sum4 = 0;
            rkInfo.Sum5 = 0;
            rkInfo.CardNumber = rkData.Account;
            rkInfo.Sum6 = 0;
            rkInfo.Sum7 = 0;
            rkInfo.Sum8 = 0;


            // A receipt failure recorded by TransactionsEx is shown once, on the next lookup by
            // any card, and then cleared.
            if (bShowErrCheque)
            {
                rkInfo.ScreenInfo = sErrorCheque;
                bShowErrCheque = false;
            }
            else
            {
                rkInfo.ScreenInfo = rkData.sMessage;
            }
            rkInfo.DopInfo = rkData.sDopInfo;
            DateTime now = DateTime.Now;
            long diff = now.Ticks - rkData.lastTransaction.Ticks;
            TimeSpan sDiff = new TimeSpan(diff);
            // Within 30 seconds of the last posted receipt, the stored slip is returned if there
            // is one; otherwise a card line is built. A card never posted has lastTransaction at
            // DateTime.MinValue and gets the card line.
            if (sDiff.TotalSeconds < 30)
            {
                if (rkData.sPrintInfo != string.Empty)
                {
                    rkInfo.PrintInfo = rkData.sPrintInfo;
                }
            }
            else
            {
                if (rkData.sCardPAN != null & rkData.sCardPAN != string.Empty)
                {
                    // Only the last 4 of the first 16 PAN digits are printed; of a shorter PAN,
                    // its last 4.
                    rkInfo.PrintInfo = "Карта ПОЛЬЗА: " + "************" + rkData.sCardPAN.Substring(Math.Min(12, rkData.sCardPAN.Length - 4), 4) + lc.NextLine();
                }
                else
                {
                    rkInfo.PrintInfo = "Карта ПОЛЬЗА: " + rkData.sCardNumber + lc.NextLine();
                }
                rkInfo.PrintInfo += "\r\n";
            }
            return 0;
        }
        
        /// <summary>
        /// Transaction callback keyed by the integer card, which GenCardNumber converts. Kind 3
        /// posts the accumulated discount: after Kind 1 calls of -500 and -300, a Kind 3 of 2000
        /// asks for the limit on 2800 and posts 800. Returns 0 unless a service call returned a
        /// negative value, then 1.
        /// </summary>
        internal int Transaction(int Card, RKTransactInfo Info)
        {
            string sCardNumber = GenCardNumber(Card.ToString());
            if (lc == null)
            {
                lc = new SylaRia();
                lc.Init();
            }
            lc.lct.WriteLog("Transaction");
            int ret = 0;
            int summa = (int)Info.Summa;
            lc.lct.WriteLog("Transaction Kind: " + Info.Kind.ToString() + " Summa: " + summa.ToString());
            uint RKCheckB = Info.RKCheckB;
            if (Info.Kind == 1 && summa < 0)
            {
                summa *= -1;
                // Discounts accumulate in this instance field until the check's Kind 3 payment.
                iRKDiscount += summa;
            }
            if (Info.Kind == 3)
            {
                ret = lc.GetMaxDiscount100(sCardNumber, RKCheckB.ToString(), summa + iRKDiscount);
                lc.lct.WriteLog("Transaction Ret: " + ret.ToString());
                if (ret >= 0)
                {
                    ret = lc.Cheque100(iRKDiscount);
                }
                // Cleared even when the service calls fail, so a failed check doesn't carry its
                // discounts into the next one.
                iRKDiscount = 0;
            }
            if (ret >= 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        
        /// <summary>
        /// Returns 0 without touching Info.
        /// </summary>
        internal int GetCardMessage(int Card, ref RKMessage Info)
        {
            return 0;
        }

        /// <summary>
        /// Posts a receipt for a card found by Account. The XML is scanned as text, not parsed, in
        /// one of three layouts chosen by its encoding declaration. Returns -1 if the account isn't
        /// cached, the Cheque result times 100 on success, or the negative result truncated to int.
        /// </summary>
        internal int ParseAndExec(int Account, string sXML)
        {

            string sCard = "";
            RKData rkData;
            if (FindDataByAccount(Account, out rkData)) {
                if (rkData.bEANPresent)
                {
                    sCard = rkData.sCardNumber;
                }
                else
                {
                    sCard = rkData.sCardHash;
                }                
            }
            else 
            {
                return -1;
            }
             
            string sChequeNum = "";
            SylaRia.ArrayItems LCArray = lc.CreateArrayItems();
            decimal iRKDiscSumm = 0;
            decimal iRKDiscPaySumm = 0;
            // Without a UTF-8 declaration, windows-1251 selects the layout with
            // OPERATION_DETAIL_ID, and anything else selects the layout that takes the first
            // Number attribute. A UTF-8 declaration selects the layout that starts at <Check>.
            if (sXML.IndexOf("encoding=\"UTF-8\"") == -1)
            {
                if (sXML.IndexOf("encoding=\"windows-1251\"") != -1)
                {
                    lc.lct.WriteLog("USC");
                    // Each Substring offset is the length of the token just found, such as 22 for
                    // the OPERATION_DETAIL_ID token or 21 for the Sysparams token, so the value
                    // starts right after the opening quote. The text is consumed forward, so
                    // attributes are read in the order they are searched.
                    int RKIndex = sXML.IndexOf(" OPERATION_DETAIL_ID=\"");
                    string sCheque = sXML.Substring(RKIndex + 22);
                    sChequeNum = sCheque.Substring(0, sCheque.IndexOf("\""));
                    RKIndex = sXML.IndexOf("<Sysparams RestCode=\"");
                    if (RKIndex != -1)
                    {
                        sXML = sXML.Substring(RKIndex + 21);
                        string sSysparams = sXML.Substring(0, sXML.IndexOf("\""));
                        // The RestCode value is split into its first four characters and a numeric
                        // rest; a non-numeric rest throws out of this method.
                        string restaurant = sSysparams.Substring(0, 4);
                        int restcode = Convert.ToInt32(sSysparams.Substring(4));
                    }
                    RKIndex = sXML.IndexOf("UnitNum=\"");
                    if (RKIndex != -1)
                    {
                        sXML = sXML.Substring(RKIndex + 9);
                        int unitnum = Convert.ToInt32(sXML.Substring(0, sXML.IndexOf("\"")));
                    }
                    RKIndex = sXML.IndexOf("<CheckLine ");
                    int LinesCount = 1;
                    // One Item per CheckLine, numbered from 1 in order. This layout reads Price,
                    // then Code, then Qnt, and Summ is Price × Quantity, e.g. 150.00 × 2 = 300.00.
                    while (RKIndex != -1)
                    {
                        
                        Item CurItem = lc.CreateItem();
                        CurItem.PositionNumber = LinesCount++;
                        sXML = sXML.Substring(RKIndex + 11);
                        RKIndex = sXML.IndexOf("Price=\"");
                        sXML = sXML.Substring(RKIndex + 7);
                        CurItem.Price = lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));                        
                        RKIndex = sXML.IndexOf("Code=\"");
                        sXML = sXML.Substring(RKIndex + 6).Trim();
                        CurItem.Article = sXML.Substring(0, sXML.IndexOf("\""));
                        RKIndex = sXML.IndexOf("Qnt=\"");
                        sXML = sXML.Substring(RKIndex + 5);
                        CurItem.Quantity = lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        CurItem.Summ = CurItem.Price * CurItem.Quantity;                        
                        LCArray.AddItem(CurItem);
                        RKIndex = sXML.IndexOf("<CheckLine ");
                    }
                    // Discounts are summed with their signs, so -50 and -30 add up to -80.
                    RKIndex = sXML.IndexOf("<discount ");
                    iRKDiscSumm = 0;
                    while (RKIndex != -1)
                    {
                        sXML = sXML.Substring(RKIndex + 10);
                        RKIndex = sXML.IndexOf("Sum=\"");
                        sXML = sXML.Substring(RKIndex + 5);
                        iRKDiscSumm += lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        lc.lct.WriteLog("Discount = " + sXML.Substring(0, sXML.IndexOf("\"")));
                        RKIndex = sXML.IndexOf("<discount ");
                    }
                    // The sign is fixed once after summing, as in the R-Keeper 7 layout.
                    if (iRKDiscSumm < 0)
                    {
                        iRKDiscSumm *= -1;
                    }
                    // Every "pay " found after the discounts adds its Sum to iRKDiscPaySumm.
                    RKIndex = sXML.IndexOf("pay ");
                    while (RKIndex != -1)
                    {
                     
                        sXML = sXML.Substring(RKIndex + 4);
                        RKIndex = sXML.IndexOf("Sum=\"");
                        sXML = sXML.Substring(RKIndex + 5);
                        iRKDiscPaySumm += lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        lc.lct.WriteLog(sXML.Substring(0, sXML.IndexOf("\"")));
                        RKIndex = sXML.IndexOf("pay ");
                    }
                    lc.lct.WriteLog("Parse finished");
                }
                else  // r-keeper 6.10x
                {
                    lc.lct.WriteLog("R-KEEPER 6.10X");
                    // This layout takes the cheque number from the first Number attribute and
                    // reads Code before Price and Qnt.
                    int RKIndex = sXML.IndexOf(" Number=\"");
                    sXML = sXML.Substring(RKIndex + 9);
                    sChequeNum = sXML.Substring(0, sXML.IndexOf("\""));
                    RKIndex = sXML.IndexOf("<Sysparams RestCode=\"");
                    if (RKIndex != -1)
                    {
                        sXML = sXML.Substring(RKIndex + 21);
                        string sSysparams = sXML.Substring(0, sXML.IndexOf("\""));
                        string restaurant = sSysparams.Substring(0, 4);
                        int restcode = Convert.ToInt32(sSysparams.Substring(4));
                    }
                    RKIndex = sXML.IndexOf("UnitNum=\"");
                    if (RKIndex != -1)
                    {
                        sXML = sXML.Substring(RKIndex + 9);
                        int unitnum = Convert.ToInt32(sXML.Substring(0, sXML.IndexOf("\"")));
                    }
                    RKIndex = sXML.IndexOf("<CheckLine ");
                    int LinesCount = 1;
                    while (RKIndex != -1)
                    {

                        Item CurItem = lc.CreateItem();
                        CurItem.PositionNumber = LinesCount++;
                        sXML = sXML.Substring(RKIndex + 11);
                        RKIndex = sXML.IndexOf("Code=\"");
                        sXML = sXML.Substring(RKIndex + 6).Trim();
                        CurItem.Article = sXML.Substring(0, sXML.IndexOf("\""));
                        RKIndex = sXML.IndexOf("Price=\"");
                        sXML = sXML.Substring(RKIndex + 7);
                        CurItem.Price = lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        RKIndex = sXML.IndexOf("Qnt=\"");
                        sXML = sXML.Substring(RKIndex + 5);
                        CurItem.Quantity = lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        CurItem.Summ = CurItem.Price * CurItem.Quantity;
                        LCArray.AddItem(CurItem);
                        RKIndex = sXML.IndexOf("<CheckLine ");
                    }
                    RKIndex = sXML.IndexOf("<discount ");
                    iRKDiscSumm = 0;
                    while (RKIndex != -1)
                    {
                        sXML = sXML.Substring(RKIndex + 10);
                        RKIndex = sXML.IndexOf("Sum=\"");
                        sXML = sXML.Substring(RKIndex + 5);
                        iRKDiscSumm += lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        lc.lct.WriteLog("Discount = " + sXML.Substring(0, sXML.IndexOf("\"")));
                        RKIndex = sXML.IndexOf("<discount ");
                    }
                    if (iRKDiscSumm < 0)
                    {
                        iRKDiscSumm *= -1;
                    }
                    RKIndex = sXML.IndexOf("pay ");
                    while (RKIndex != -1)
                    {
                        sXML = sXML.Substring(RKIndex + 4);
                        RKIndex = sXML.IndexOf("Sum=\"");
                        sXML = sXML.Substring(RKIndex + 5);
                        iRKDiscPaySumm += lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        lc.lct.WriteLog(sXML.Substring(0, sXML.IndexOf("\"")));
                        RKIndex = sXML.IndexOf("pay ");
                    }
                    lc.lct.WriteLog("Parse finished");
                }
            }
            else //  r-keeper 7
            {
                lc.lct.WriteLog("R-KEEPER 7");
                // This layout starts after the Check element opens and reads Number from there.
                int RKIndex = sXML.IndexOf("<Check ");
                sXML = sXML.Substring(RKIndex + 7);
                RKIndex = sXML.IndexOf("Number=\"");
                sXML = sXML.Substring(RKIndex + 8);
                sChequeNum = sXML.Substring(0, sXML.IndexOf("\""));
                RKIndex = sXML.IndexOf("<Sysparams RestCode=\"");
                if (RKIndex != -1)
                {
                    sXML = sXML.Substring(RKIndex + 21);
                    string sSysparams = sXML.Substring(0, sXML.IndexOf("\""));
                    string restaurant = sSysparams.Substring(0, 4);
                    int restcode = Convert.ToInt32(sSysparams.Substring(4));
                }
                RKIndex = sXML.IndexOf("UnitNum=\"");
                if (RKIndex != -1)
                {
                    sXML = sXML.Substring(RKIndex + 9);
                    int unitnum = Convert.ToInt32(sXML.Substring(0, sXML.IndexOf("\"")));
                }
                RKIndex = sXML.IndexOf("<CheckLine ");
                int LinesCount = 1;
                while (RKIndex != -1)
                {

                    Item CurItem = lc.CreateItem();
                    CurItem.PositionNumber = LinesCount++;
                    sXML = sXML.Substring(RKIndex + 10);
                    // A line whose memModiName appears after its first 10 characters is read as
                    // Qnt, Price, Code. Otherwise, including when memModiName is absent (-1), it
                    // is read as Price, Code, Qnt.
                    if (sXML.IndexOf("memModiName") > 10)
                    {
                        RKIndex = sXML.IndexOf("Qnt=\"");
                        sXML = sXML.Substring(RKIndex + 5);
                        CurItem.Quantity = lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        RKIndex = sXML.IndexOf("Price=\"");
                        sXML = sXML.Substring(RKIndex + 7);
                        CurItem.Price = lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        RKIndex = sXML.IndexOf("Code=\"");
                        sXML = sXML.Substring(RKIndex + 6).Trim();
                        CurItem.Article = sXML.Substring(0, sXML.IndexOf("\""));
                        CurItem.Summ = CurItem.Price * CurItem.Quantity;
                        LCArray.AddItem(CurItem);
                        RKIndex = sXML.IndexOf("<CheckLine ");
                    }
                    else
                    {
                        RKIndex = sXML.IndexOf("Price=\"");
                        sXML = sXML.Substring(RKIndex + 7);
                        CurItem.Price = lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        RKIndex = sXML.IndexOf("Code=\"");
                        sXML = sXML.Substring(RKIndex + 6).Trim();
                        CurItem.Article = sXML.Substring(0, sXML.IndexOf("\""));
                        RKIndex = sXML.IndexOf("Qnt=\"");
                        sXML = sXML.Substring(RKIndex + 5);
                        CurItem.Quantity = lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                        CurItem.Summ = CurItem.Price * CurItem.Quantity;
                        LCArray.AddItem(CurItem);
                        RKIndex = sXML.IndexOf("<CheckLine ");
                    }
                }

                // In this layout, only discount and pay elements that begin with a Name attribute
                // are counted.
                RKIndex = sXML.IndexOf("<discount Name=\"");
                iRKDiscSumm = 0;
                while (RKIndex != -1)
                {
                    sXML = sXML.Substring(RKIndex + 16);
                    RKIndex = sXML.IndexOf("Sum=\"");
                    sXML = sXML.Substring(RKIndex + 5);
                    iRKDiscSumm += lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                    RKIndex = sXML.IndexOf("<discount Name=\"");
                }
                // The sign is fixed once after summing.
                if (iRKDiscSumm < 0)
                {
                    iRKDiscSumm *= -1;
                }
                RKIndex = sXML.IndexOf("pay Name=\"");
                while (RKIndex != -1)
                {
                    sXML = sXML.Substring(RKIndex + 10);
                    RKIndex = sXML.IndexOf("Sum=\"");
                    sXML = sXML.Substring(RKIndex + 5);
                    iRKDiscPaySumm += lc.Str2Decimal(sXML.Substring(0, sXML.IndexOf("\"")));
                    lc.lct.WriteLog(sXML.Substring(0, sXML.IndexOf("\"")));
                    RKIndex = sXML.IndexOf("pay Name=\"");
                }
            }
            // If payments plus discounts exceed the item total, the difference is added as one
            // extra item at the next position, with its article from an additional parameter. For
            // example, items of 900, a discount of 100 and a payment of 1000 give an extra item of
            // 200.
            decimal iItemsSumm = 0;
            for (int i = 0; i < LCArray.GetCount(); i++)
            {
                iItemsSumm += LCArray.GetItemAt(i).Summ;
            }
            decimal iLanchSumm = 0;
            if ((iRKDiscPaySumm) + (iRKDiscSumm) > iItemsSumm)
            {
                iLanchSumm = ((iRKDiscPaySumm) + (iRKDiscSumm)) - iItemsSumm;
                Item LanchItem = lc.CreateItem();
                string sRKLanchArticle = lc.GetAddParameter("R-Keeper Акционный товар", "Lanch");
                LanchItem.PositionNumber = LCArray.GetCount() + 1;
                LanchItem.Article = sRKLanchArticle;
                LanchItem.Price = iLanchSumm;
                LanchItem.Quantity = 1;
                LanchItem.Summ = iLanchSumm;
                LCArray.AddItem(LanchItem);
            }

            // Posting happens only if the discount-limit call succeeded, but the cache entry is
            // updated either way. The write-off is stored in hundredths (150.50 becomes 15050),
            // and bTransactionComplete is set so the next card lookup refreshes.
            decimal res = lc.GetMaxDiscountItems(sCard, sChequeNum, LCArray);
            if (res >= 0)
            {
                res = lc.Cheque(iRKDiscSumm);
            }
            rkData.iBonus = lc.GetPoints100();
            rkData.iWriteoff = Convert.ToInt32(iRKDiscSumm * 100);
            rkData.bTransactionComplete = true;
            rkData.lastTransaction = DateTime.Now;
            rkData.iBalance = Convert.ToInt32(lc.Str2Decimal(lc.GetBalanceForPrint()) * 100);
            RewriteData(rkData);
            // Only a successful posting is saved to the transaction file, which TransactionL later
            // uses to cancel it by cheque number.
            if (res >= 0)
            {
                RKStTransaction rkTransact = new RKStTransaction();
                rkTransact.sTransaction = lc.GetTransactionID();
                rkTransact.sChequeNumber = sChequeNum;
                rkTransact.sDate = " ";
                rkTransact.sCardNumber = sCard;
                RKSaveTransaction(rkTransact);         
                return (int)(res * 100);
            }
            else
            {
                return (int)res;
            }
        }

        /// <summary>
        /// Account-based receipt callback that does nothing within 20 seconds of a cancellation
        /// recorded by TransactionL. Returns 0 on success and 1 on a negative result, and keeps the
        /// earned points in iRKBonus.
        /// </summary>
        internal int CheckInfoL(int Account, string Info)
        {
            DateTime now = DateTime.Now;
            long diff = now.Ticks - TransactCall.Ticks;
            TimeSpan sDiff = new TimeSpan(diff);
            if (sDiff.TotalSeconds < 20)
            {
                lc.WriteLog("Exit CheckInfoL");
                return 0;
            }
            bRKTransComplete = true;
            int res = ParseAndExec(Account, Info);
            if (res >= 0)
            {
                iRKBonus = lc.GetPoints();
                return 0;
            }
            else
            {
                iRKBonus = 0;
                return 1;
            }
        }

        /// <summary>
        /// Copies the cached message for the account; an unknown account leaves rkInfo unchanged.
        /// Always returns 0.
        /// </summary>
        internal int GetCardMessageL(int Card, ref RKMessage rkInfo)
        {
            RKData rkData;
            if (FindDataByAccount(Card, out rkData))
            {
                rkInfo.sMessage = rkData.sMessage;
                lc.WriteLog(rkData.sMessage);
            }
            return 0;
        }

        /// <summary>
        /// Builds slip text for the account: the full bonus block within 10 seconds of the last
        /// posted receipt, otherwise just the card line. Points are stored in hundredths and
        /// divided back, so an iBonus of 1250 prints as 12.50.
        /// </summary>
        internal int GetCardMessage2L(int Card, ref RKMessage rkInfo)
        {
            RKData rkData;
            if (FindDataByAccount(Card, out rkData)) {
                string sCard = "";
                // A PAN-based card is masked the same way as in GetCardInfoEx; a card number is
                // printed in full.
                if (rkData.sCardPAN != null & rkData.sCardPAN != string.Empty)
                {
                    sCard = "************" + rkData.sCardPAN.Substring(Math.Min(12, rkData.sCardPAN.Length - 4), 4);
                }
                else
                {
                    sCard = rkData.sCardNumber;
                }
                DateTime now = DateTime.Now;
                long diff = now.Ticks - rkData.lastTransaction.Ticks;
                TimeSpan sDiff = new TimeSpan(diff);
                if (sDiff.TotalSeconds < 10)
                {
                    // Writes the shared static sPrintInfo, which ParseAndExecEx also sets.
                    sPrintInfo = "Карта ПОЛЬЗА: " + sCard + "\r\n";
                    // The additional parameter, default true, selects the layout for 30-character
                    // slips. Within each layout, the online state chooses between the earned,
                    // written-off and balance lines and a notice that points will be credited
                    // later.
                    bool Oplata30 = lc.GetAddParameter("Слип 30 символов", true);
                    if (Oplata30)
                    {
                        if (lc.GetOnline())
                        {
                            sPrintInfo += "Начислено баллов: " + lc.Decimal2StrPoint((decimal)(rkData.iBonus / 100.0), 2) + "\r\n";
                            sPrintInfo += "Списано баллов: " + lc.Decimal2StrPoint((decimal)(rkData.iWriteoff / 100.0), 2) + lc.NextLine();
                            sPrintInfo += "БАЛАНС баллов: " + lc.Decimal2StrPoint((decimal)(rkData.iBalance / 100.0), 2) + lc.NextLine();
                            sPrintInfo += "******************************" + lc.NextLine();
                            sPrintInfo += "      Контактный центр:" + lc.NextLine();
                            sPrintInfo += "       8-800-000-00-00" + lc.NextLine();
                            sPrintInfo += "   Сайт: www.bonuscard.example" + lc.NextLine();
                            sPrintInfo += "******************************" + lc.NextLine();
                        }
                        else
                        {
                            sPrintInfo += lc.NextLine();
                            sPrintInfo += " На бонусный счет вашей карты" + lc.NextLine();
                            sPrintInfo += "   будут начислены баллы в" + lc.NextLine();
                            sPrintInfo += "  соответствии с правилами" + lc.NextLine();
                            sPrintInfo += "     программы ПОЛЬЗА" + lc.NextLine();
                            sPrintInfo += lc.NextLine();
                            sPrintInfo += "      Контактный центр:" + lc.NextLine();
                            sPrintInfo += "       8-800-000-00-00" + lc.NextLine();
                            sPrintInfo += "   Сайт: www.bonuscard.example" + lc.NextLine(); ;
                        }
                    }
                    else
                    {
                        if (lc.GetOnline())
                        {
                            sPrintInfo += "Начислено баллов: " + lc.Decimal2StrPoint((decimal)(rkData.iBonus / 100.0), 2) + "\r\n";
                            sPrintInfo += "Списано баллов: " + lc.Decimal2StrPoint((decimal)(rkData.iWriteoff / 100.0), 2) + lc.NextLine();
                            sPrintInfo += "БАЛАНС баллов: " + lc.Decimal2StrPoint((decimal)(rkData.iBalance / 100.0), 2) + lc.NextLine();
                            sPrintInfo += lc.NextLine();
                            sPrintInfo += "   Контактный центр: 8-800-000-00-00" + lc.NextLine();
                            sPrintInfo += "        Сайт: www.bonuscard.example" + lc.NextLine(); ;
                        }
                        else
                        {
                            sPrintInfo += lc.NextLine();
                            sPrintInfo += "   На бонусный счет вашей карты будут" + lc.NextLine();
                            sPrintInfo += "    начислены баллы в соответствии с" + lc.NextLine();
                            sPrintInfo += "       правилами программы ПОЛЬЗА" + lc.NextLine();
                            sPrintInfo += lc.NextLine();
                            sPrintInfo += "   Контактный центр: 8-800-000-00-00" + lc.NextLine();
                            sPrintInfo += "        Сайт: www.bonuscard.example" + lc.NextLine();
                        }
                    }
                    rkInfo.sMessage = sPrintInfo;
                }
                else
                {
                    rkInfo.sMessage = "Карта ПОЛЬЗА: " + sCard + "\r\n";
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Cancellation callback that acts only on Kind 3 with a negative sum. It finds the saved
        /// posting by the cheque number RKCheckB, cancels it with the service and deletes the line.
        /// Any exception is swallowed, and TransactCall is stamped only when both steps succeed.
        /// Always returns 0.
        /// </summary>
        internal int TransactionL(int Card, RKTransactInfoL rkInfo)
        {
            if (lc == null)
            {
                lc = new SylaRia();
                lc.Init();
            }
            // The sum is truncated to int before its sign is tested.
            int summa = (int)rkInfo.Summa;
            lc.lct.WriteLog("TransactionL Kind: " + rkInfo.Kind.ToString() + " Summa: " + summa.ToString() + " Date: " + rkInfo.RKDate.ToString());
            string RKCheck = rkInfo.RKCheckB.ToString();
            if (rkInfo.Kind == 3)
            {
                if (summa < 0)
                {
                    // With no saved line, the lookup returns a default entry whose card and
                    // transaction are null, and those are passed to the service as they are.
                    RKStTransaction rkTransact = RKFindTransaction(RKCheck);
                    try
                    {
                        lc.CancelTransaction(rkTransact.sCardNumber, rkTransact.sTransaction);
                        RKDeleteTransaction(rkTransact);
                        TransactCall = DateTime.Now;
                    }
                    catch
                    {
                    }
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Handles one attribute for ParseAndExecEx. The upper-cased chain of open elements and the
        /// attribute name decide which ref value is set. An ID under CHECKLINES or a CODE under
        /// CHECKLINE adds the pending item and starts a new one, and later attributes fill it. An
        /// item attribute seen before any ID or CODE throws NullReferenceException, which the
        /// caller turns into -99.
        /// </summary>
        internal void Parse6_105(string sFullPath, string sAttrName, string sValue, ref string sCardNumber, ref string sChequeNumber, ref SylaRia.ArrayItems checkItems, ref decimal checkSum, ref decimal checkDiscount, ref Item checkItem)
        {
            sFullPath = sFullPath.ToUpper();
            if (sFullPath == "<CHECK><EXTINFO><INTERFACE><HOLDERS>")
            {
                if (sAttrName.ToUpper() == "CARDCODE")
                {
                    sCardNumber = sValue;
                    return;
                }
            }
            if (sFullPath == "<CHECK>")
            {
                // Unit and restaurant codes go into static fields for the ID that TransactionsEx
                // returns.
                if (sAttrName.ToUpper() == "UNITCODE")
                {
                    unitNum = sValue;
                }
                if (sAttrName.ToUpper() == "RESTAURANTCODE")
                {
                    restCode = sValue;
                }
                if (sAttrName.ToUpper() == "NUMBER")
                {
                    sChequeNumber = sValue;
                    return;
                }
            }
            // Attributes arrive in document order, so a CHECKNUM here overwrites a cheque number
            // taken earlier from the CHECK element.
            if (sFullPath == "<CHECK><CHECKDATA>")
            {
                if (sAttrName.ToUpper() == "CHECKNUM")
                {
                    sChequeNumber = sValue;
                    return;
                }
            }
            if (sFullPath == "<CHECK><CHECKDATA><CHECKLINES>")
            {
                if (sAttrName.ToUpper() == "ID")
                {
                    if (checkItem != null)
                    {
                        checkItems.AddItem(checkItem);
                        checkItem = new Item();
                        checkItem.PositionNumber = Convert.ToInt32(sValue);
                    }
                    else
                    {
                        checkItem = new Item();
                        checkItem.PositionNumber = Convert.ToInt32(sValue);
                    }
                    return;
                }
                if (sAttrName.ToUpper() == "QUANTITY")
                {
                    checkItem.Quantity = lc.Str2Decimal(sValue);
                    return;
                }
                if (sAttrName.ToUpper() == "PRICE")
                {
                    checkItem.Price = lc.Str2Decimal(sValue);
                    return;
                }
                if (sAttrName.ToUpper() == "NAME")
                {
                    // The value's bytes under Encoding.Default are decoded again as code page 866.
                    checkItem.ArticleName = Encoding.GetEncoding(866).GetString(Encoding.Default.GetBytes(sValue.Trim()));
                    return;
                }
                if (sAttrName.ToUpper() == "CODE")
                {
                    checkItem.Article = Encoding.GetEncoding(866).GetString(Encoding.Default.GetBytes(sValue.Trim()));
                    return;
                }
            }
            if (sFullPath == "<CHECK><CHECKDATA><CHECKCATEGS>")
            {
                // Category sums accumulate into checkSum.
                if (sAttrName.ToUpper() == "SUM")
                {
                    checkSum += lc.Str2Decimal(sValue);
                    return;
                }
            }
            if (sFullPath == "<CHECK><CHECKDATA><CHECKDISCOUNTS>")
            {
                // Each discount is made positive before it is added, unlike ParseAndExec, which
                // fixes the sign once after summing. Here -50 and 20 give 70; there they give 30.
                if (sAttrName.ToUpper() == "SUM")
                {
                    decimal summ = lc.Str2Decimal(sValue);
                    if (summ < 0)
                    {
                        summ *= -1;
                    }
                    checkDiscount += summ;
                    return;
                }
            }
            if (sFullPath == "<CHECK><CHECKLINES><CHECKLINE>")
            {
                if (sAttrName.ToUpper() == "CODE")
                {
                    if (checkItem != null)
                    {
                        checkItems.AddItem(checkItem);
                        checkItem = new Item();
                        // Every item of this shape gets position 1.
                        checkItem.PositionNumber = 1;
                        checkItem.Article = sValue.Trim();
                    }
                    else
                    {
                        checkItem = new Item();
                        checkItem.PositionNumber = 1;
                        checkItem.Article = sValue.Trim();
                    }
                    return;
                }
                if (sAttrName.ToUpper() == "QNT")
                {
                    checkItem.Quantity = lc.Str2Decimal(sValue);
                    return;
                }
                if (sAttrName.ToUpper() == "PRICE")
                {
                    checkItem.Price = lc.Str2Decimal(sValue);
                    return;
                }
            }
            if (sFullPath == "<CHECK><DISCOUNTS><DISCOUNT>")
            {
                if (sAttrName.ToUpper() == "SUM")
                {
                    decimal summ = lc.Str2Decimal(sValue);
                    if (summ < 0)
                    {
                        summ *= -1;
                    }
                    checkDiscount += summ;
                }
                // A CARD attribute on a discount also sets the card number and overrides an
                // earlier CARDCODE when it comes later.
                if (sAttrName.ToUpper() == "CARD")
                {
                    sCardNumber = sValue;
                }
            }
        }
        
        /// <summary>
        /// Parses the receipt with XmlTextReader, posts it, and builds the slip. It returns -99 when
        /// the receipt can't be parsed, -1 for an uncached card, points times 100 on success, or
        /// the service code.
        /// </summary>
        public int ParseAndExecEx(string sXML, out int iDiscCode)
        {
            iDiscCode = 0;
            // lc is not created here, so a call before any lookup or TransactionsEx returns -99.
            if (lc == null)
            {
                return -99;
            }
            lc.lct.WriteLog("R-KEEPER 6.105");
            SylaRia.ArrayItems LCArray = lc.CreateArrayItems();
            Item LCItem = null;
            StringReader reader = new StringReader(sXML);
            XmlTextReader xmlReader;
            try
            {
                xmlReader = new XmlTextReader(reader);
            }
            catch 
            {
                return -99;
            }
            // Setting XmlResolver to null stops the reader from fetching external resources such
            // as DTDs.
            xmlReader.XmlResolver = null;
            string sFullPath = "";
            decimal chequeSumm = 0;
            decimal discSumm = 0;
            string sCard = "";
            
            lc.lct.WriteLog("Try parse xml");
            long Card;
            // A malformed receipt, or one without a numeric card attribute, is the -99 parse
            // error.
            try
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Only elements with content extend the path; a self-closing element's
                        // attributes are reported under its parent's path, and it produces no
                        // EndElement to pop. Inside Check and CheckData, a CheckLines element with
                        // content is handled under <CHECK><CHECKDATA><CHECKLINES>, but a
                        // self-closing one under <CHECK><CHECKDATA>.
                        if (!xmlReader.IsEmptyElement)
                        {
                            sFullPath = sFullPath + "<" + xmlReader.Name + ">";
                        }
                        while (xmlReader.MoveToNextAttribute()) 
                        {
                            Parse6_105(sFullPath, xmlReader.Name, xmlReader.Value, ref sCard, ref sChequeNumber, ref LCArray, ref chequeSumm, ref discSumm, ref LCItem);

                        }
                    }
                    else
                    {
                        if (xmlReader.NodeType == XmlNodeType.EndElement)
                        {
                            // Pops the closing element by removing its name plus the two angle
                            // brackets, so closing CheckLines removes 12 characters.
                            sFullPath = sFullPath.Substring(0, (sFullPath.Length - (xmlReader.Name.Length + 2)));
                        }
                    }
                }
                // No later ID or CODE adds the last item, so it is added here.
                if (LCItem != null)
                {
                    LCArray.AddItem(LCItem);
                }
                // The card must be numeric; an empty or non-numeric value throws and is reported
                // as -99.
                Card = Convert.ToInt64(sCard);
            }
            catch
            {
                return -99;
            }
            RKData rkData;
            // The card must already be cached by a card lookup; otherwise the result is -1.
            if (!FindDataByCard(Card, out rkData))
            {
                return -1;
            }  
            if (rkData.bEANPresent)
            {
                sCard = rkData.sCardNumber;
            }
            else
            {
                sCard = rkData.sCardHash;
            }
            decimal res = lc.GetMaxDiscountItems(sCard, sChequeNumber, LCArray);
            if (res >= 0)
            {
                res = lc.Cheque(discSumm);
            }
            // The online state is kept in a static field for the TransactionsEx reply.
            if (lc.GetOnline())
            {
                sRKOnline = ":ONLINE"; 
            }
            else
            {
                sRKOnline = ":OFFLINE";

            }
            // The updated entry is written back before the slip is built, and again once the slip
            // is stored.
            rkData.iBonus = lc.GetPoints100();
            rkData.lastTransaction = DateTime.Now;
            rkData.bTransactionComplete = true;
            rkData.iBalance = Convert.ToInt32(lc.Str2Decimal(lc.GetBalanceForPrint()) * 100);
            RewriteData(rkData);
            if (res >= 0)
            {
                string sCrd = "";
                if (rkData.sCardPAN != null & rkData.sCardPAN != string.Empty)
                {
                    sCrd = "************" + rkData.sCardPAN.Substring(Math.Min(12, rkData.sCardPAN.Length - 4), 4);
                }
                else
                {
                    sCrd = rkData.sCardNumber;
                }
                sPrintInfo = "Карта ПОЛЬЗА: " + sCrd + "\r\n";
                // The write-off line shows the Cheque result as it is, while the earned and
                // balance lines come from separate calls on lc.
                sPrintInfo += "Списано баллов: " + lc.Decimal2StrPoint(res, 2) + "\r\n";
                sPrintInfo += "Начислено баллов: " + lc.Decimal2StrPoint(lc.GetPoints(), 2) + "\r\n";
                sPrintInfo += "Баланс: " + lc.GetBalanceForPrint();
                rkData.sPrintInfo = sPrintInfo;
                RewriteData(rkData);
                RKeeper.RKStTransaction rkTransact = new RKStTransaction();
                rkTransact.sTransaction = lc.GetTransactionID();
                rkTransact.sChequeNumber = sChequeNumber;
                rkTransact.sDate = " ";
                rkTransact.sCardNumber = sCard;
                RKSaveTransaction(rkTransact);   
                // Returns the earned points times 100, truncated, so 12.345 becomes 1234.
                res = lc.GetPoints();
                return (int)(res * 100);
            }
            else
            {
                return (int)res;
            }
        }

        /// <summary>
        /// Formats as yyyyMMddTHHmm with two-digit padding and no seconds: month 3 becomes 03 and
        /// minute 7 becomes 07.
        /// </summary>
        internal string DateToRKDate(DateTime dt){
            string RKDate = "";
            string s = "";
            RKDate += dt.Year.ToString();
            s = dt.Month.ToString();
            while (s.Length < 2)
            {
                s = "0" + s;
            }
            RKDate += s;
            s = dt.Day.ToString();
            while (s.Length < 2)
            {
                s = "0" + s;
            }
            RKDate += s;
            RKDate += "T";
            s = dt.Hour.ToString();
            while (s.Length < 2)
            {
                s = "0" + s;
            }
            RKDate += s;
            s = dt.Minute.ToString();
            while (s.Length < 2)
            {
                s = "0" + s;
            }
            RKDate += s;
            return RKDate;
        }

/// <summary>
/// State shared across calls. restCode, unitNum and sChequeNumber come from the last parsed
/// receipt, sRKOnline from its posting, and sPrintInfo holds the last slip text. bShowErrCheque and
/// sErrorCheque hold one pending error for GetCardInfoEx.
/// </summary>
private static string restCode = "";
private static string unitNum = "";
private static string sChequeNumber = "";
private static string sRKOnline = "";
private static bool bShowErrCheque = false;
private static string sErrorCheque = "";
private static string sPrintInfo = "";

        /// <summary>
        /// Receipt callback for the extended interface; only InpBuf is read. On success it returns
        /// 0 with OutKind 100 and OutBuf of the form
        /// ID=restaurant-unit-cheque-date;bonus=points;data=..., where points is resV/100 (1250
        /// gives 12.5 before Decimal2StrPoint formats it). On failure it returns 1 with the error
        /// text in OutBuf and OutKind 0.
        /// </summary>
        internal int TransactionsEx(uint Count, RKTransactInfoEx[] tInfo, string InpBuf, ushort InpKind, out string OutBuf, out uint OutLen, out ushort OutKind)
        {
            if (lc == null)
            {
                lc = new SylaRia();
                lc.Init();
            }
            OutBuf = "";
            OutLen = 0;
            OutKind = 0;
            string inStr = InpBuf;
            // An empty buffer returns 0 without parsing and leaves the outputs empty.
            if (inStr == string.Empty)
            {
                return 0;
            }
            lc.lct.WriteLog("TransactionEx XML = " + inStr);
            int iDiscCode = 0;
            int resV = ParseAndExecEx(inStr, out iDiscCode);
            lc.WriteLog("ParseRes = " + resV.ToString());
            if (resV >= 0)
            {
                OutBuf = "ID=" + restCode + "-" + unitNum + "-" + sChequeNumber + "-" + DateToRKDate(DateTime.Now) + ";bonus=" + lc.Decimal2StrPoint((decimal)(resV / 100.0)) + ";data=" + ("ID=POLZA" + sRKOnline);
                OutLen = (uint)OutBuf.Length;
                OutKind = 100;
                return 0; 
            }
            else
            {
                // -4, -5 and -99 get their own texts: the cheque number was already posted today,
                // the points exceed the allowed maximum, or the receipt couldn't be parsed. -1 and
                // every other code get the generic processing-error text.
                if (resV == -4)
                {
                    sErrorCheque = "SylaRia. Чек с таким номером сегодня уже был проведен на процессинге"; 
                }
                else
                    if (resV == -5)
                    {
                        sErrorCheque = "SylaRia. Количество списываемых баллов больше максимально допустимого"; 
                    }
                    else
                        if (resV == -99)
                        {
                            sErrorCheque = "SylaRia. Не удалось распарсить содержимое чека"; 
                        }
                else {
                    sErrorCheque = "SylaRia. Ошибка проведения операции на процессинге"; 
                }
                // The flag makes the next GetCardInfoEx show this text once.
                bShowErrCheque = true;
                OutBuf = sErrorCheque;
                OutLen = Convert.ToUInt32(OutBuf.Length);
                OutKind = 0;
                return 1;
            }
        }
    }
}
