// Stand-in for the phone: reads one command a line and prints each screen (see README).
using System;
using System.Text;

namespace Phone
{
    static class Program
    {
        static int Main()
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            Console.InputEncoding = new UTF8Encoding(false);
            var phone = new PhoneSession();
            try
            {
                Console.Write(phone.Start());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (!phone.QuestionPending && line.Trim() == "quit") break;
                    Console.Write(phone.Send(line));
                }
                return 0;
            }
            catch (AppCrashException crash)
            {
                Console.WriteLine("CRASH: " + crash.InnerException);
                return 1;
            }
        }
    }
}
