// Stand-in for the maker's back-end: starts every server and reads the admin console's commands from standard input.
using System;
using System.Threading;

namespace BackEnd
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerHost.Start(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
            Console.CancelKeyPress += (s, e) => ServerHost.Stop();
            Console.WriteLine("Type help for the admin commands, quit to stop.");
            string sLine;
            while ((sLine = Console.ReadLine()) != null)
            {
                if (sLine.Trim() == "quit" || sLine.Trim() == "exit")
                {
                    ServerHost.Stop();
                    return;
                }
                if (sLine.Trim().Length > 0)
                    Console.WriteLine(ServerHost.Execute(sLine));
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
