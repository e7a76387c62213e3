// A cash register's part of one purchase through SylaRia.SylaRia: balance, maximum write-off,
// completion, points and slip.
// Usage: PosSale.exe WORKDIR CARD CHEQUE SUM WRITEOFF
using System;
using System.Globalization;

namespace PosSale
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("Usage: PosSale.exe WORKDIR CARD CHEQUE SUM WRITEOFF");
                return 2;
            }
            string card = args[1], cheque = args[2];
            decimal sum = decimal.Parse(args[3], CultureInfo.InvariantCulture);
            decimal writeoff = decimal.Parse(args[4], CultureInfo.InvariantCulture);
            SylaRia.SylaRia lc = new SylaRia.SylaRia();
            int init = lc.Initialize(args[0]);
            Console.WriteLine("Initialize: " + init);
            if (init != 0)
            {
                return 1;
            }
            try
            {
                Console.WriteLine("Balance: " + lc.GetBalance(card) + " (" + lc.GetMessage() + ")");
                decimal max = lc.GetMaxDiscount(card, cheque, sum);
                Console.WriteLine("Max write-off: " + max + " (" + lc.GetMessage() + ")");
                if (max < 0)
                {
                    return 1;
                }
                decimal done = lc.Cheque(Math.Min(writeoff, max));
                Console.WriteLine("Written off: " + done);
                Console.WriteLine("Accrued: " + lc.GetPoints());
                Console.WriteLine("Transaction: " + lc.GetTransactionID() + ", online: " + lc.GetOnline());
                Console.WriteLine("Message: " + lc.GetMessage());
                Console.WriteLine("Slip:\n" + lc.GetPrint());
                return done < 0 ? 1 : 0;
            }
            finally
            {
                lc.Close();
            }
        }
    }
}
