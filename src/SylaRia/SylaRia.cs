/*
 * Exposes a COM-visible loyalty facade that loads settings from an ini file, keeps a daily rotated
 * log and forwards card, cheque, return and contract calls to the SylaRiaThread held in lct.
 * SylaRiaStart must run first. It builds the shared Common, the named mutexes and the settings,
 * then starts threads whose timers poll FTP for updates and flush lctQueue's saved operations.
 * Methods suffixed 100 exchange integer hundredths, with quantities in thousandths, and pass
 * negative error codes through unscaled. Most Serv and 2 methods take a POSServ, copy its
 * identifiers into lct.cmn and swap that register's Sale and Transaction through saleArray around
 * the call.
 */
using System;
using System.IO;
using System.Net;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Timers;
using System.Runtime.InteropServices;

namespace SylaRia
{
    /// <summary>
    /// The facade is COM-visible and no class interface is generated for it. Because it implements
    /// no interface here, COM clients bind to its public methods late, through IDispatch, and
    /// renaming a public member breaks any caller that binds by name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SylaRia
	{
		/// <summary>
		/// Names one register by organization unit, business unit and POS code. The Serv and 2
		/// methods copy these strings into lct.cmn and look up saved per-register state in
		/// saleArray by POS and BuisnessUnit, and some also by OrgUnit. The constructor starts all
		/// three as empty strings, so those comparisons see "" rather than null until a client
		/// assigns values.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
        [System.Runtime.InteropServices.ComVisible(true)]
        [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
		public class POSServ
		{
			public string OrgUnit, BuisnessUnit, POS;
            public POSServ()
            {
                OrgUnit = "";
                BuisnessUnit = "";
                POS = "";
            }
        }
        /// <summary>
        /// Minimal object list for the COM wrappers below. The count is always the backing array's
        /// length, and every add or remove allocates a new array and copies the survivors, so n
        /// additions cost O(n²) copying. Items keep their insertion order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class Collection
        {
            private Object[]  obj;
            public Collection()
            {
                obj = new Object[0];
            }
            /// <summary>
            /// Returns the count after the append, which is also the 1-based position of the new
            /// item; the first AddItem on an empty list returns 1.
            /// </summary>
            public int AddItem(Object pObj)
            {
                Object[] newObj = new Object[obj.Length + 1];
                obj.CopyTo(newObj, 0);
                newObj[newObj.Length-1] = pObj;
                obj = newObj;
                return obj.Length;
            }
            public bool RemoveItem(int nIndex)
            {
                // The bounds test uses the non-short-circuit | operator, so both comparisons
                // always run. A negative index returns false without touching the list.
                if (nIndex > obj.Length | nIndex < 0)
                {
                    return false;
                }
                // A one-element list is emptied through Clear instead of through a zero-length
                // copy; the resulting empty array state is the same.
                if (nIndex == 0 & obj.Length == 1)
                {
                    Clear();
                    return true;
                }
                // Copies every element except the one at nIndex into a one-shorter array, closing
                // the gap, while i2 tracks the next free slot. For example, removing index 1 from
                // [a, b, c] leaves [a, c].
                Object[] newObj = new Object[obj.Length - 1];
                int i2 = 0;
                for (int i = 0; i < obj.Length; i++)
                {
                    if (i != nIndex)
                    {
                        newObj[i2] = obj[i];
                        i2++;
                    }
                }
                obj = newObj;
                return true;
            }
            public void Clear()
            {
                obj = new Object[0];
            }
            public int GetCount()
            {
                return obj.Length;
            }
            public Object GetItem(int nIndex)
            {
                // Array.GetValue performs the bounds check, so an index outside 0..GetCount()-1
                // raises IndexOutOfRangeException to the caller.
                return obj.GetValue(nIndex);
            }
        }
        /// <summary>
        /// COM-facing list of Item objects. Clients fill it with AddItem and pass it as an object
        /// argument. The facade casts it back and copies the entries into an Item[] by looping
        /// GetItemAt from 0 to GetCount()-1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [System.Runtime.InteropServices.ComVisible(true)]
        [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
        public class ArrayItems
        {
            private Collection Items;
            public ArrayItems()
            {
                Items = new Collection();
            }
            /// <summary>
            /// Accepts any object. The cast to Item happens only in GetItemAt, so a wrong type
            /// added here fails later, with InvalidCastException, when the facade reads the list.
            /// </summary>
            public int AddItem(Object piItem)
            {
                return Items.AddItem(piItem);
            }
            /// <summary>
            /// Empties the list and always returns 0, giving COM callers a numeric result.
            /// </summary>
            public int ClearItems()
            {
                Items.Clear();
                return 0;
            }
            public int GetCount()
            {
                return Items.GetCount();
            }
            public Item GetItemAt(int nIndex)
            {
                return (Item)Items.GetItem(nIndex);
            }
        }
        /// <summary>
        /// Same wrapper for Item100 entries; GetBonusByItems100 fills one with integer-scaled
        /// copies of lct's per-item bonus lines.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [System.Runtime.InteropServices.ComVisible(true)]
        [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
        public class ArrayItems100
        {
            private Collection Items;
            public ArrayItems100()
            {
                Items = new Collection();
            }
            public int AddItem(Object piItem)
            {
                return Items.AddItem(piItem);
            }
            public int ClearItems()
            {
                Items.Clear();
                return 0;
            }
            public int GetCount()
            {
                return Items.GetCount();
            }
            public Item100 GetItemAt(int nIndex)
            {
                return (Item100)Items.GetItem(nIndex);
            }
        }

        /// <summary>
        /// Base names of the update units. CheckUpdate and Update append .inf, .dll, .exe, .gz or
        /// .ini to them and compare unit names case-insensitively, so renaming one changes which
        /// files are fetched from the FTP server and expected on disk.
        /// </summary>
        const string sDll = "SylaRia";
        const string sBinFile = "SylaRiaBins";
        const string sTerm = "LoyTerm";
        const string sUpd = "LoyUpd";

        /// <summary>
        /// Directory prefix for the log, ini and update folders; empty means the process's current
        /// directory. SetWorkDir stores it with a trailing backslash and SylaRiaStart prepends it,
        /// so it must be set before startup.
        /// </summary>
        string sWorkDir = "";

        /// <summary>
        /// Relative until SetWorkDir rewrites it into the working directory; sLogFile is given its
        /// prefix once, in SylaRiaStart.
        /// </summary>
        public string sIniFile = "sylaria.ini";
        public string sLogFile = "sylaria.log";
        /// <summary>
        /// Update receives decompressed units and accepted .inf files, while Update\New receives
        /// raw downloads before they are checked or unpacked. Both paths get the sWorkDir prefix at
        /// startup.
        /// </summary>
        internal string sUpdateDir = "Update";
        internal string sNewDir = "Update\\New";
        internal string sDocDir = "Doc";

        /// <summary>
        /// Multiplier for the blank lines the log helpers append. IniLog also skips this many
        /// header lines before comparing the logged settings with the ini, so the two uses must
        /// stay in step.
        /// </summary>
        internal int iAddSpaces = 1;

        /// <summary>
        /// bUpdateProcess makes a second Update call return at once while one is running.
        /// bUpdaterStarted limits launching the updater executable to once per instance. bUpdated
        /// is reported by IsUpdated and is only ever set to true in this file.
        /// </summary>
        bool bUpdateProcess = false;
        bool bUpdaterStarted = false;
        bool bUpdated = false;

        /// <summary>
        /// Returned by the GetMaxDiscount family when the write-off dialog applies instead of a
        /// discount value. The 100 variants return it unscaled as well, so clients test for -10 in
        /// both units.
        /// </summary>
        internal const int constRetWndShow = -10;

        /// <summary>
        /// trd runs QueueStart and is the thread Close aborts; trdmail runs MailStart and is
        /// created only when log mailing is enabled.
        /// </summary>
        Thread trd;
        Thread trdmail;

        /// <summary>
        /// Reassigned on each write and closed straight afterwards, so the log file is not held
        /// open between entries.
        /// </summary>
        System.IO.TextWriter twrLog;

        /// <summary>
        /// Single-register dialog state for GetMaxDiscount, GetMaxDiscountItems and their 100
        /// variants. Together with sLastNumber it marks that the dialog result was already returned
        /// for a cheque number. Every branch in this file sets it to true and none sets it back to
        /// false.
        /// </summary>
        internal bool bWndShowed = false;

        private Common cmn;
        internal SylaRiaThread lct;
        internal SylaRiaThread lctQueue;
        internal Mailer mailer;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so these timers keep firing
        /// after the short-lived threads that created them have returned.
        /// </summary>
        private System.Timers.Timer tmrQueue;
        private System.Timers.Timer tmrUpdate;
        private System.Timers.Timer tmrMail;

        /// <summary>
        /// Holds each register's saved Sale and Transaction for the Serv and 2 methods, plus
        /// per-register dialog state. It grows by one entry when an unseen register is stored and
        /// is never shrunk. This is how several POS objects share the single lct: they swap their
        /// state in and out of it.
        /// </summary>
        internal SaleArray[] saleArray = new SaleArray[0];

        /// <summary>
        /// Cheque number for which the single-register dialog result (-10) was last returned.
        /// </summary>
        internal string sLastNumber = "";

        /// <summary>
        /// Creates an idle instance. cmn and lct stay null until Init or Initialize runs
        /// SylaRiaStart, so calling an operation first throws NullReferenceException.
        /// </summary>
        public SylaRia()
        {
        }
        /// <summary>
        /// Starts everything at once and records the terminal version for the startup log line and
        /// the update check.
        /// </summary>
        public SylaRia(string sTermVersion)
        {
            SylaRiaStart(sTermVersion);
        }
		~SylaRia()
		{
		}
        /// <summary>
        /// The order matters. The log path gets its prefix before anything logs. Ini must run
        /// before Mailer is built and before bSendLogMail is tested. lct and the terminal version
        /// must exist before IniLog writes the start line. The queue thread starts last because
        /// QueueStart uses the settings and lctQueue.
        /// </summary>
        private void SylaRiaStart(string sTermVersion)
        {
            sLogFile = sWorkDir + sLogFile;

            cmn = new Common();
            cmn.sWorkDir = sWorkDir;

            // Named mutexes are machine-wide, so every process using the same names shares them.
            // mx serializes writes to the log file in WriteLog and IniLog; mxqueue is only handed
            // to cmn here.
            Mutex mx = new Mutex(false, sDll);
            cmn.mx = mx;
            Mutex mxqueue = new Mutex(false, "LoyQueue");
            cmn.mxqueue = mxqueue;

            // Prefixes the update folders with the working directory; Download creates the folders
            // on demand.
            sUpdateDir = sWorkDir + sUpdateDir;
            sNewDir = sWorkDir + sNewDir;

            Ini();
            mailer = new Mailer(cmn, this);
            // The mail thread only creates a timer and ends, and being a background thread it
            // cannot keep the host process alive.
            if (cmn.bSendLogMail)
            {
                trdmail = new Thread(new ThreadStart(MailStart));
                trdmail.IsBackground = true;
                trdmail.Start();
            }

            // A null version, as passed by Init, means there is no terminal. Update then skips the
            // terminal unit and IniLog leaves the terminal version out of the start line.
            cmn.ver.sTermVersion = sTermVersion;
            lct = new SylaRiaThread(cmn);
            // Runs after Mailer exists because rotating an old log may mail it.
            IniLog();

            // A separate SylaRiaThread over the same Common handles the queue, so queue flushing
            // from timer threads works on its own object rather than on lct.
            lctQueue = new SylaRiaThread(cmn);
            trd = new Thread(new ThreadStart(QueueStart));
            trd.Name = "Queue";
            trd.IsBackground = true;
            trd.Start();
        }
        /// <summary>
        /// Starts without a terminal version; if SetWorkDir is wanted, it must be called
        /// beforehand.
        /// </summary>
        public void Init()
        {
            SylaRiaStart(null);
        }
        public void Done()
        {
            Close();
        }
        /// <summary>
        /// If QueueStart is still inside its first Update or SendQueue, this aborts the thread and
        /// waits for it. Any exception is swallowed, including the one from a null trd before
        /// startup. Abort does not touch the timers QueueStart created. The shutdown line is then
        /// written under the log mutex.
        /// </summary>
        public void Close()
        {
            try
            {
                trd.Abort();
                trd.Join();
            }
            catch
            {
            }
            WriteLog(Now() + " Завершение работы" + NextPart());
        }
        /// <summary>
        /// Returns -7 without starting anything when the ini file is missing; otherwise starts and
        /// returns 0. A null or empty directory keeps the current directory. The &amp; operator
        /// evaluates both tests, which is harmless here because comparing a null string does not
        /// throw.
        /// </summary>
        public int Initialize(string sWD)
        {
            if (sWD != null & sWD != string.Empty)
            {
                SetWorkDir(sWD);
            }
            if (!File.Exists(sIniFile))
            {
                return -7;
            }
            Init();
            return 0;
        }
        /// <summary>
        /// Ensures one trailing backslash: "C:\Pos" becomes "C:\Pos\" and the ini path becomes
        /// "C:\Pos\sylaria.ini". An empty string makes Substring throw ArgumentOutOfRangeException;
        /// Initialize only calls this for non-empty input.
        /// </summary>
        public void SetWorkDir(string sWD)
        {
            sWorkDir = sWD;
            if (sWorkDir.Substring(sWorkDir.Length - 1, 1) != "\\")
            {
                sWorkDir += "\\";
            }
            sIniFile = sWorkDir + "sylaria.ini";
        }
        public POSServ CreatePOSServ()
        {
            POSServ obj = new POSServ();
            return obj;
        }
        /// <summary>
        /// XORs each character with 97, so applying the method twice restores the input; 'a' (code
        /// 97) maps to the character with code 0.
        /// </summary>
        internal string Crypt(string str)
        {
            char[] s1 = new char[str.Length];
            s1 = str.ToCharArray();
            for (int i = 0; i < str.Length; i++)
            {
                s1[i] = (Char)(s1[i] ^ 97);
            }
            string str2 = new String(s1);
            return str2;
        }
        public decimal ContractWriteoff(string sCardNumber, string sContractNumber, decimal dWriteoffSumm)
        {
            return (lct.ContractWriteoff(sCardNumber, sContractNumber, dWriteoffSumm));
        }

        public decimal ContractCheque(string sCardNumber, string sContractNumber, string sChequeNumber, decimal dSumm)
        {
            return (lct.ContractCheque(sCardNumber, sContractNumber, sChequeNumber, dSumm));
        }
        /// <summary>
        /// COM overload. The object must be an ArrayItems, otherwise the cast throws
        /// InvalidCastException. Its entries are copied into an Item[] in list order and handed to
        /// the typed overload. The same conversion recurs in the other item-taking COM methods
        /// below.
        /// </summary>
        public decimal ContractChequeItems(string sCardNumber, string sContractNumber, string sChequeNumber, object oaiItems)
        {
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            return ContractChequeItems(sCardNumber, sContractNumber, sChequeNumber, itItems);
        }

        public decimal ContractChequeItems(string sCardNumber, string sContractNumber, string sChequeNumber, Item[] itItems)
        {
            return (lct.ContractChequeItems(sCardNumber, sContractNumber, sChequeNumber, itItems));
        }

        public decimal ContractRollback(string sCardNumber, string sContractNumber, string sTransactionID, string sChequeNumber, DateTime dtDateTime)
        {
            return (lct.ContractRollback(sCardNumber, sContractNumber, sTransactionID, sChequeNumber, dtDateTime));
        }

        public decimal ContractFullRollback(string sCardNumber, string sContractNumber)
        {
            return (lct.ContractFullRollback(sCardNumber, sContractNumber));
        }
        public decimal ContractReturnItems(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, object oaiItems)
        {
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            return ContractReturnItems(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, itItems);
        }
        public decimal ContractReturnItems(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, Item[] itItems)
        {
            return (lct.ContractReturn(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, itItems));
        }

        public decimal ContractReturn(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, decimal dSumm)
        {
            return (lct.ContractReturn(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, dSumm));
        }
        public string GetRequestString()
        {
            return (lct.GetRequestString());
        }

        public string GetResponseString()
        {
            return (lct.GetResponseString());
        }


        public bool GetOnline()
        {
            return lct.GetOnline();
        }
		/// <summary>
		/// Goes straight to lct, without the card classification that GetBalance performs.
		/// </summary>
		public decimal Balance(string sCardNumber)
		{
			return lct.Cheque(sCardNumber);
		}

        public string GetCardNumber()
        {
            return (lct.GetCardNumber());
        }
        public decimal Cheque(decimal dDiscount)
        {
            return (lct.Cheque(dDiscount));
        }
        /// <summary>
        /// Identical to Cheque(decimal) but exposed under a separate COM-visible name.
        /// </summary>
        public decimal ChequeCom(decimal dDiscount)
        {
            return (lct.Cheque(dDiscount));
        }

        /// <summary>
        /// These overloads funnel into the four-argument form. A missing cheque number becomes null
        /// and the mode defaults to "get". ChequeMax and ChequeNo below pass "max" and "no"
        /// directly to lct.
        /// </summary>
        public decimal Cheque(string sCardNumber, decimal dChequeSum)
        {
            return (Cheque(sCardNumber, null, dChequeSum));
        }
        public decimal Cheque(string sCardNumber, decimal dChequeSum, string sDiscountMode)
        {
            return (Cheque(sCardNumber, null, dChequeSum, sDiscountMode));
        }

        public decimal Cheque(string sCardNumber, string sChequeNumber, decimal dChequeSum)
        {
            return (Cheque(sCardNumber, sChequeNumber, dChequeSum, "get"));
        }
        public decimal Cheque(string sCardNumber, string sChequeNumber, decimal dChequeSum, string sDiscountMode)
        {
            return (lct.Cheque(sCardNumber, sChequeNumber, dChequeSum, sDiscountMode));
        }


        public decimal ChequeItems(string sCardNumber, string sChequeNumber, string sDiscountMode, Item[] itItems)
        {
            return (lct.ChequeItems(sCardNumber, sChequeNumber, sDiscountMode, itItems));
        }

        public decimal ChequeMax(string sCardNumber, string sChequeNumber, decimal dChequeSum)
        {
            return (lct.Cheque(sCardNumber, sChequeNumber, dChequeSum, "max"));
        }
        public decimal ChequeNo(string sCardNumber, string sChequeNumber, decimal dChequeSum)
        {
            return (lct.Cheque(sCardNumber, sChequeNumber, dChequeSum, "no"));
        }

		/// <summary>
		/// Kind 3 from IsWriteOffCard stops the call with -3 after FakeCN and the card-rejection
		/// message. Kinds 1 and 2 go on to the single-argument lct.Cheque.
		/// </summary>
		public decimal GetBalance(string sCardNumber)
		{
            int i = IsWriteOffCard(sCardNumber);
            if (i == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            return lct.Cheque(sCardNumber);
		}
        /// <summary>
        /// Kind 1 numbers (40 characters, a bank BIN or a write-off EAN prefix) are queried by a
        /// "get"-mode cheque over 9999999999 with an empty cheque number. Other accepted cards use
        /// the single-argument lct.Cheque. A non-negative result is also written into lct.sMessage;
        /// for example, 150.5 yields a message ending in 150.5.
        /// </summary>
        public decimal GetBalanceMS(string sCardNumber)
        {
            int i = IsWriteOffCard(sCardNumber);
            if (i == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            decimal d = 0;
            if (i == 1)
            {
                d = Cheque(sCardNumber, "", 9999999999, "get");
            }
            else
            {
                d = lct.Cheque(sCardNumber);
            }
            if (d >= 0)
            {
                lct.sMessage = "Баланс карты, баллов: " + d;
            }
            return d;
        }

        /// <summary>
        /// Returns the same value as GetPoints; both read lct.GetPoints.
        /// </summary>
        public decimal GetBonus()
		{
			return lct.GetPoints();
		}
        public bool Cancel()
        {
            return lct.Cancel();
        }

		public int CancelTransaction(string sCardNumber, string sTransaction)
		{
			return lct.Cancel(sCardNumber, sTransaction);
		}
		public string GetMessage()
		{
			return lct.GetMessage();
		}
        public decimal GetPoints()
        {
            return lct.GetPoints();
        }
        public decimal GetPointsRet()
        {
            return lct.GetPointsRet();
        }
		public string GetPrint()
		{
			return lct.GetPrint();
		}
        public string GetPrintItems()
        {
            return lct.GetPrintItems();
        }
		/// <summary>
		/// Builds a fresh Version object, so it works even before SylaRiaStart.
		/// </summary>
		public string GetVersion()
		{
			Version ver = new Version();
			return ver.sVersion;
		}
		public bool IsUpdated()
		{
			return bUpdated;
		}
		/// <summary>
		/// Counts the entries in lctQueue.queue. Before startup lctQueue is null and this throws.
		/// </summary>
		public int Queue()
		{
			return lctQueue.queue.Length;
		}
		public string GetTransactionID()
		{
			return lct.GetTransactionID();
		}
        public Transaction GetTransaction()
        {
            return lct.GetTransaction();
        }
        public string GetCardEAN13()
		{
			return GetCardNumber();
		}
        public string GetCardHASH()
        {
            return lct.GetCardHASH();
        }
        public string GetCardPAN()
        {
            return lct.GetCardPAN();
        }
		/// <summary>
		/// Joins the three register identifiers with dots: organization "10", business unit "20"
		/// and POS "3" give "10.20.3".
		/// </summary>
		public string GetMyID()
		{
			return cmn.sOrganization + "." + cmn.sBusinessUnit + "." + cmn.sPOS;
		}
        /// <summary>
        /// Falls back from the EAN13 number to the card hash. When both are null or empty, lct's
        /// message is set. With bRetErrorInCardID on, the message text is then returned in place of
        /// the empty identifier, so callers get a string either way.
        /// </summary>
        public string GetCardID()
        {
            string id = GetCardEAN13();
            if(id == null | id == string.Empty)
            {
                id = GetCardHASH();
            }
            if (id == null | id == string.Empty)
            {
                lct.sMessage = "Карта не является картой Польза";
            }
            if (cmn.bRetErrorInCardID & (id == null | id == string.Empty))
            {
                return lct.sMessage;
            }
            return id;
        }
        internal bool IsCardActive()
        {
            return lct.IsCardActive();
        }
        public string GetBalanceForPrint()
        {
            return lct.GetBalanceForPrint();
        }
        /// <summary>
        /// Classifies a card number: 1 for 40-character inputs, bank-BIN numbers and
        /// write-off-prefix numbers; 2 for demo prefixes; 3 for anything rejected. A 40-character
        /// input returns 1 before any validation. Otherwise CorrectNumber may normalize the number
        /// through ref, and a false result gives 3. A 16-digit number needs a BIN and a 13-digit
        /// number needs a prefix, both from Ini. With the defaults, 13 digits starting 2559 yield 1
        /// and 13 digits starting 2550 yield 2.
        /// </summary>
        public int IsWriteOffCard(string sCardNumber)
        {
            int res = 3;
            if (sCardNumber.Length == 40)
            {
                return 1;
            }
            if (!lct.CorrectNumber(ref sCardNumber))
            {
                return 3;
            }
            int l = sCardNumber.Length;
            for (int i = 0; i < cmn.bankCards.Length; i++)
            {
                // The & operator evaluates the prefix Substring even when the length test fails.
                // An empty prefix matches every number of the required length.
                if (sCardNumber.Substring(0, cmn.bankCards[i].Length) == cmn.bankCards[i] & l == 16)
                {
                    return 1;
                }
            }
            for (int i = 0; i < cmn.woCards.Length; i++)
            {
                if (sCardNumber.Substring(0, cmn.woCards[i].Length) == cmn.woCards[i] & l == 13)
                {
                    return 1;
                }
            }
            for (int i = 0; i < cmn.demoCards.Length; i++)
            {
                if (sCardNumber.Substring(0, cmn.demoCards[i].Length) == cmn.demoCards[i] & l == 13)
                {
                    return 2;
                }
            }
            return res;
        }
        /// <summary>
        /// With bDebug on, the raw card number is written to the log. Kind 3 cards are refused with
        /// -3 before lct is asked; all other kinds go on to lct.GoodsReturn.
        /// </summary>
        public decimal GoodsReturn(string sCardNumber, string sReturnNumber, decimal dReturnSum, string sPurchaseNumber, DateTime dtPurchaseDate)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            return (lct.GoodsReturn(sCardNumber, sReturnNumber, dReturnSum, sPurchaseNumber, dtPurchaseDate));
        }
        public decimal Refund(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, decimal dReturnSum, string pos)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            return (lct.Refund(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, dReturnSum, pos));
        }
        public decimal GoodsReturnItemsExt(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, Item[] itItems)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            return (lct.GoodsReturnItems(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems));
        }
        public decimal GoodsReturnItems(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, object oaiItems)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            decimal ret = lct.GoodsReturnItems(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems);
            return ret;
        }
        public decimal GoodsReturnItemsDiff(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, object oaiItems, string pos)
        {
            return RefundItems(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, oaiItems, pos);
        }
        /// <summary>
        /// A non-empty pos sends the return through lct.GoodsReturnItemsDiff together with the
        /// register of the original purchase. An empty or null pos uses the plain GoodsReturnItems
        /// path.
        /// </summary>
        public decimal RefundItems(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, object oaiItems, string pos)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            decimal ret;
            if (pos != null & pos != string.Empty)
            {
                ret = lct.GoodsReturnItemsDiff(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems, pos);
            }
            else
            {
                ret = lct.GoodsReturnItems(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems);
            }
            return ret;
        }
        /// <summary>
        /// Decides between returning a discount value and asking for the write-off dialog. With
        /// bWriteoffRequest off, it runs a "get"-mode cheque. Demo cards (kind 2) only create the
        /// cheque in lct and return 0. For kind 1, the first call for a new cheque number records
        /// the number, creates the cheque and returns -10, and a repeat call with the same number
        /// then runs the "get" cheque. For example, cheque "A1" first returns -10 and a second call
        /// for "A1" returns the discount.
        /// </summary>
        public decimal GetMaxDiscount(string sCardNumber, string sChequeNumber, decimal dChequeSum)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            if (!cmn.bWriteoffRequest)
            {
                return Cheque(sCardNumber, sChequeNumber, dChequeSum);
            }
            if (cardKind == 2)
            {
                lct.CreateCheque(sCardNumber, sChequeNumber, dChequeSum);
                return 0;
            }
            if (cardKind == 1)
            {
                if (sLastNumber == sChequeNumber)
                {
                    // Every branch in this file sets bWndShowed to true, so this inner branch runs
                    // only when other code holding the object has cleared it.
                    if (!bWndShowed)
                    {
                        bWndShowed = true;
                        lct.CreateCheque(sCardNumber, sChequeNumber, dChequeSum);
                        return constRetWndShow;
                    }
                    else
                    {
                        return Cheque(sCardNumber, sChequeNumber, dChequeSum, "get");
                    }
                }
                else
                {
                    bWndShowed = true;
                    sLastNumber = sChequeNumber;
                    lct.CreateCheque(sCardNumber, sChequeNumber, dChequeSum);
                    return constRetWndShow;
                }
            }
            // IsWriteOffCard returns only 1, 2 or 3, and all three are handled above, so this line
            // is reached only if that classification changes.
            return -3;
        }
        /// <summary>
        /// Wraps lct's per-item bonus lines in a COM list. A null array yields an empty list rather
        /// than null.
        /// </summary>
        public object GetBonusByItems()
        {
            ArrayItems aiItems = new ArrayItems();
            Item[] itItems = lct.GetBonusByItems();
            if (itItems != null)
            {
                for (int i = 0; i < itItems.Length; i++)
                {
                    aiItems.AddItem(itItems[i]);
                }
            }
            return aiItems;
        }
        public object PreGetBonusByItems(decimal dDiscount)
        {
            ArrayItems aiItems = new ArrayItems();
            Item[] itItems = lct.PreGetBonusByItems(dDiscount);
            if (itItems != null)
            {
                for (int i = 0; i < itItems.Length; i++)
                {
                    aiItems.AddItem(itItems[i]);
                }
            }
            return aiItems;
        }
        /// <summary>
        /// Item version of GetMaxDiscount. It uses the same decisions and the same
        /// sLastNumber/bWndShowed state, with items passed to CreateCheque and ChequeItems. Its
        /// fall-through value is -1 rather than -3.
        /// </summary>
        public decimal GetMaxDiscountItems(string sCardNumber, string sChequeNumber, object oaiItems)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            if (!cmn.bWriteoffRequest)
            {
                return ChequeItems(sCardNumber, sChequeNumber, "get", itItems);
            }
            if (cardKind == 2)
            {
                lct.CreateCheque(sCardNumber, sChequeNumber, itItems);
                return 0;
            }
            if (cardKind == 1)
            {
                if (sLastNumber == sChequeNumber)
                {
                    if (!bWndShowed)
                    {
                        bWndShowed = true;
                        lct.CreateCheque(sCardNumber, sChequeNumber, itItems);
                        return constRetWndShow;
                    }
                    else
                    {
                        return ChequeItems(sCardNumber, sChequeNumber, "get", itItems);
                    }
                }
                else
                {
                    bWndShowed = true;
                    sLastNumber = sChequeNumber;
                    lct.CreateCheque(sCardNumber, sChequeNumber, itItems);
                    return constRetWndShow;
                }
            }
            return -1;
        }

        /// <summary>
        /// Registers the purchase on the items with mode "no".
        /// </summary>
        public decimal DoPurchase(string sCardNumber, string sChequeNumber, object oaiItems)
        {
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            decimal r = ChequeItems(sCardNumber, sChequeNumber, "no", itItems);
            return r;
        }

        /// <summary>
        /// Hundredths go in and out. 12345 becomes 123.45 through double, and a result of 12.345
        /// becomes 1234.5, which Convert.ToInt32 rounds to the even neighbour 1234. Negative
        /// results are error codes returned unscaled, so -3 stays -3. The double detour keeps at
        /// most 15 significant digits when converted back to decimal.
        /// </summary>
        public int ContractWriteoff100(string sCardNumber, string sContractNumber, int dWriteoffSumm)
        {
            decimal res = lct.ContractWriteoff(sCardNumber, sContractNumber, (decimal)((double)dWriteoffSumm / 100));
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }

        public int ContractCheque100(string sCardNumber, string sContractNumber, string sChequeNumber, int dSumm)
        {
            decimal res = lct.ContractCheque(sCardNumber, sContractNumber, sChequeNumber, (decimal)((double)dSumm / 100));
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        /// <summary>
        /// Converts each line from integer units before the call: Price from hundredths, Quantity
        /// from thousandths, Summ and MinPayment from hundredths, then Discount100. Price 15050 and
        /// Quantity 2000 with Summ 0 give 150.50 × 2 = 301.00. Discount 1000 then means 10%, so
        /// SummDiscounted becomes 270.90. The result comes back in hundredths.
        /// </summary>
        public int ContractChequeItems100(string sCardNumber, string sContractNumber, string sChequeNumber, object oaiItems)
        {
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
                itItems[i].Price = (decimal)((double)itItems[i].Price / 100);
                itItems[i].Quantity = (decimal)((double)itItems[i].Quantity / 1000);
                if (itItems[i].Summ == 0)
                {
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                }
                else
                {
                    itItems[i].Summ = (decimal)((double)itItems[i].Summ / 100);
                }
                itItems[i].MinPayment = (decimal)((double)itItems[i].MinPayment / 100);
                Discount100(itItems[i]);
            }
            decimal res = ContractChequeItems(sCardNumber, sContractNumber, sChequeNumber, itItems);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        public int ContractReturnItems100(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, object oaiItems)
        {
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
                itItems[i].Price = (decimal)((double)itItems[i].Price / 100);
                itItems[i].Quantity = (decimal)((double)itItems[i].Quantity / 1000);
                if (itItems[i].Summ == 0)
                {
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                }
                else
                {
                    itItems[i].Summ = (decimal)((double)itItems[i].Summ / 100);
                }
                itItems[i].MinPayment = (decimal)((double)itItems[i].MinPayment / 100);
                Discount100(itItems[i]);
            }
            decimal res = ContractReturnItems(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, itItems);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        public int ContractReturn100(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, int dSumm)
        {
            decimal res = lct.ContractReturn(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, (decimal)((double)dSumm / 100));
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }

        /// <summary>
        /// Converts a cheque line's discount (percent) and discounted sum from hundredths; a line
        /// without a discounted sum costs its sum less the discount.
        /// </summary>
        private static void Discount100(Item it)
        {
            it.Discount = (decimal)((double)it.Discount / 100);
            if (it.SummDiscounted == 0)
            {
                // Example: Summ 200.00 with Discount 500 hundredths, which is 5%, gives 200 - 200
                // × 5 / 100 = 190.00.
                it.SummDiscounted = it.Summ - it.Summ * it.Discount / 100;
            }
            else
            {
                it.SummDiscounted = (decimal)((double)it.SummDiscounted / 100);
            }
        }
        public int DoPurchase100(string sCardNumber, string sChequeNumber, object oaiItems)
        {
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
                itItems[i].Price = (decimal)((double)itItems[i].Price / 100);
                itItems[i].Quantity = (decimal)((double)itItems[i].Quantity / 1000);
                if (itItems[i].Summ == 0)
                {
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                }
                else
                {
                    itItems[i].Summ = (decimal)((double)itItems[i].Summ / 100);
                }
                itItems[i].MinPayment = (decimal)((double)itItems[i].MinPayment / 100);
                Discount100(itItems[i]);
            }
            decimal res = ChequeItems(sCardNumber, sChequeNumber, "no", itItems);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }


        /// <summary>
        /// Unlike the other 100 item methods, this builds new Item objects that carry
        /// PositionNumber, Article, ArticleName and the scaled amounts, so the objects in the
        /// client's list are left as they are. Other Item fields keep their defaults, and the
        /// discount conversion is inlined to mirror Discount100. Control then follows
        /// GetMaxDiscountItems. Discount results come back in hundredths, while -10, -3 and -1 come
        /// back unscaled.
        /// </summary>
        public int GetMaxDiscountItems100(string sCardNumber, string sChequeNumber, object oaiItems)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = new Item();
                Item itTemp = aiItems.GetItemAt(i);
                itItems[i].PositionNumber = itTemp.PositionNumber;
                itItems[i].Article = itTemp.Article;
                itItems[i].ArticleName = itTemp.ArticleName;
                itItems[i].Price = (decimal)((double)itTemp.Price / 100);
                itItems[i].Quantity = (decimal)((double)itTemp.Quantity / 1000);
                if (itTemp.Summ == 0)
                {
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                }
                else
                {
                    itItems[i].Summ = (decimal)((double)itTemp.Summ / 100);
                }
                itItems[i].MinPayment = (decimal)((double)itTemp.MinPayment / 100);

                itItems[i].Discount = (decimal)((double)itTemp.Discount / 100);
                if (itTemp.SummDiscounted == 0)
                {
                    itItems[i].SummDiscounted = itItems[i].Summ - itItems[i].Summ * itItems[i].Discount / 100;
                }
                else
                {
                    itItems[i].SummDiscounted = (decimal)((double)itTemp.SummDiscounted / 100);
                }
            }
            if (!cmn.bWriteoffRequest)
            {
                // Example: a discount of 45.67 returns 4567; negative codes are passed through as
                // they are.
                decimal sc = ChequeItems(sCardNumber, sChequeNumber, "get", itItems);
                if (sc >= 0)
                {
                    return (Convert.ToInt32(sc * 100));
                }
                return (Convert.ToInt32(sc));

            }
            if (cardKind == 2)
            {
                lct.CreateCheque(sCardNumber, sChequeNumber, itItems);
                return 0;
            }
            if (cardKind == 1)
            {
                if (sLastNumber == sChequeNumber)
                {
                    if (!bWndShowed)
                    {
                        bWndShowed = true;
                        lct.CreateCheque(sCardNumber, sChequeNumber, itItems);
                        return constRetWndShow;
                    }
                    else
                    {
                        decimal sc = ChequeItems(sCardNumber, sChequeNumber, "get", itItems);
                        if (sc >= 0)
                        {
                            return (Convert.ToInt32(sc * 100));
                        }
                        return (Convert.ToInt32(sc));
                    }
                }
                else
                {
                    bWndShowed = true;
                    lct.CreateCheque(sCardNumber, sChequeNumber, itItems);
                    sLastNumber = sChequeNumber;
                    return constRetWndShow;
                }
            }
            return -1;
        }
        /// <summary>
        /// Same conversion and "no"-mode cheque as DoPurchase100, exposed under a second COM name.
        /// </summary>
        public int DoPuschase100(string sCardNumber, string sChequeNumber, object oaiItems)
        {
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
                itItems[i].Price = (decimal)((double)itItems[i].Price / 100);
                itItems[i].Quantity = (decimal)((double)itItems[i].Quantity / 1000);
                if (itItems[i].Summ == 0)
                {
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                }
                else
                {
                    itItems[i].Summ = (decimal)((double)itItems[i].Summ / 100);
                }
                itItems[i].MinPayment = (decimal)((double)itItems[i].MinPayment / 100);
                Discount100(itItems[i]);
            }

            decimal res = ChequeItems(sCardNumber, sChequeNumber, "no", itItems);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
		/// <summary>
		/// Points of 12.34 become 1234; negative values are returned as error codes without
		/// scaling.
		/// </summary>
		public int GetPoints100()
		{
			decimal res = lct.GetPoints();
			if(res >= 0)
			{
				return (Convert.ToInt32(res*100));
			}
			return Convert.ToInt32(res);
		}
        /// <summary>
        /// Parses the purchase date from a string with Str2DateTime and delegates to Refund100 with
        /// an empty register. Refund100 checks the card again, and so does Refund, so with bDebug
        /// on the card number is logged three times for one call.
        /// </summary>
        public int GoodsReturn100(string sCardNumber, string sReturnNumber, int iReturnSum, string sPurchaseNumber, string sPurchaseDate)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            // An unparseable date becomes DateTime(0) rather than raising an error, so the return
            // proceeds with DateTime.MinValue as the purchase date.
            DateTime dtPurchaseDate = Str2DateTime(sPurchaseDate);
            return Refund100(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, iReturnSum, "");
        }

        public int Refund100(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, int iReturnSum, string pos)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            // 2500 hundredths become 25.00, and a result of 24.5 comes back as 2450.
            decimal res = Refund(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, (decimal)((double)iReturnSum / 100), pos);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }

        /// <summary>
        /// Delegates with an empty register. RefundItems100 passes pos to lct.GoodsReturnItemsDiff
        /// whether or not it is empty, whereas RefundItems switches to GoodsReturnItems for an
        /// empty pos.
        /// </summary>
        public int GoodsReturnItems100(string sCardNumber, string sReturnNumber, string sPurchaseNumber, string sPurchaseDate, object oaiItems)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            return RefundItems100(sCardNumber, sReturnNumber, sPurchaseNumber, sPurchaseDate, oaiItems, "");
        }
        public int GoodsReturnItemsDiff100(string sCardNumber, string sReturnNumber, string sPurchaseNumber, string sPurchaseDate, object oaiItems, string pos)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            return RefundItems100(sCardNumber, sReturnNumber, sPurchaseNumber, sPurchaseDate, oaiItems, pos);
        }
        /// <summary>
        /// DateTime variant of RefundItems100. The return converters scale Price, Quantity, Summ
        /// and the discount fields but, unlike the purchase converters, leave MinPayment as passed.
        /// </summary>
        public int RefundItems100DT(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, object oaiItems, string pos)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
                itItems[i].Price = (decimal)((double)itItems[i].Price / 100);
                itItems[i].Quantity = (decimal)((double)itItems[i].Quantity / 1000);
                if (itItems[i].Summ == 0)
                {
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                }
                else
                {
                    itItems[i].Summ = (decimal)((double)itItems[i].Summ / 100);
                }
                Discount100(itItems[i]);
            }
            decimal res = lct.GoodsReturnItemsDiff(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems, pos);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        public int RefundItems100(string sCardNumber, string sReturnNumber, string sPurchaseNumber, string sPurchaseDate, object oaiItems, string pos)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
                itItems[i].Price = (decimal)((double)itItems[i].Price / 100);
                itItems[i].Quantity = (decimal)((double)itItems[i].Quantity / 1000);
                if (itItems[i].Summ == 0)
                {
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                }
                else
                {
                    itItems[i].Summ = (decimal)((double)itItems[i].Summ / 100);
                }
                Discount100(itItems[i]);
            }
            DateTime dtPurchaseDate = Str2DateTime(sPurchaseDate);
            decimal res = lct.GoodsReturnItemsDiff(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems, pos);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }

        
        /// <summary>
        /// The sum arrives in hundredths, so 150000 becomes 1500.00. With the dialog off, it calls
        /// GetMaxDiscount, which classifies the card again. In dialog mode, a repeat call for the
        /// last cheque number also goes through GetMaxDiscount. By then that method finds
        /// sLastNumber equal and bWndShowed set, so it runs the "get" cheque instead of returning
        /// -10 again.
        /// </summary>
        public int GetMaxDiscount100(string sCardNumber, string sChequeNumber, int iPurchaseSum)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            if (!cmn.bWriteoffRequest)
            {
                decimal res = GetMaxDiscount(sCardNumber, sChequeNumber, (decimal)((double)iPurchaseSum / 100));
                if (res >= 0)
                {
                    return (Convert.ToInt32(res * 100));
                }
                return (Convert.ToInt32(res));
            }
            if (cardKind == 2)
            {
                lct.CreateCheque(sCardNumber, sChequeNumber, (decimal)((double)iPurchaseSum / 100));
                return 0;
            }
            if (cardKind == 1)
            {
                if (sLastNumber == sChequeNumber)
                {
                    if (!bWndShowed)
                    {
                        bWndShowed = true;
                        lct.CreateCheque(sCardNumber, sChequeNumber, (decimal)((double)iPurchaseSum / 100));
                        return constRetWndShow;
                    }
                    else
                    {
                        decimal res = GetMaxDiscount(sCardNumber, sChequeNumber, (decimal)((double)iPurchaseSum / 100));
                        if (res >= 0)
                        {
                            return (Convert.ToInt32(res * 100));
                        }
                        return (Convert.ToInt32(res));
                    }
                }
                else
                {
                    bWndShowed = true;
                    lct.CreateCheque(sCardNumber, sChequeNumber, (decimal)((double)iPurchaseSum / 100));
                    sLastNumber = sChequeNumber;
                    return constRetWndShow;
                }
            }
            return -1;
        }
        /// <summary>
        /// Brackets the discount call with two marker lines in lct's log; the discount goes in and
        /// the result comes back in hundredths.
        /// </summary>
        public int Cheque100(int iDiscountSum)
        {
            lct.WriteLog("BEFORE CHEQUE");
            decimal res = Cheque((decimal)((double)iDiscountSum / 100));

            lct.WriteLog("ARTER CHEQUE");
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        /// <summary>
        /// Scales lct's decimal lines back to integers with an (Int32) cast, which truncates toward
        /// zero: a price of 12.349 becomes 1234 and a quantity of 1.5 becomes 1500.
        /// </summary>
        public object GetBonusByItems100()
        {
            ArrayItems100 aiItems = new ArrayItems100();
            Item100 it100;
            Item[] itItems = lct.GetBonusByItems();
            for (int i = 0; i < itItems.Length; i++)
            {
                it100 = new Item100();
                it100.PositionNumber = itItems[i].PositionNumber;
                it100.Article = itItems[i].Article;
                it100.ArticleName = itItems[i].ArticleName;
                it100.Price = (Int32)(itItems[i].Price * 100);
                it100.Quantity = (Int32)(itItems[i].Quantity * 1000);
                it100.Summ = (Int32)(itItems[i].Summ * 100);
                it100.Discount = (Int32)(itItems[i].Discount * 100);
                it100.SummDiscounted = (Int32)(itItems[i].SummDiscounted * 100);
                it100.PaidByBonus = (Int32)(itItems[i].PaidByBonus * 100);
                aiItems.AddItem(it100);
            }
            return aiItems;
        }

        /// <summary>
        /// Classifies the card here and again inside GetBalance; a balance of 87.25 returns 8725.
        /// </summary>
        public int GetBalance100(string sCardNumber)
        {
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            decimal res = GetBalance(sCardNumber);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        /// <summary>
        /// Scales GetBalanceMS's result; a -3 rejection from that method passes through unscaled.
        /// </summary>
        public int GetBalanceMS100(string sCardNumber)
        {
            decimal res = GetBalanceMS(sCardNumber);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }

        /// <summary>
        /// This is the shared pattern of the per-register wrappers. First the POSServ identifiers
        /// are copied into lct.cmn and the register's saved Sale and Transaction are loaded into
        /// lct, with the last matching entry winning. Then the operation runs and lct's state is
        /// written back to the matching entries, or a new entry is appended. Matching uses POS and
        /// BuisnessUnit only. A register without an entry runs with whatever Sale and Transaction
        /// lct already holds from the previous call.
        /// </summary>
        public decimal ContractRollbackServ(string sCardNumber, string sContractNumber, string sTransactionID, string sChequeNumber, DateTime dtDateTime, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            decimal retVal;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction= saleArray[i].Transaction;
                }
            }
            retVal = lct.ContractRollback(sCardNumber, sContractNumber, sTransactionID, sChequeNumber, dtDateTime);
            // bAdd stays true when no entry matched, in which case the register gets a new entry
            // holding its POSServ and lct's state after the call.
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                // Grows the array by one: the old entries are copied, then the new last slot is
                // filled.
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        /// <summary>
        /// Same load, call and store pattern, here around lct.ContractFullRollback.
        /// </summary>
        public decimal ContractFullRollbackServ(string sCardNumber, string sContractNumber, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            decimal retVal;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            retVal = lct.ContractFullRollback(sCardNumber, sContractNumber);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        /// <summary>
        /// The 2-suffixed names below are aliases that forward to the Serv implementations.
        /// </summary>
        public string GetMessage2(object posObj)
        {
            return GetMessageServ(posObj);
        }
        public string GetCardNumber2(object posObj)
        {
            return GetCardNumberServ(posObj);
        }
        public string GetPrint2(object posObj)
        {
            return GetPrintServ(posObj);
        }
        public string GetTransactionID2(object posObj)
        {
            return GetTransactionIDServ(posObj);
        }

        public int CancelTransaction2(string sCardNumber, string sTRansID, object posObj)
        {
            return CancelTransactionServ(sCardNumber, sTRansID, posObj);
        }
        public string GetCardEAN132(object posObj)
        {
            return GetCardEAN13Serv(posObj);
        }
        public string GetCardHASH2(object posObj)
        {
            return GetCardHASHServ(posObj);
        }
        public string GetCardPAN2(object posObj)
        {
            return GetCardPANServ(posObj);
        }
        /// <summary>
        /// Resolves through GetCardNumber2 to GetCardNumberServ, so it returns the card number held
        /// for that register.
        /// </summary>
        public string GetCardEAN13Serv(object posObj)
        {
            return GetCardNumber2(posObj);
        }
        /// <summary>
        /// Read-only accessor pattern: the identifiers and saved state are loaded into lct before
        /// the query, and nothing is written back to saleArray.
        /// </summary>
        public string GetCardHASHServ(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return lct.GetCardHASH();
        }
        public string GetCardPANServ(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return lct.GetCardPAN();
        }
        public string GetCardIDServ(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return GetCardID();
        }
        public string GetMessageServ(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return lct.GetMessage();
        }

        public string GetCardNumberServ(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return lct.GetCardNumber();
        }

        public string GetPrintServ(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return lct.GetPrint();
        }

        public string GetTransactionIDServ(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return lct.GetTransactionID();
        }

        /// <summary>
        /// Sets only the register identifiers; the saved Sale and Transaction are neither loaded
        /// nor stored for a cancellation.
        /// </summary>
        public int CancelTransactionServ(string sCardNumber, string sTRansID, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            return (lct.Cancel(sCardNumber, sTRansID));
        }
        /// <summary>
        /// Same pattern around lct.ContractWriteoff. The store loop uses its own counter j, and the
        /// matching rule is the same as in the load loop.
        /// </summary>
        public decimal ContractWriteoffServ(string sCardNumber, string sContractNumber, decimal dWriteoffSumm, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            int i;
            for (i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction= saleArray[i].Transaction;
                }
            }
            decimal retVal = (lct.ContractWriteoff(sCardNumber, sContractNumber, dWriteoffSumm));
            bool bAdd = true;
            for (int j = 0; j < saleArray.Length; j++)
            {
                if (saleArray[j].PosServ.POS == posServ.POS & saleArray[j].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[j].Sale = lct.Sale;
                    saleArray[j].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }

        public decimal ContractChequeServ(string sCardNumber, string sContractNumber, string sChequeNumber, decimal dSumm, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            decimal retVal = (lct.ContractCheque(sCardNumber, sContractNumber, sChequeNumber, dSumm));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }

        /// <summary>
        /// Goes through the object overload of ContractChequeItems, so the item list is converted
        /// from ArrayItems inside the swap.
        /// </summary>
        public decimal ContractChequeItemsServ(string sCardNumber, string sContractNumber, string sChequeNumber, object oaiItems, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }

            decimal retVal = (ContractChequeItems(sCardNumber, sContractNumber, sChequeNumber, oaiItems));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        /// <summary>
        /// Converts the list through the object overload of ContractReturnItems inside the same
        /// swap pattern.
        /// </summary>
        public decimal ContractReturnItemsServ(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, object oaiItems, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }

            decimal retVal = (ContractReturnItems(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, oaiItems));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }

        public decimal ContractReturnServ(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, decimal dSumm, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            decimal retVal = (lct.ContractReturn(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, dSumm));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        public decimal GetBalanceServ(string sCardNumber, object posObj)
        {
            return GetBalance2(sCardNumber, posObj);
        }
        /// <summary>
        /// Classifies the card before touching the register identifiers, so a rejected card leaves
        /// lct.cmn unchanged. saleArray is not used.
        /// </summary>
        public decimal GetBalance2(string sCardNumber, object posObj)
        {
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            return lct.Cheque(sCardNumber);
        }
        public decimal GetBalanceMSServ(string sCardNumber, object posObj)
        {
            return GetBalanceMS2(sCardNumber, posObj);
        }
        /// <summary>
        /// Unlike GetBalanceMS, every accepted card kind here goes through the single-argument
        /// lct.Cheque; kind 1 gets no "get"-mode cheque.
        /// </summary>
        public decimal GetBalanceMS2(string sCardNumber, object posObj)
        {
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            return lct.Cheque(sCardNumber);
        }
        /// <summary>
        /// Per-register form of the dialog decision. The flag and cheque number live in the
        /// register's saleArray entry, matched on all three identifiers, instead of in bWndShowed
        /// and sLastNumber. The identifiers are set before the card check, so a rejected card still
        /// changes lct.cmn. Demo cards return 0 without creating a cheque. For kind 1, an unseen
        /// register gets a new entry and -10. A repeat call for the stored number runs the cheque
        /// and saves its state, while a different number resets the entry and returns -10.
        /// </summary>
        public decimal GetMaxDiscount2(string sCardNumber, string sChequeNumber, decimal dChequeSum, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            decimal retVal = 0;

            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            if (!cmn.bWriteoffRequest)
            {
                retVal = Cheque(sCardNumber, sChequeNumber, dChequeSum);
                bool bAdd = true;
                for (int i = 0; i < saleArray.Length; i++)
                {
                    if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                    {
                        bAdd = false;
                        saleArray[i].Sale = lct.Sale;
                        saleArray[i].Transaction = lct.Transaction;
                    }
                }
                if (bAdd)
                {
                    SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                    saleArray.CopyTo(sa, 0);
                    sa[sa.Length - 1] = new SaleArray();
                    sa[sa.Length - 1].PosServ = posServ;
                    sa[sa.Length - 1].Sale = lct.Sale;
                    sa[sa.Length - 1].Transaction = lct.Transaction;
                    saleArray = sa;
                }
            }
            else
            {
                if (cardKind == 2)
                {
                    retVal = 0;
                }
                if (cardKind == 1)
                {
                    bool bAdd = true;
                    // Placeholder that keeps saT definitely assigned; it is replaced by the
                    // matching entry and read only when bAdd is false.
                    SaleArray saT = new SaleArray();
                    int ind = 0;
                    for (int i = 0; i < saleArray.Length; i++)
                    {
                        if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                        {
                            bAdd = false;
                            saT = saleArray[i];
                            ind = i;
                        }
                    }
                    // The new entry stores no Sale or Transaction because no cheque has run yet
                    // for this register.
                    if (bAdd)
                    {
                        SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                        saleArray.CopyTo(sa, 0);
                        sa[sa.Length - 1] = new SaleArray();
                        sa[sa.Length - 1].PosServ = posServ;
                        sa[sa.Length - 1].bWndShowed = true;
                        sa[sa.Length - 1].sChequeNumber = sChequeNumber;
                        saleArray = sa;
                        retVal = constRetWndShow;
                    }
                    else
                    {
                        if (saT.sChequeNumber == sChequeNumber)
                        {
                            if (saT.bWndShowed)
                            {
                                // Cheque goes straight to lct in "get" mode and leaves the
                                // instance-wide sLastNumber and bWndShowed untouched, so this path
                                // does not depend on the single-register state.
                                retVal = Cheque(sCardNumber, sChequeNumber, dChequeSum);
                                saT.Sale = lct.Sale;
                                saT.Transaction = lct.Transaction;
                                saleArray[ind] = saT;
                            }
                            else
                            {
                                // Reached when the stored number matches but the flag is clear. An
                                // example is an entry appended by another Serv method, which has
                                // flag false and number null, combined with a null cheque number
                                // from the caller.
                                saT.Sale = null;
                                saT.Transaction = null;
                                saT.bWndShowed = true;
                                saT.sChequeNumber = sChequeNumber;
                                saleArray[ind] = saT;
                                retVal = constRetWndShow;
                            }
                        }
                        else
                        {
                            // A new cheque number discards the register's previous Sale and
                            // Transaction and asks for the dialog again.
                            saT.Sale = null;
                            saT.Transaction = null;
                            saT.bWndShowed = true;
                            saT.sChequeNumber = sChequeNumber;
                            saleArray[ind] = saT;
                            retVal = constRetWndShow;
                        }
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Swap pattern around lct.Cheque(dDiscount): the register's saved sale is loaded first so
        /// that lct works on the state stored for that register, and the result is stored back
        /// afterwards.
        /// </summary>
        public decimal Cheque2(decimal dDiscount, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            decimal Retval = (lct.Cheque(dDiscount));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return Retval;
        }

        /// <summary>
        /// Loads the register's state and reads its points without storing anything back.
        /// </summary>
        public decimal GetPoints2(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return GetPoints();
        }
        /// <summary>
        /// Item version of GetMaxDiscount2 with the same per-register dialog states. Here the
        /// identifiers are set only after the card passes classification.
        /// </summary>
        public decimal GetMaxDiscountItems2(string sCardNumber, string sChequeNumber, object oaiItems, object posObj)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;

            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            decimal retVal = 0;
            if (!cmn.bWriteoffRequest)
            {
                retVal = ChequeItems(sCardNumber, sChequeNumber, "get", itItems);
                bool bAdd = true;
                for (int i = 0; i < saleArray.Length; i++)
                {
                    if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                    {
                        bAdd = false;
                        saleArray[i].Sale = lct.Sale;
                        saleArray[i].Transaction = lct.Transaction;
                    }
                }
                if (bAdd)
                {
                    SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                    saleArray.CopyTo(sa, 0);
                    sa[sa.Length - 1] = new SaleArray();
                    sa[sa.Length - 1].PosServ = posServ;
                    sa[sa.Length - 1].Sale = lct.Sale;
                    sa[sa.Length - 1].Transaction = lct.Transaction;
                    saleArray = sa;
                }
            }
            else
            {
                if (cardKind == 2)
                {
                    retVal = 0;
                }
                if (cardKind == 1)
                {
                    bool bAdd = true;
                    SaleArray saT = new SaleArray();
                    int ind = 0;
                    for (int i = 0; i < saleArray.Length; i++)
                    {
                        if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                        {
                            bAdd = false;
                            saT = saleArray[i];
                            ind = i;
                        }
                    }
                    if (bAdd)
                    {
                        SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                        saleArray.CopyTo(sa, 0);
                        sa[sa.Length - 1] = new SaleArray();
                        sa[sa.Length - 1].PosServ = posServ;
                        sa[sa.Length - 1].bWndShowed = true;
                        sa[sa.Length - 1].sChequeNumber = sChequeNumber;
                        saleArray = sa;
                        retVal = constRetWndShow;
                    }
                    else
                    {
                        if (saT.sChequeNumber == sChequeNumber)
                        {
                            if (saT.bWndShowed)
                            {
                                retVal = ChequeItems(sCardNumber, sChequeNumber, "get", itItems);
                                saT.Sale = lct.Sale;
                                saT.Transaction = lct.Transaction;
                                saleArray[ind] = saT;
                            }
                            else
                            {
                                saT.Sale = null;
                                saT.Transaction = null;
                                saT.bWndShowed = true;
                                saT.sChequeNumber = sChequeNumber;
                                saleArray[ind] = saT;
                                retVal = constRetWndShow;
                            }
                        }
                        else
                        {
                            saT.Sale = null;
                            saT.Transaction = null;
                            saT.bWndShowed = true;
                            saT.sChequeNumber = sChequeNumber;
                            saleArray[ind] = saT;
                            retVal = constRetWndShow;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Stores the register's state after the "no"-mode cheque but does not load saved state
        /// beforehand. The purchase therefore starts from lct's current Sale and Transaction. The
        /// store matches on all three identifiers.
        /// </summary>
        public decimal DoPurchase2(string sCardNumber, string sChequeNumber, object oaiItems, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            decimal retVal = ChequeItems(sCardNumber, sChequeNumber, "no", itItems);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        /// <summary>
        /// Also stores state without loading it first; the store matches on POS and BuisnessUnit
        /// only.
        /// </summary>
        public decimal GoodsReturn2(string sCardNumber, string sReturnNumber, decimal dReturnSum, string sPurchaseNumber, DateTime dtPurchaseDate, object posObj)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            decimal retVal = lct.GoodsReturn(sCardNumber, sReturnNumber, dReturnSum, sPurchaseNumber, dtPurchaseDate);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        public decimal RefundItemsServ(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, decimal dSumm, string sPurchasePOS, POSServ posPOS)
        {
            return 0;
        }
        /// <summary>
        /// Writes the result to the log on every call, not only when bDebug is on.
        /// </summary>
        public decimal GoodsReturnItems2(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, object oaiItems, object posObj)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            decimal retVal = lct.GoodsReturnItems(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            WriteLog("GoodsReturnItems2 out: " + retVal);
            return retVal;
        }
        /// <summary>
        /// sPos names the register of the original purchase and is passed on to
        /// lct.GoodsReturnItemsDiff; posObj names the register performing the return.
        /// </summary>
        public decimal GoodsReturnItemsDiff2(string sCardNumber, string sReturnNumber, string sPurchaseNumber, DateTime dtPurchaseDate, object oaiItems, object posObj, string sPos)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
            }
            decimal retVal = lct.GoodsReturnItemsDiff(sCardNumber, sReturnNumber, sPurchaseNumber, dtPurchaseDate, itItems, sPos);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        /// <summary>
        /// Returns the bonus lines of the first matching register entry. With no saved entry it
        /// returns null, whereas GetBonusByItems returns an empty list.
        /// </summary>
        public object GetBonusByItems2(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                    ArrayItems aiItems = new ArrayItems();
                    Item[] itItems = lct.GetBonusByItems();
                    for (int j = 0; j < itItems.Length; j++)
                    {
                        aiItems.AddItem(itItems[j]);
                    }
                    return aiItems;
                }
            }
            return null;
        }

        public int ContractWriteoffServ100(string sCardNumber, string sContractNumber, int dWriteoffSumm, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction= saleArray[i].Transaction;
                }
            }
            // Goes through ContractWriteoff, so a write-off of 5000 hundredths is sent as 50.00
            // and a non-negative result comes back in hundredths.
            decimal res = ContractWriteoff(sCardNumber, sContractNumber, (decimal)((double)dWriteoffSumm / 100));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        /// <summary>
        /// Hundredths go in and out around lct.ContractCheque inside the swap pattern; 9999 is sent
        /// as 99.99.
        /// </summary>
        public int ContractChequeServ100(string sCardNumber, string sContractNumber, string sChequeNumber, int dSumm, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            decimal res = lct.ContractCheque(sCardNumber, sContractNumber, sChequeNumber, (decimal)((double)dSumm / 100));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        public int ContractChequeItemsServ100(string sCardNumber, string sContractNumber, string sChequeNumber, object oaiItems, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }

            // ContractChequeItems100 already returns hundredths, so its int result passes through
            // Convert.ToInt32 unchanged instead of being scaled again.
            decimal res = ContractChequeItems100(sCardNumber, sContractNumber, sChequeNumber, oaiItems);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return (Convert.ToInt32(res));
        }
        public int ContractReturnItemsServ100(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, object oaiItems, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }

            // As above, ContractReturnItems100 has already scaled the result, so it is passed
            // through unchanged.
            decimal res = ContractReturnItems100(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, oaiItems);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return (Convert.ToInt32(res));
        }

        /// <summary>
        /// Hundredths go in and out around lct.ContractReturn inside the swap pattern; negative
        /// codes are passed through unscaled.
        /// </summary>
        public int ContractReturnServ100(string sCardNumber, string sContractNumber, string sRetNumber, string sChequeNumber, DateTime dtDateTime, int dSumm, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            decimal res = lct.ContractReturn(sCardNumber, sContractNumber, sRetNumber, sChequeNumber, dtDateTime, (decimal)((double)dSumm / 100));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }

        /// <summary>
        /// Uses the single-argument lct.Cheque for every accepted kind and returns the result in
        /// hundredths; saleArray is not used.
        /// </summary>
        public int GetBalance100_2(string sCardNumber, object posObj)
        {
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            decimal res = lct.Cheque(sCardNumber);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        /// <summary>
        /// Unlike GetBalanceMS2, this goes through GetBalanceMS, so kind 1 cards get the "get"-mode
        /// cheque query; the card is classified twice.
        /// </summary>
        public int GetBalanceMS100_2(string sCardNumber, object posObj)
        {
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            decimal res = GetBalanceMS(sCardNumber);
            if (res >= 0)
            {
                return (Convert.ToInt32(res * 100));
            }
            return (Convert.ToInt32(res));
        }
        /// <summary>
        /// Per-register dialog decision in hundredths. For a confirmed repeat, sLastNumber and
        /// bWndShowed are set before the call. That way GetMaxDiscount100's own single-register
        /// check takes its repeat branch and runs the cheque. Without these two assignments it
        /// would see a new number and return -10 again.
        /// </summary>
        public int GetMaxDiscount100_2(string sCardNumber, string sChequeNumber, int dChequeSum, object posObj)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;

            int retVal = 0;
            if (!cmn.bWriteoffRequest)
            {
                retVal = GetMaxDiscount100(sCardNumber, sChequeNumber, dChequeSum);
                bool bAdd = true;
                for (int i = 0; i < saleArray.Length; i++)
                {
                    if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                    {
                        bAdd = false;
                        saleArray[i].Sale = lct.Sale;
                        saleArray[i].Transaction = lct.Transaction;
                    }
                }
                if (bAdd)
                {
                    SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                    saleArray.CopyTo(sa, 0);
                    sa[sa.Length - 1] = new SaleArray();
                    sa[sa.Length - 1].PosServ = posServ;
                    sa[sa.Length - 1].Sale = lct.Sale;
                    sa[sa.Length - 1].Transaction = lct.Transaction;
                    saleArray = sa;
                }
            }
            else
            {
                if (cardKind == 2)
                {
                    retVal = 0;
                }
                if (cardKind == 1)
                {
                    bool bAdd = true;
                    SaleArray saT = new SaleArray();
                    int ind = 0;
                    for (int i = 0; i < saleArray.Length; i++)
                    {
                        if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                        {
                            bAdd = false;
                            saT = saleArray[i];
                            ind = i;
                        }
                    }
                    if (bAdd)
                    {
                        SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                        saleArray.CopyTo(sa, 0);
                        sa[sa.Length - 1] = new SaleArray();
                        sa[sa.Length - 1].PosServ = posServ;
                        sa[sa.Length - 1].bWndShowed = true;
                        sa[sa.Length - 1].sChequeNumber = sChequeNumber;
                        saleArray = sa;
                        retVal = constRetWndShow;
                    }
                    else
                    {
                        if (saT.sChequeNumber == sChequeNumber)
                        {
                            if (saT.bWndShowed)
                            {
                                sLastNumber = sChequeNumber;
                                bWndShowed = true;
                                retVal = GetMaxDiscount100(sCardNumber, sChequeNumber, dChequeSum);
                                saT.Sale = lct.Sale;
                                saT.Transaction = lct.Transaction;
                                saleArray[ind] = saT;
                            }
                            else
                            {
                                saT.Sale = null;
                                saT.Transaction = null;
                                saT.bWndShowed = true;
                                saT.sChequeNumber = sChequeNumber;
                                saleArray[ind] = saT;
                                retVal = constRetWndShow;
                            }
                        }
                        else
                        {
                            saT.Sale = null;
                            saT.Transaction = null;
                            saT.bWndShowed = true;
                            saT.sChequeNumber = sChequeNumber;
                            saleArray[ind] = saT;
                            retVal = constRetWndShow;
                        }
                    }

                }
            }
            return retVal;
        }
        /// <summary>
        /// Cheque100 scales the discount, so the register swap here wraps a call that takes and
        /// returns hundredths.
        /// </summary>
        public int Cheque100_2(int dDiscount, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            int Retval = (Cheque100(dDiscount));
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return Retval;
        }
        /// <summary>
        /// Loads the register's state, then GetPoints100 scales the points to hundredths; for
        /// example, 12.5 becomes 1250.
        /// </summary>
        public int GetPoints100_2(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                }
            }
            return GetPoints100();
        }

        /// <summary>
        /// Item form of GetMaxDiscount100_2 with the same per-register states.
        /// GetMaxDiscountItems100 does the scaling, the copying of the ArrayItems and the cheque.
        /// </summary>
        public int GetMaxDiscountItems100_2(string sCardNumber, string sChequeNumber, object oaiItems, object posObj)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;

            ArrayItems aiItems = (ArrayItems)oaiItems;
            int retVal = 0;
            if (!cmn.bWriteoffRequest)
            {
                retVal = GetMaxDiscountItems100(sCardNumber, sChequeNumber, aiItems);
                bool bAdd = true;
                for (int i = 0; i < saleArray.Length; i++)
                {
                    if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                    {
                        bAdd = false;
                        saleArray[i].Sale = lct.Sale;
                        saleArray[i].Transaction = lct.Transaction;
                    }
                }
                if (bAdd)
                {
                    SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                    saleArray.CopyTo(sa, 0);
                    sa[sa.Length - 1] = new SaleArray();
                    sa[sa.Length - 1].PosServ = posServ;
                    sa[sa.Length - 1].Sale = lct.Sale;
                    sa[sa.Length - 1].Transaction = lct.Transaction;
                    saleArray = sa;
                }
            }
            else
            {
                if (cardKind == 2)
                {
                    retVal = 0;
                }
                if (cardKind == 1)
                {
                    bool bAdd = true;
                    SaleArray saT = new SaleArray();
                    int ind = 0;
                    for (int i = 0; i < saleArray.Length; i++)
                    {
                        if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                        {
                            bAdd = false;
                            saT = saleArray[i];
                            ind = i;
                        }
                    }
                    if (bAdd)
                    {
                        SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                        saleArray.CopyTo(sa, 0);
                        sa[sa.Length - 1] = new SaleArray();
                        sa[sa.Length - 1].PosServ = posServ;
                        sa[sa.Length - 1].bWndShowed = true;
                        sa[sa.Length - 1].sChequeNumber = sChequeNumber;
                        saleArray = sa;
                        retVal = constRetWndShow;
                    }
                    else
                    {
                        if (saT.sChequeNumber == sChequeNumber)
                        {
                            if (saT.bWndShowed)
                            {
                                sLastNumber = sChequeNumber;
                                bWndShowed = true;
                                retVal = GetMaxDiscountItems100(sCardNumber, sChequeNumber, aiItems);
                                saT.Sale = lct.Sale;
                                saT.Transaction = lct.Transaction;
                                saleArray[ind] = saT;
                            }
                            else
                            {
                                saT.Sale = null;
                                saT.Transaction = null;
                                saT.bWndShowed = true;
                                saT.sChequeNumber = sChequeNumber;
                                saleArray[ind] = saT;
                                retVal = constRetWndShow;
                            }
                        }
                        else
                        {
                            saT.Sale = null;
                            saT.Transaction = null;
                            saT.bWndShowed = true;
                            saT.sChequeNumber = sChequeNumber;
                            saleArray[ind] = saT;
                            retVal = constRetWndShow;
                        }
                    }

                }
            }
            return retVal;
        }

        /// <summary>
        /// Converts the items as DoPurchase100 does, runs the "no"-mode cheque, then stores the
        /// register's state matched on all three identifiers.
        /// </summary>
        public int DoPurchase100_2(string sCardNumber, string sChequeNumber, object oaiItems, object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            ArrayItems aiItems = (ArrayItems)oaiItems;
            Item[] itItems = new Item[aiItems.GetCount()];
            for (int i = 0; i < aiItems.GetCount(); i++)
            {
                itItems[i] = aiItems.GetItemAt(i);
                itItems[i].Price = (decimal)((double)itItems[i].Price / 100);
                itItems[i].Quantity = (decimal)((double)itItems[i].Quantity / 1000);
                if (itItems[i].Summ == 0)
                {
                    itItems[i].Summ = itItems[i].Price * itItems[i].Quantity;
                }
                else
                {
                    itItems[i].Summ = (decimal)((double)itItems[i].Summ / 100);
                }
                itItems[i].MinPayment = (decimal)((double)itItems[i].MinPayment / 100);
                Discount100(itItems[i]);
            }
            int retVal = 0;
            decimal res = ChequeItems(sCardNumber, sChequeNumber, "no", itItems);
            if (res >= 0)
            {
                retVal = (Convert.ToInt32(res * 100));
            }
            else
            {
                retVal = (Convert.ToInt32(res));
            }
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit & saleArray[i].PosServ.OrgUnit == posServ.OrgUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        /// <summary>
        /// Delegates to GoodsReturn100, which reaches Refund100 and then Refund. Together with this
        /// method, the card is classified four times and, with bDebug on, logged four times.
        /// </summary>
        public int GoodsReturn100_2(string sCardNumber, string sReturnNumber, int dReturnSum, string sPurchaseNumber, string sPurchaseDate, object posObj)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            int retVal = GoodsReturn100(sCardNumber, sReturnNumber, dReturnSum, sPurchaseNumber, sPurchaseDate);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        /// <summary>
        /// Through GoodsReturnItems100 and RefundItems100 the card is classified three times, and
        /// the return reaches lct.GoodsReturnItemsDiff with an empty register.
        /// </summary>
        public int GoodsReturnItems100_2(string sCardNumber, string sReturnNumber, string sPurchaseNumber, string sPurchaseDate, object oaiItems, object posObj)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            ArrayItems aiItems = (ArrayItems)oaiItems;
            int l = aiItems.GetCount();
            int retVal = GoodsReturnItems100(sCardNumber, sReturnNumber, sPurchaseNumber, sPurchaseDate, aiItems);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }
        /// <summary>
        /// Calls GoodsReturnItemsDiff100 with sPos as the original purchase register; that call
        /// routes through RefundItems100 to lct.GoodsReturnItemsDiff.
        /// </summary>
        public int GoodsReturnItemsDiff100_2(string sCardNumber, string sReturnNumber, string sPurchaseNumber, string sPurchaseDate, object oaiItems, object posObj, string sPos)
        {
            if (cmn.bDebug)
            {
                WriteLog("CardNumber: " + sCardNumber);
            }
            int cardKind = IsWriteOffCard(sCardNumber);
            if (cardKind == 3)
            {
                lct.FakeCN();
                lct.sMessage = "Карта не является картой Пльза";
                return -3;
            }
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            ArrayItems aiItems = (ArrayItems)oaiItems;
            int l = aiItems.GetCount();
            int retVal = GoodsReturnItemsDiff100(sCardNumber, sReturnNumber, sPurchaseNumber, sPurchaseDate, aiItems, sPos);
            bool bAdd = true;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    bAdd = false;
                    saleArray[i].Sale = lct.Sale;
                    saleArray[i].Transaction = lct.Transaction;
                }
            }
            if (bAdd)
            {
                SaleArray[] sa = new SaleArray[saleArray.Length + 1];
                saleArray.CopyTo(sa, 0);
                sa[sa.Length - 1] = new SaleArray();
                sa[sa.Length - 1].PosServ = posServ;
                sa[sa.Length - 1].Sale = lct.Sale;
                sa[sa.Length - 1].Transaction = lct.Transaction;
                saleArray = sa;
            }
            return retVal;
        }


        /// <summary>
        /// Scales the returned lines to integer-valued decimals by truncation, so 12.349 becomes
        /// 1234. It returns them in an ArrayItems of Item objects, not an ArrayItems100, and
        /// returns null when the register has no saved entry.
        /// </summary>
        public object GetBonusByItems100_2(object posObj)
        {
            POSServ posServ = (POSServ)posObj;
            lct.cmn.sOrganization = posServ.OrgUnit;
            lct.cmn.sBusinessUnit = posServ.BuisnessUnit;
            lct.cmn.sPOS = posServ.POS;
            for (int i = 0; i < saleArray.Length; i++)
            {
                if (saleArray[i].PosServ.POS == posServ.POS & saleArray[i].PosServ.BuisnessUnit == posServ.BuisnessUnit)
                {
                    lct.Sale = saleArray[i].Sale;
                    lct.Transaction = saleArray[i].Transaction;
                    ArrayItems aiItems = new ArrayItems();
                    Item[] itItems = lct.GetBonusByItems();
                    for (int j = 0; j < itItems.Length; j++)
                    {
                        itItems[j].Price = (Int32)(itItems[j].Price * 100);
                        itItems[j].Quantity = (Int32)(itItems[j].Quantity * 1000);
                        itItems[j].Summ = (Int32)(itItems[j].Summ * 100);
                        itItems[j].Discount = (Int32)(itItems[j].Discount * 100);
                        itItems[j].SummDiscounted = (Int32)(itItems[j].SummDiscounted * 100);
                        itItems[j].PaidByBonus = (Int32)(itItems[j].PaidByBonus * 100);
                        aiItems.AddItem(itItems[j]);
                    }                    
                    return aiItems;
                }
            }
            return null;
        }

        /// <summary>
        /// These factories let a COM client obtain helper objects from an existing facade instance.
        /// </summary>
        public Item CreateItem()
        {
            Item it = new Item();
            return it;
        }
        public Item100 CreateItem100()
        {
            Item100 it = new Item100();
            return it;
        }

		
        public ArrayItems CreateArrayItems()
        {
            ArrayItems ai = new ArrayItems();
            return ai;
        }
		public ArrayItems100 CreateArrayItems100()
		{
			ArrayItems100 ai = new ArrayItems100();
			return ai;
		}

        #region ConfigIniLog
        /// <summary>
        /// Loads the settings in a fixed order. Built-in defaults come first. ReadIni then fills
        /// cmn.param from the file, and each GetAddParameter returns the file value or writes the
        /// default into the file. After a first run the ini therefore lists every setting read
        /// here, appended in this order. The prefix lists are split afterwards and the minimum sum
        /// is rounded last.
        /// </summary>
        private void Ini()
        {
            cmn.iTimeout = 20;
            cmn.sDomain = "EXAMPLEDOM";
            cmn.sUser = "PartnerPOS";
            cmn.sPassword = "<processing-password>";
            cmn.sOrgName = "CBO";
            cmn.sFTP = "ftp://updates.example";
            cmn.sFTPUser = "ftpuser";
            cmn.sFTPPassword = "<ftp-password>";
            cmn.dMinSumm = 1;
            cmn.dMinPercent = 1;
            cmn.bRound = true;
            cmn.dQueueMinuts = 1;
            cmn.dUpdateHours = 1;
            cmn.bUseProxy = false;
            cmn.bDeleteProxy = false;
            cmn.dOffPercent = 0;
            cmn.bHashUpperCase = false;
            cmn.bWriteoffRequest = false;
            cmn.bNewErrors = false;
            cmn.bWideSlip = true;
            cmn.iRKMode = 0;
            cmn.bChekTestURL = true;
            cmn.bRetCorrect = false;
            cmn.bSendLogFTP = false;
            cmn.bSendLogMail = false;
            cmn.bSendLogTFTP = false;
            cmn.sSMTPServer = "yandex.ru";
            cmn.sEmailAdress = "pos@mail.example";
            cmn.sEmailPassword = "<email-password>";
            cmn.sDefaultEmail = "service@mail.example";
            cmn.iEmailCheckPeriod = 300;
            cmn.bDebug = true;
            cmn.bRetErrorInCardID = false;

            // Must run before the lookups below, which search cmn.param rather than the file.
            ReadIni();
            cmn.sURL = GetAddParameter("URL процессинга", cmn.sURL);
            cmn.sCurrentIP = "err";
            string s = cmn.sURL;
            int i = s.IndexOf("http://");
            if (i != -1)
            {
                s = s.Substring(i + 7, s.Length - i - 7);
                int j = s.IndexOfAny(new char[] { ':', '/' });
                cmn.sCurrentIP = j != -1 ? s.Substring(0, j) : s;
                cmn.bUploadLogs = true;
            }

            // The Russian key texts are the literal ini keys. If one is changed, existing files
            // look as if that setting were missing, and the default is appended under the new key.
            cmn.iTimeout = GetAddParameter("Время ожидания ответа процессинга, сек.", cmn.iTimeout);
            cmn.sDomain = GetAddParameter("Домен пользователя на процессинге", cmn.sDomain);
            cmn.sUser = GetAddParameter("Имя пользователя на процессинге", cmn.sUser);
            cmn.sPassword = GetAddParameter("Пароль пользователя на процессинге", cmn.sPassword);
            cmn.sOrgName = GetAddParameter("Идентификатор программы лояльности", cmn.sOrgName);
            cmn.bChekTestURL = GetAddParameter("Пинговать тестовый URL", cmn.bChekTestURL);

            cmn.sOrganization = GetAddParameter("Идентификатор юридического лица Партнера", cmn.sOrganization);
            cmn.sBusinessUnit = GetAddParameter("Идентификатор торговой точки Партнера", cmn.sBusinessUnit);
            cmn.sPOS = GetAddParameter("Идентификатор кассы Партнера", cmn.sPOS);

            cmn.sFTP = GetAddParameter("Адрес FTP для автообновления и передачи логов", cmn.sFTP);
            cmn.sFTPUser = GetAddParameter("Имя пользователя FTP", cmn.sFTPUser);
            cmn.sFTPPassword = GetAddParameter("Пароль пользователя FTP", cmn.sFTPPassword);

            cmn.dMinSumm = GetAddParameter("Минимальная сумма оплаты покупки, руб.", cmn.dMinSumm);
            cmn.dMinPercent = GetAddParameter("Минимальный процент оплаты покупки", cmn.dMinPercent);
            cmn.bRound = GetAddParameter("Округлять минимальную сумму оплаты покупки", cmn.bRound);

            cmn.dQueueMinuts = GetAddParameter("Период отправки сохраненных операций на процессинг, мин.", cmn.dQueueMinuts);
            cmn.dUpdateHours = GetAddParameter("Период запроса на обновление программы, час.", cmn.dUpdateHours);
            // These three are read so that their keys exist in the ini; their values are not
            // stored in cmn here.
            int iUpdaterDelay = GetAddParameter("Задержка перезаписи файла на его освобождение, сек.", 1);
            int iUpdaterLoop = GetAddParameter("Период попытки перезаписи файла при обновлении, сек.", 10);
            int iUpdaterTime = GetAddParameter("Время ожидания освобождения файла для обновления, час.", 24);

            cmn.iSlipWidth = GetAddParameter("Ширина чека, мм", cmn.iSlipWidth);
            cmn.sPOSName = GetAddParameter("Наименование торговой точки для чека", cmn.sPOSName);
            cmn.sPOSAddress = GetAddParameter("Адрес торговой точки для чека", cmn.sPOSAddress);
            cmn.bPrintMessage = GetAddParameter("Печатать в чеке экранное сообщение", cmn.bPrintMessage);

            cmn.dOffPercent = GetAddParameter("Процент начисления в offline", cmn.dOffPercent);
            cmn.bHashUpperCase = GetAddParameter("Хэш в верхнем регистре", cmn.bHashUpperCase);
            cmn.bWriteoffRequest = GetAddParameter("Выводить диалог запроса списания", cmn.bWriteoffRequest);
            cmn.bNewErrors = GetAddParameter("Новые коды ошибок", cmn.bNewErrors);
            cmn.bWideSlip = GetAddParameter("Слип 30 символов", cmn.bWideSlip);
            cmn.iRKMode = GetAddParameter("Режим RKeeper", cmn.iRKMode);

            cmn.bRetCorrect = GetAddParameter("Коррекция возврата", cmn.bRetCorrect);

            cmn.bSendLogFTP = GetAddParameter("Отправлять лог на FTP", cmn.bSendLogFTP);

            cmn.bSendLogMail = GetAddParameter("Отправлять лог на E-mail", cmn.bSendLogMail);
            cmn.bSendLogTFTP = GetAddParameter("Отправлять лог на TFTP", cmn.bSendLogTFTP);
            cmn.sSMTPServer = GetAddParameter("SMTP Server", cmn.sSMTPServer);
            cmn.sEmailAdress = GetAddParameter("Email торговой точки", cmn.sEmailAdress);
            cmn.sEmailPassword = GetAddParameter("Проль E-mail торговой точки", cmn.sEmailPassword);
            cmn.sDefaultEmail = GetAddParameter("E-mail для отправки по умолчанию", cmn.sDefaultEmail);
            cmn.iEmailCheckPeriod = GetAddParameter("Интервал проверки почты, сек.", cmn.iEmailCheckPeriod);
            cmn.bRetErrorInCardID = GetAddParameter("Возвращать описание ошибки в идентификаторе карты", cmn.bRetErrorInCardID);
            cmn.bDebug = GetAddParameter("Выводить отладочную информацию", cmn.bDebug);

            // Semicolon-separated prefix lists for IsWriteOffCard; the defaults apply only when
            // the key is absent.
            string sBIN = GetAddParameter("BIN карт", "5259335;5259331;5313275");
            string sEAN = GetAddParameter("Префикс EAN13 со списанием", "2559");
            string sEANDemo = GetAddParameter("Префикс EAN13 без списания", "2550");
            // Splits on ';' and appends each piece to cmn.woCards: "2559;2560" adds "2559" and
            // then "2560". A trailing ';' ends the loop without adding an empty piece. A leading
            // or doubled ';' adds an empty prefix, which matches every 13-digit number.
            int iPos1 = sEAN.IndexOf(";", 0);
            string s1;
            while (sEAN.Length > 0)
            {
                if (iPos1 != -1)
                {
                    s1 = sEAN.Substring(0, iPos1);
                    sEAN = sEAN.Substring(iPos1 + 1, sEAN.Length - iPos1 - 1);
                    string[] sss = new string[cmn.woCards.Length + 1];
                    cmn.woCards.CopyTo(sss, 0);
                    sss[sss.Length - 1] = s1;
                    cmn.woCards = sss;
                }
                else
                {
                    string[] sss = new string[cmn.woCards.Length + 1];
                    cmn.woCards.CopyTo(sss, 0);
                    sss[sss.Length - 1] = sEAN;
                    cmn.woCards = sss;
                    sEAN = "";
                }
                iPos1 = sEAN.IndexOf(";", 0);
            }

            // Same split, applied to the demo prefixes.
            iPos1 = sEANDemo.IndexOf(";", 0);
            while (sEANDemo.Length > 0)
            {
                if (iPos1 != -1)
                {
                    s1 = sEANDemo.Substring(0, iPos1);
                    sEANDemo = sEANDemo.Substring(iPos1 + 1, sEANDemo.Length - iPos1 - 1);
                    string[] sss = new string[cmn.demoCards.Length + 1];
                    cmn.demoCards.CopyTo(sss, 0);
                    sss[sss.Length - 1] = s1;
                    cmn.demoCards = sss;
                }
                else
                {
                    string[] sss = new string[cmn.demoCards.Length + 1];
                    cmn.demoCards.CopyTo(sss, 0);
                    sss[sss.Length - 1] = sEANDemo;
                    cmn.demoCards = sss;
                    sEANDemo = "";
                }
                iPos1 = sEANDemo.IndexOf(";", 0);
            }



            // Same split, applied to the 16-digit bank BINs.
            iPos1 = sBIN.IndexOf(";", 0);
            while (sBIN.Length > 0)
            {
                if (iPos1 != -1)
                {
                    s1 = sBIN.Substring(0, iPos1);
                    sBIN = sBIN.Substring(iPos1 + 1, sBIN.Length - iPos1 - 1);
                    string[] sss = new string[cmn.bankCards.Length + 1];
                    cmn.bankCards.CopyTo(sss, 0);
                    sss[sss.Length - 1] = s1;
                    cmn.bankCards = sss;
                }
                else
                {
                    string[] sss = new string[cmn.bankCards.Length + 1];
                    cmn.bankCards.CopyTo(sss, 0);
                    sss[sss.Length - 1] = sBIN;
                    cmn.bankCards = sss;
                    sBIN = "";
                }
                iPos1 = sBIN.IndexOf(";", 0);
            }

            // The proxy keys are read, and therefore written to the ini, only when the proxy is
            // enabled. sBankFolder, which changes the FTP path in Download, is read in the same
            // block.
            cmn.bUseProxy = GetAddParameter("Использовать прокси", cmn.bUseProxy);
            if (cmn.bUseProxy)
            {
                cmn.sHttpProxy = GetAddParameter("Адрес прокси сервера", cmn.sHttpProxy);
                cmn.iHttpPort = GetAddParameter("Порт прокси сервера", cmn.iHttpPort);
                cmn.sProxyUser = GetAddParameter("Пользователь прокси сервера", cmn.sProxyUser);
                cmn.sProxyPassword = GetAddParameter("Пароль прокси сервера", cmn.sProxyPassword);
                cmn.sProxyDomain = GetAddParameter("Домен прокси сервера", cmn.sProxyDomain);
                cmn.sBankFolder = GetAddParameter("Дополнительная папка", cmn.sBankFolder);
            }

            cmn.bDeleteProxy = GetAddParameter("Удалять прокси", cmn.bDeleteProxy);

            // With bRound on, the minimum sum is raised to a whole unit, so 1.2 becomes 2.
            // Otherwise it is rounded to two places with Math.Round's default to-even rule, so
            // 1.225 becomes 1.22.
            if (cmn.bRound)
            {
                cmn.dMinSumm = Math.Ceiling(cmn.dMinSumm);
            }
            else
            {
                cmn.dMinSumm = Math.Round(cmn.dMinSumm, 2);
            }

        }
        private void ReadIni()
        {
            if (!File.Exists(sIniFile))
            {
                return;
            }
            System.IO.TextReader iniTextReader = new StreamReader(sIniFile);
            string s = iniTextReader.ReadLine();
            while (s != null)
            {
                string sName;
                string sValue;
                int iPos = s.IndexOf("=", 0);
                if (iPos > -1)
                {
                    sName = s.Substring(0, iPos).Trim();
                    sValue = s.Substring(iPos + 1, s.Length - iPos - 1).Trim();
                    Parameter[] par = new Parameter[cmn.param.Length + 1];
                    cmn.param.CopyTo(par, 0);
                    cmn.param = par;
                    cmn.param[cmn.param.Length - 1].sName = sName;
                    cmn.param[cmn.param.Length - 1].sValue = sValue;
                }
                s = iniTextReader.ReadLine();
            }
            iniTextReader.Close();

        }
        /// <summary>
        /// A key that is present with an empty value returns "", not the default; only an absent
        /// key writes and returns the default.
        /// </summary>
        public string GetAddParameter(string sName, string sValue)
        {
            if (ExistsParameter(sName))
            {
                return GetParameter(sName);
            }
            SetParameter(sName, sValue);
            return sValue;
        }
        /// <summary>
        /// A present but non-numeric value reads as 0 through Str2Int.
        /// </summary>
        public int GetAddParameter(string sName, int iValue)
        {
            if (ExistsParameter(sName))
            {
                return GetIntParameter(sName);
            }
            SetParameter(sName, iValue);
            return iValue;
        }
        /// <summary>
        /// Values may use '.' as the decimal separator whatever the culture; see Str2Decimal.
        /// </summary>
        public decimal GetAddParameter(string sName, decimal dValue)
        {
            if (ExistsParameter(sName))
            {
                return GetDecimalParameter(sName);
            }
            SetParameter(sName, dValue);
            return dValue;
        }
        /// <summary>
        /// Only ДА, YES, Y or 1 read as true, with letters compared case-insensitively; any other
        /// present value reads as false.
        /// </summary>
        public bool GetAddParameter(string sName, bool bValue)
        {
            if (ExistsParameter(sName))
            {
                return GetBoolParameter(sName);
            }
            SetParameter(sName, bValue);
            return bValue;
        }

        /// <summary>
        /// Compares the trimmed names exactly, case-sensitively.
        /// </summary>
        internal bool ExistsParameter(string sName)
        {
            for (int i = 0; i < cmn.param.Length; i++)
            {
                if (cmn.param[i].sName == sName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds a key with an empty value, but only when the key is not yet known.
        /// </summary>
        internal void AddParameter(string sName)
        {
            if (!ExistsParameter(sName))
            {
                SetParameter(sName, "");
            }
        }
        public string GetParameter(string sName)
        {
            for (int i = 0; i < cmn.param.Length; i++)
            {
                if (cmn.param[i].sName == sName)
                {
                    return cmn.param[i].sValue;
                }
            }
            return "";
        }
        internal int GetIntParameter(string sName)
        {
            return (Str2Int(GetParameter(sName)));
        }
        internal decimal GetDecimalParameter(string sName)
        {
            return (Str2Decimal(GetParameter(sName)));
        }
        internal bool GetBoolParameter(string sName)
        {
            return (Str2Bool(GetParameter(sName)));
        }
        /// <summary>
        /// Updates the in-memory list and rewrites the ini. An absent file is first created empty.
        /// Every in-memory entry with the name gets the value, or a new entry is appended. The file
        /// is rewritten only when the value changed or the key was new. Each line whose trimmed key
        /// matches becomes "name = value", other lines are kept verbatim, and a missing key is
        /// appended at the end. No mutex guards the file here.
        /// </summary>
        internal void SetParameter(string sName, string sValue)
        {
            System.IO.TextReader iniTextReader;
            System.IO.TextWriter iniTextWriter;
            if (!File.Exists(sIniFile))
            {
                iniTextWriter = new StreamWriter(sIniFile, true);
                iniTextWriter.Close();
            }
            bool bFind = false;
            // Starts true so that a key missing from memory is written to the file; it turns false
            // only when an existing entry already holds the same value.
            bool bChange = true;
            for (int i = 0; i < cmn.param.Length; i++)
            {
                if (cmn.param[i].sName == sName)
                {
                    bFind = true;
                    if (cmn.param[i].sValue == sValue)
                    {
                        bChange = false;
                    }
                    else
                    {
                        cmn.param[i].sValue = sValue;
                    }
                }
            }

            if (!bFind)
            {
                Parameter[] param = new Parameter[cmn.param.Length + 1];
                cmn.param.CopyTo(param, 0);
                cmn.param = param;
                cmn.param[cmn.param.Length - 1].sName = sName;
                cmn.param[cmn.param.Length - 1].sValue = sValue;
            }

            if (bChange)
            {
                string[] sLines = new string[0];
                string s;
                iniTextReader = new StreamReader(sIniFile);
                while (true)
                {
                    s = iniTextReader.ReadLine();
                    if (s == null) break;
                    string[] sLines1 = new string[sLines.Length + 1];
                    sLines.CopyTo(sLines1, 0);
                    sLines = sLines1;
                    sLines[sLines.Length - 1] = s;

                }
                iniTextReader.Close();
                #region Find_In_File
                bFind = false;
                for (int i = 0; i < sLines.Length; i++)
                {
                    int iPos = sLines[i].IndexOf("=", 0);
                    if (iPos > -1)
                    {
                        string sName1 = sLines[i].Substring(0, iPos).Trim();
                        string sValue1 = sLines[i].Substring(iPos + 1, sLines[i].Length - iPos - 1).Trim();
                        if (sName1 == sName)
                        {
                            bFind = true;
                            sLines[i] = sName + " = " + sValue;
                        }
                    }
                }
                #endregion Find_In_File
                if (!bFind)
                {
                    string[] sLines1 = new string[sLines.Length + 1];
                    sLines.CopyTo(sLines1, 0);
                    sLines = sLines1;
                    sLines[sLines.Length - 1] = sName + " = " + sValue;
                }
                iniTextWriter = new StreamWriter(sIniFile);
                for (int i = 0; i < sLines.Length; i++)
                {
                    iniTextWriter.WriteLine(sLines[i]);
                }
                iniTextWriter.Close();
            }
        }
        internal void SetParameter(string sName, int iValue)
        {
            SetParameter(sName, Convert.ToString(iValue));
        }
        /// <summary>
        /// Convert.ToString uses the current culture, so under a comma culture 1.5 is written as
        /// "1,5". Str2Decimal reads that back correctly on the same machine.
        /// </summary>
        internal void SetParameter(string sName, decimal dValue)
        {
            SetParameter(sName, Convert.ToString(dValue));
        }
        /// <summary>
        /// Writes ДА or НЕТ through Bool2Str; Str2Bool reads both back.
        /// </summary>
        public void SetParameter(string sName, bool bValue)
        {
            SetParameter(sName, Bool2Str(bValue));
        }

        /// <summary>
        /// Masks every key=value line whose key looks like a password before the settings are
        /// copied into the log. The input is split on CRLF or LF and joined back with CRLF.
        /// </summary>
        internal string HideSecrets(string sText)
        {
            string[] sLines = sText.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < sLines.Length; i++)
            {
                sLines[i] = HideSecretLine(sLines[i]);
            }
            return string.Join("\r\n", sLines);
        }
        /// <summary>
        /// Upper-cases the key part and checks it for two Cyrillic stems; the second matches the
        /// email-password key spelled with ПРОЛЬ in Ini. "Пароль пользователя FTP = x" becomes
        /// "Пароль пользователя FTP = ***". Lines without '=' pass through unchanged.
        /// </summary>
        internal string HideSecretLine(string sLine)
        {
            if (sLine == null)
            {
                return null;
            }
            int iPos = sLine.IndexOf("=", 0);
            if (iPos > -1)
            {
                string sName = sLine.Substring(0, iPos).ToUpper();
                if (sName.Contains("ПАРОЛ") | sName.Contains("ПРОЛЬ"))
                {
                    return sLine.Substring(0, iPos + 1) + " ***";
                }
            }
            return sLine;
        }

        /// <summary>
        /// Starts the day's log. A log last written on an earlier day is moved to
        /// Log\&lt;yyyy-MM-dd&gt;.log and optionally uploaded or mailed, and a new log begins with
        /// the masked settings; a missing log also begins with them. Otherwise the settings at the
        /// top of today's log are compared line by line with the current ini, and any difference
        /// appends the new settings. Every path ends by writing the start line with the versions.
        /// </summary>
        private void IniLog()
        {
            bool bInit = false;
            if (File.Exists(sLogFile))
            {
                DateTime dt = File.GetLastWriteTime(sLogFile);
                if (dt.Date < DateTime.Now.Date)
                {
                    string sArchiveDir = sWorkDir + "Log";
                    if (!Directory.Exists(sArchiveDir))
                    {
                        Directory.CreateDirectory(sArchiveDir);
                    }
                    // The archive name uses the log's last-write date. The upload and mail calls
                    // receive that base path without an extension, and UploadLog adds ".log" and
                    // packs the file.
                    System.IO.File.Move(sLogFile, sArchiveDir + "\\" + Date2Str(dt) + ".log");
                    if (cmn.bSendLogFTP)
                    {
                        UploadLog(sArchiveDir + "\\" + Date2Str(dt), cmn.sOrganization + "/" + cmn.sBusinessUnit + "/" + cmn.sPOS + "/" + Date2Str(dt), ".log");
                    }
                    if (cmn.bSendLogMail)
                    {
                        mailer.SendLog(sArchiveDir + "\\" + Date2Str(dt));
                    }


                    bInit = true;
                }
            }
            else
            {
                bInit = true;
            }
            string s1 = "";
            System.IO.TextReader trInitFile;
            if (File.Exists(sIniFile))
            {
                trInitFile = new StreamReader(sIniFile); s1 = HideSecrets(trInitFile.ReadToEnd()); trInitFile.Close();
            }
            if (bInit)
            {
                // The mutex is held while the new log is created, so another process using the
                // same mutex name cannot interleave its writes with the header.
                cmn.mx.WaitOne();
                twrLog = new StreamWriter(sLogFile, true);
                twrLog.Write("Параметры настройки в " + sIniFile + ":" + NextLine() + s1 + NextNote());
                twrLog.Close();
                cmn.mx.ReleaseMutex();
            }
            else
            {
                trInitFile = new StreamReader(sIniFile);
                cmn.mx.WaitOne();
                System.IO.TextReader trLogFile = new StreamReader(sLogFile);
                // Skips the header line, iAddSpaces lines long, that precedes the settings dump in
                // a fresh log.
                for (int i = 0; i < iAddSpaces; i++)
                {
                    trLogFile.ReadLine();
                }
                bool bIsNotEquals = false;
                while (true)
                {
                    string sl = trLogFile.ReadLine();
                    string si = trInitFile.ReadLine();
                    // Stops at whichever file ends first and compares each ini line, in masked
                    // form, with the logged line.
                    if (sl == null | si == null) break;
                    if (sl != HideSecretLine(si)) bIsNotEquals = true;
                }
                trInitFile.Close(); trLogFile.Close();
                cmn.mx.ReleaseMutex();
                if (bIsNotEquals)
                {
                    WriteLog("Параметры настройки в " + sIniFile + " изменены:" + NextLine() + s1);
                }
            }
            string sLog = Now() + " Начало работы SylaRia в." + cmn.ver.sVersion;
            if (cmn.ver.sTermVersion != null)
            {
                sLog = sLog + ", LoyTerm.exe в." + cmn.ver.sTermVersion;
            }
            WriteLog(sLog);
        }

        #endregion
        /// <summary>
        /// The period is given in seconds and the timer needs milliseconds, so 300 becomes 300000.
        /// The thread ends after enabling the timer, and ticks then call mailer.CheckEmail on pool
        /// threads.
        /// </summary>
        private void MailStart()
        {
            tmrMail = new System.Timers.Timer();
            tmrMail.Elapsed += new System.Timers.ElapsedEventHandler(tmrMail_Tick);
            tmrMail.Interval = cmn.iEmailCheckPeriod * 1000;
            tmrMail.Enabled = true;
        }
        private void tmrMail_Tick(Object sender, System.EventArgs e)
        {
            mailer.CheckEmail();
        }
        /// <summary>
        /// Hours and minutes become milliseconds: 1 hour gives 3600000 and 1 minute gives 60000.
        /// The update check and the queue flush also each run once immediately on this thread, in
        /// that order. An update tick that arrives while the first Update is still running is
        /// skipped by bUpdateProcess.
        /// </summary>
        private void QueueStart()
        {
            tmrUpdate = new System.Timers.Timer();
            tmrUpdate.Elapsed += new System.Timers.ElapsedEventHandler(tmrUpdate_Tick);
            tmrUpdate.Interval = (int)(cmn.dUpdateHours * 60 * 60 * 1000);
            tmrUpdate.Enabled = true;
            Update();
            tmrQueue = new System.Timers.Timer();
            tmrQueue.Elapsed += new System.Timers.ElapsedEventHandler(tmrQueue_Tick);
            tmrQueue.Interval = (int)(cmn.dQueueMinuts * 60 * 1000);
            tmrQueue.Enabled = true;
            lctQueue.SendQueue();
        }

        private void tmrUpdate_Tick(Object sender, System.EventArgs e)
        {
            Update();
        }

        private void tmrQueue_Tick(Object sender, System.EventArgs e)
        {
            lctQueue.SendQueue();
        }

        /// <summary>
        /// Performs one update pass. It reports the versions and probes the FTP root, where a
        /// failure is only logged. It then stages newer units and launches the updater if a staged
        /// library or terminal is waiting. Any exception ends the pass silently, and the flag is
        /// cleared afterwards. The updater executable name is a relative path, so it is copied to
        /// and started from the process's current directory, not from sWorkDir.
        /// </summary>
        internal void Update()
        {
            if (bUpdateProcess)
            {
                return;
            }
            bUpdateProcess = true;
            SendVersion();
            try
            {
                FtpWebRequest request =
                    (FtpWebRequest)WebRequest.Create(cmn.sFTP);
                // The default proxy, if there is one, gets the process's default credentials; a
                // configured proxy replaces it.
                if (request.Proxy != null)
                {
                    request.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                }
                if (cmn.bUseProxy)
                {
                    WebProxy myProxy = new WebProxy(cmn.sHttpProxy, cmn.iHttpPort);
                    myProxy.Credentials = new NetworkCredential(cmn.sProxyUser, cmn.sProxyPassword, cmn.sProxyDomain);
                    request.Proxy = myProxy;
                }

                request.Credentials = new NetworkCredential(cmn.sFTPUser, cmn.sFTPPassword);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.UsePassive = true;
                try
                {
                    // This is only a connectivity probe: the listing is discarded, and the checks
                    // below run even when it fails.
                    request.GetResponse().Close();
                }
                catch
                {
                    lctQueue.WriteLog(Now() + " Ресурс обновления " + cmn.sFTP + " недоступен");
                }

                CheckUpdate(sDll, "dll");
                if (cmn.ver.sTermVersion != null)
                {
                    CheckUpdate(sTerm, "exe");
                }
                CheckUpdate(sUpd, "exe");
                string sSylaRiaUpdName = "LoyUpd.exe";
                // A freshly staged updater is moved out of the Update folder before launch; copy
                // failures, such as the file being in use, are ignored.
                if (!bUpdaterStarted)
                {
                    if (File.Exists(sUpdateDir + "\\" + sSylaRiaUpdName))
                    {
                        try
                        {
                            File.Copy(sUpdateDir + "\\" + sSylaRiaUpdName, sSylaRiaUpdName, true);
                            File.Delete(sUpdateDir + "\\" + sSylaRiaUpdName);
                        }
                        catch
                        {
                        }
                    }
                    if (File.Exists(sSylaRiaUpdName))
                    {
                        if (File.Exists(sUpdateDir + "\\" + sDll + ".dll") |
                            File.Exists(sUpdateDir + "\\" + sTerm + ".exe"))
                        {
                            bUpdaterStarted = true;
                            System.Diagnostics.Process.Start(sSylaRiaUpdName);
                        }
                    }
                }
            }
            catch
            {
            }
            bUpdateProcess = false;
        }
        private string GetDocVersion(string sFile)
        {
            string sVer = "0.0.0.0";
            if (File.Exists(sFile))
            {
                System.IO.TextReader trFile = new StreamReader(sFile);
                sVer = trFile.ReadLine();
                trFile.Close();
                if (sVer == string.Empty | sVer == null)
                {
                    sVer = "0.0.0.0";
                }
            }
            return sVer;
        }
        /// <summary>
        /// Hashes the whole file with MD5 and renders the digest as 32 lowercase hex characters,
        /// two per byte. CheckUpdate compares two such strings to decide whether a bins file
        /// changed.
        /// </summary>
        public string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Stages one unit. The .inf downloaded into Update\New holds the new version on its first
        /// line. If Update already holds the same .inf and the unit file, the update counts as
        /// staged and only bUpdated is set. Otherwise the new version is compared with the running
        /// one. A newer version triggers the .gz download, unpacks it into Update and moves the
        /// .inf there.
        /// </summary>
        private void CheckUpdate(string sUnit, string sExt)
        {
            if (!Download(sUnit, "inf"))
            {
                return;
            }
            System.IO.TextReader trFile = new StreamReader(sNewDir + "\\" + sUnit + ".inf");
            string sNewVer = trFile.ReadLine();
            trFile.Close();
            string sOldFile = sUpdateDir + "\\" + sUnit + ".inf";
            string sOldVer = "";
            if (File.Exists(sOldFile))
            {
                trFile = new StreamReader(sOldFile);
                sOldVer = trFile.ReadLine();
                trFile.Close();
                if ((sNewVer == sOldVer) &&
                    File.Exists(sUpdateDir + "\\" + sUnit + "." + sExt))
                {
                    bUpdated = true;
                    return;
                }
            }

            // The library and loyconwin compare against cmn.ver.sVersion, and the terminal is
            // skipped when its version is empty. For any other unit, such as the updater, sOldVer
            // stays at the staged .inf's version or "", which parses as 0.0.0.0.
            if (sUnit.ToLower() == sDll.ToLower())
            {
                sOldVer = cmn.ver.sVersion;
            }
            else if (sUnit.ToLower() == sTerm.ToLower())
            {
                sOldVer = cmn.ver.sTermVersion;
                if (sOldVer == string.Empty)
                {
                    return;
                }
            }
            else if (sUnit.ToLower() == "loyconwin")
            {
                sOldVer = cmn.ver.sVersion;
            }
            stVersion newver, oldver;
            newver = Str2Ver(sNewVer);
            oldver = Str2Ver(sOldVer);
            if (CompareVersions(newver, oldver))
            {
                if (Download(sUnit, sExt, true))
                {
                    File.Copy(sNewDir + "\\" + sUnit + ".inf", sUpdateDir + "\\" + sUnit + ".inf", true);
                    File.Delete(sNewDir + "\\" + sUnit + ".inf");
                    // loyconwin is swapped into the current directory at once with File.Replace,
                    // which keeps the previous file as loyconwin.bak, and the staged copies are
                    // then removed.
                    if (sUnit.ToLower() == "loyconwin")
                    {
                        File.Replace(sUpdateDir + "\\" + sUnit + ".dll", sUnit + ".dll", sUnit + ".bak", true);
                        File.Delete(sUpdateDir + "\\" + sUnit + ".dll");
                        File.Delete(sUpdateDir + "\\" + sUnit + ".inf");
                        lctQueue.WriteLog(Now() + " Загружено обновление " + sUnit + "." + sExt + " в. " + sNewVer);
                    }
                    else if (sUnit.ToLower() == sBinFile.ToLower())
                    {
                        if (GetMD5HashFromFile(sUpdateDir + "\\" + sUnit + ".ini") != GetMD5HashFromFile(sUnit + ".ini"))
                        {
                            File.Replace(sUpdateDir + "\\" + sUnit + ".ini", sUnit + ".ini", sUnit + ".bak", true);
                            lctQueue.WriteLog(Now() + " Загружено обновление " + sUnit + "." + sExt);
                        }
                        File.Delete(sUpdateDir + "\\" + sUnit + ".ini");
                        File.Delete(sUpdateDir + "\\" + sUnit + ".inf");
                    }
                    else
                    {
                        lctQueue.WriteLog(Now() + " Загружено обновление " + sUnit + "." + sExt + " в. " + sNewVer);
                    }

                    bUpdated = true;
                }
            }
        }

        /// <summary>
        /// Posts the register identifiers, versions, URLs and FTP login as a form, with the values
        /// concatenated as they are. The response is closed unread and every failure is ignored.
        /// Encoding.ASCII turns any non-ASCII character into '?'.
        /// </summary>
        private void SendVersion()
        {
            WebRequest myReq = WebRequest.Create("http://svn.example/disk/pos/reg.php");
            myReq.Timeout = 20000;
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            myReq.Credentials = System.Net.CredentialCache.DefaultCredentials;
            string sPostData = "submit=true";
            sPostData = sPostData + "&partner=" + cmn.sOrganization;
            sPostData = sPostData + "&tt=" + cmn.sBusinessUnit;
            sPostData = sPostData + "&pos=" + cmn.sPOS;
            sPostData = sPostData + "&loyterm=" + cmn.ver.sTermVersion;
            sPostData = sPostData + "&sylaria=" + cmn.ver.sVersion;
            sPostData += "&upgrade1=none";
            sPostData = sPostData + "&url=" + cmn.sURL;
            sPostData = sPostData + "&ftp=" + cmn.sFTP;
            sPostData = sPostData + "&loginftp=" + cmn.sFTPUser;
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(sPostData);
            myReq.ContentLength = bytes.Length;
            System.IO.Stream os;
            try
            {
                os = myReq.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);
                os.Close();
                try
                {
                    WebResponse webResponse = myReq.GetResponse();
                    Stream responseStream = webResponse.GetResponseStream();
                    webResponse.Close();
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        private bool CompareVersions(stVersion newVer, stVersion oldVer)
        {
            if (newVer.Major > oldVer.Major)
            {
                return true;
            }
            if (newVer.Major < oldVer.Major)
            {
                return false;
            }
            if (newVer.Minor > oldVer.Minor)
            {
                return true;
            }
            if (newVer.Minor < oldVer.Minor)
            {
                return false;
            }
            if (newVer.Release > oldVer.Release)
            {
                return true;
            }
            if (newVer.Release < oldVer.Release)
            {
                return false;
            }
            if (newVer.Build > oldVer.Build)
            {
                return true;
            }
            return false;
        }

        private stVersion Str2Ver(string sVer)
        {
            stVersion ver;
            ver = new stVersion();
            if (sVer.Length < 7)
            {
                return ver;
            }
            int iPos = sVer.IndexOf(".", 0);
            if (iPos > -1)
            {
                ver.Major = Convert.ToInt32(sVer.Substring(0, iPos));
                sVer = sVer.Remove(0, iPos + 1);

                iPos = sVer.IndexOf(".", 0);
                if (iPos > -1)
                {
                    ver.Minor = Convert.ToInt32(sVer.Substring(0, iPos));
                    sVer = sVer.Remove(0, iPos + 1);

                    iPos = sVer.IndexOf(".", 0);
                    if (iPos > -1)
                    {
                        ver.Release = Convert.ToInt32(sVer.Substring(0, iPos));
                        sVer = sVer.Remove(0, iPos + 1);
                        ver.Build = Convert.ToInt32(sVer);
                    }
                }
            }
            return ver;
        }

        private bool Download(string sUnit, string sExt)
        {
            return Download(sUnit, sExt, false);
        }
        /// <summary>
        /// Fetches &lt;unit&gt;.&lt;ext&gt;, or &lt;unit&gt;.gz when decompressing, from the
        /// SylaRia folder on the FTP root, below sBankFolder when one is set. The response is
        /// collected in memory one byte at a time, each byte reallocating the array, and then
        /// written to Update\New. With decompression, the .gz is unpacked to
        /// Update\&lt;unit&gt;.&lt;ext&gt; and deleted. Any exception returns false. For example,
        /// ("SylaRia", "dll", true) fetches SylaRia.gz and produces Update\SylaRia.dll.
        /// </summary>
        private bool Download(string sUnit, string sExt, bool bDecompress)
        {
            string sf = sUnit + "." + sExt;
            if (bDecompress)
            {
                sf = sUnit + ".gz";
            }
            if (!Directory.Exists(sUpdateDir))
            {
                Directory.CreateDirectory(sUpdateDir);
            }
            if (!Directory.Exists(sNewDir))
            {
                Directory.CreateDirectory(sNewDir);
            }
            FtpWebRequest request;
            if (cmn.sBankFolder == null | cmn.sBankFolder == string.Empty)
            {
                request = (FtpWebRequest)WebRequest.Create(cmn.sFTP + "/SylaRia/" + sf);
            }
            else
            {
                request = (FtpWebRequest)WebRequest.Create(cmn.sFTP + "/" + cmn.sBankFolder + "/SylaRia/" + sf);
            }

            if (cmn.bUseProxy)
            {
                WebProxy myProxy = new WebProxy(cmn.sHttpProxy, cmn.iHttpPort);
                myProxy.Credentials = new NetworkCredential(cmn.sProxyUser, cmn.sProxyPassword, cmn.sProxyDomain);
                request.Proxy = myProxy;
            }
            request.Credentials = new NetworkCredential(cmn.sFTPUser, cmn.sFTPPassword);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.UsePassive = true;
            try
            {
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                System.IO.Stream resStream = response.GetResponseStream();
                byte[] fileData = new byte[0];
                int s1;
                while ((s1 = resStream.ReadByte()) != -1)
                {
                    byte[] fileData1 = new byte[fileData.Length + 1];
                    fileData.CopyTo(fileData1, 0);
                    fileData = fileData1;
                    fileData[fileData.Length - 1] = (byte)s1;
                }
                resStream.Close();
                response.Close();
                string sNewFile = sNewDir + "\\" + sf;
                FileStream fs = new FileStream(sNewFile, FileMode.Create);
                fs.Write(fileData, 0, fileData.Length);
                fs.Close();
                if (bDecompress)
                {
                    fs = new FileStream(sNewFile, FileMode.Open);
                    GZipStream zipStream = new GZipStream(fs, CompressionMode.Decompress);
                    // Decompresses in chunks whose size is the compressed file's length, writing
                    // each chunk until Read returns 0.
                    fileData = new byte[fs.Length];
                    string sOldFile = sUpdateDir + "\\" + sUnit + "." + sExt;
                    FileStream fsUnzip = new FileStream(sOldFile, FileMode.Create);
                    while ((s1 = zipStream.Read(fileData, 0, fileData.Length)) > 0)
                    {
                        fsUnzip.Write(fileData, 0, s1);
                    }
                    zipStream.Close();
                    fs.Close();
                    fsUnzip.Close();
                    File.Delete(sNewFile);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads &lt;sFile&gt;&lt;sExt&gt; whole and writes a gzip copy beside it as
        /// &lt;sFile&gt;.gz, so base "Log\day" with ".log" gives "Log\day.gz". leaveOpen keeps fs2
        /// open after the gzip stream closes, so fs2 is closed separately.
        /// </summary>
        internal string PackFileGz(string sFile, string sExt)
        {

            FileStream fs1 = new FileStream(sFile + sExt, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] b = new byte[fs1.Length];
            fs1.Read(b, 0, b.Length);
            fs1.Close();
            string sGzFile = sFile + ".gz";
            FileStream fs2 = new FileStream(sGzFile, FileMode.Create);
            GZipStream zipStream = new GZipStream(fs2, CompressionMode.Compress, true);
            zipStream.Write(b, 0, b.Length);
            zipStream.Close();
            fs2.Close();
            return sGzFile;

        }

        /// <summary>
        /// Uploads to &lt;FTP&gt;/SylaRia/Logs/&lt;sCurrentIP&gt;/&lt;sFtpFile&gt;&lt;ext&gt;.
        /// Files other than .ver are packed to .gz first, and the packed copy is deleted
        /// afterwards; for .ver, the file deleted is the original. The local delete happens whether
        /// or not the upload succeeded, and any exception ends the method silently.
        /// </summary>
        private void UploadLog(string sFile, string sFtpFile, string sExt)
        {
            try
            {
            if (sExt != ".ver")
            {
                sFile = PackFileGz(sFile, sExt);
                sExt = ".gz";
            }
            else
            {
                sFile = sFile + sExt;
            }
            FtpWebRequest request =
                (FtpWebRequest)WebRequest.Create(
                    cmn.sFTP + "/SylaRia/Logs/" +
                    cmn.sCurrentIP + "/" + sFtpFile + sExt);
            request.Credentials = new NetworkCredential(cmn.sFTPUser, cmn.sFTPPassword);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.UsePassive = true;

            System.IO.FileStream fileStream = File.OpenRead(sFile);
            byte[] fileContents = new byte[fileStream.Length];
            fileStream.Read(fileContents, 0, fileContents.Length);
            fileStream.Close();
            try
            {
                System.IO.Stream requestStream = request.GetRequestStream();
                requestStream.Write(fileContents, 0, fileContents.Length);
                requestStream.Close();

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
            }
            catch
            {
            }
            File.Delete(sFile);
            }
            catch
            {
            }
        }

        internal string NextLine()
        {
            return AddSpaces(1);
        }
        internal string NextNote()
        {
            return AddSpaces(2);
        }
        internal string NextPart()
        {
            return AddSpaces(3);
        }


        /// <summary>
        /// With iAddSpaces at 1, NextLine, NextNote and NextPart yield one, two and three CRLFs;
        /// raising iAddSpaces scales them all.
        /// </summary>
        internal string AddSpaces(int i)
        {
            return AddLines(iAddSpaces * i);
        }
        /// <summary>
        /// A zero or negative count gives an empty string.
        /// </summary>
        internal string AddLines(int iLines)
        {
            string sRet = "";
            for (int i = 0; i < iLines; i++)
            {
                sRet = sRet + "\r\n";
            }
            return sRet;
        }
        internal string GetShift(int iTab)
        {
            return GetShift(iTab, true);
        }
        internal string GetShift(int iTab, bool bToDo)
        {
            return GetShift(iTab, 1, bToDo);
        }
        /// <summary>
        /// Produces line breaks followed by tabs, so GetShift(2) gives one CRLF followed by two
        /// tabs. With bToDo false it returns an empty string.
        /// </summary>
        internal string GetShift(int iTab, int iLines, bool bToDo)
        {
            if (!bToDo)
            {
                return "";
            }
            string sTemp = "";
            for (int i = 0; i < iLines; i++)
            {
                sTemp = sTemp + "\r\n";
            }
            for (int i = 0; i < iTab; i++)
            {
                sTemp = sTemp + "\t";
            }
            return sTemp;
        }
        /// <summary>
        /// Reads fixed positions: year at 0, month at 5, day at 8, hour at 11, minute at 14, second
        /// at 17, and an optional two-digit field at 20 taken as milliseconds. The separators in
        /// between are not checked. A 19-character string fails the first attempt at position 20
        /// and is parsed by the second. If both attempts fail, the result is DateTime(0), which is
        /// DateTime.MinValue.
        /// </summary>
        internal DateTime Str2DateTime(string str)
        {
            try
            {
                return (new DateTime(
                    Convert.ToInt32(str.Substring(0, 4)),
                    Convert.ToInt32(str.Substring(5, 2)),
                    Convert.ToInt32(str.Substring(8, 2)),
                    Convert.ToInt32(str.Substring(11, 2)),
                    Convert.ToInt32(str.Substring(14, 2)),
                    Convert.ToInt32(str.Substring(17, 2)),
                    Convert.ToInt32(str.Substring(20, 2))));
            }
            catch
            {
                try
                {
                    return (new DateTime(
                    Convert.ToInt32(str.Substring(0, 4)),
                    Convert.ToInt32(str.Substring(5, 2)),
                    Convert.ToInt32(str.Substring(8, 2)),
                    Convert.ToInt32(str.Substring(11, 2)),
                    Convert.ToInt32(str.Substring(14, 2)),
                    Convert.ToInt32(str.Substring(17, 2))));
                }
                catch
                {

                    return (new DateTime(0));
                }
            }
        }

        /// <summary>
        /// Log timestamp in day.month.year hour:minute:second order, with each part zero-padded to
        /// two digits except the year.
        /// </summary>
        internal string Now()
        {
            return DateTime2StrLog(DateTime.Now);
        }
        internal string NowTime()
        {
            return Time2Str(DateTime.Now);
        }
        /// <summary>
        /// Builds the sortable form yyyy-MM-ddTHH:mm:ss by hand; the year is not padded.
        /// </summary>
        internal string DateTime2Str(DateTime dt)
        {
            return Date2Str(dt) + "T" + Convert.ToString(dt.Hour).PadLeft(2, '0') + ":" + Convert.ToString(dt.Minute).PadLeft(2, '0') + ":" + Convert.ToString(dt.Second).PadLeft(2, '0');
        }
        /// <summary>
        /// Besides date strings, this also names the archived logs in IniLog.
        /// </summary>
        internal string Date2Str(DateTime dt)
        {
            return Convert.ToString(dt.Year) + "-" + Convert.ToString(dt.Month).PadLeft(2, '0') + "-" + Convert.ToString(dt.Day).PadLeft(2, '0');
        }
        internal string Time2Str(DateTime dt)
        {
            return Convert.ToString(dt.Hour).PadLeft(2, '0') + ":" + Convert.ToString(dt.Minute).PadLeft(2, '0') + ":" + Convert.ToString(dt.Second).PadLeft(2, '0');
        }
        internal string DateTime2StrLog(DateTime dt)
        {
            return Convert.ToString(dt.Day).PadLeft(2, '0') + "." + Convert.ToString(dt.Month).PadLeft(2, '0') + "." + Convert.ToString(dt.Year) + " " + Convert.ToString(dt.Hour).PadLeft(2, '0') + ":" + Convert.ToString(dt.Minute).PadLeft(2, '0') + ":" + Convert.ToString(dt.Second).PadLeft(2, '0');
        }




        /// <summary>
        /// Invalid text gives 0, and Convert.ToInt32 also returns 0 for a null string.
        /// </summary>
        internal int Str2Int(string str)
        {
            try
            {
                return Convert.ToInt32(str);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Turns '.' into the current decimal separator first, so "1.5" parses under a comma
        /// culture. Convert.ToDecimal allows group separators, so under a '.' culture "1,5" parses
        /// as 15. Unparseable text gives 0.
        /// </summary>
        public decimal Str2Decimal(string str)
        {
            try
            {
                string sSep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                return Convert.ToDecimal(str.Replace(".", sSep));
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Renders the number with the current culture, then swaps its separator for '.', so 12,5
        /// under a comma culture becomes "12.5".
        /// </summary>
        internal string Decimal2StrPoint(decimal d)
        {
            string s = Convert.ToString(d);
            string sSep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            return s.Replace(sSep, ".");

        }
        /// <summary>
        /// Truncates rather than rounds to p decimals. "12.3456" with p = 2 finds '.' at index 2
        /// and keeps 5 characters, giving "12.34". With p = 0 the point stays, giving "12.". The
        /// double round-trip keeps at most 15 significant digits.
        /// </summary>
        internal string Decimal2StrPoint(decimal d, int p)
        {
            string s = Convert.ToString((decimal)((double)d * 1));
            string sSep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            s = s.Replace(sSep, ".");
            int i = s.IndexOf(".", 0);
            if (i != -1)
            {
                if (i + p + 1 < s.Length)
                {
                    s = s.Substring(0, i + p + 1);
                }
            }
            return s;

        }
        /// <summary>
        /// Compares against the Cyrillic and Latin words after ToUpper; "1" is compared as is.
        /// </summary>
        internal bool Str2Bool(string str)
        {
            if (str.ToUpper() == "ДА" | str.ToUpper() == "YES" | str.ToUpper() == "Y" | str == "1")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Produces the two words Str2Bool recognizes, so booleans written to the ini read back
        /// unchanged.
        /// </summary>
        internal string Bool2Str(bool bValue)
        {
            string sReturn = "НЕТ";
            if (bValue)
            {
                sReturn = "ДА";
            }
            return sReturn;
        }
        internal void WriteLog(string sText)
        {
            WriteLog(sText, 2);
        }
        /// <summary>
        /// Appends the text plus iAddSpaces × iSpaces CRLFs under the machine-wide mutex, opening
        /// and closing the file each time. The finally block releases the mutex even if the write
        /// throws, and the exception then reaches the caller. WriteLog(text) uses 2 spacing units.
        /// </summary>
        internal void WriteLog(string sText, int iSpaces)
        {
            cmn.mx.WaitOne();
            try
            {
                twrLog = new StreamWriter(sLogFile, true);
                twrLog.Write(sText + AddLines(iAddSpaces * iSpaces));
                twrLog.Close();
            }
            finally
            {
                cmn.mx.ReleaseMutex();
            }
        }

		
	}
}
