// Stand-in for the online sign-in service that Revit2GFCLogin.LoginUtil calls (see README).
// Usage: SignInServer.exe [port] [accounts file]; the defaults are 8765, the port that
// plugin/LoginConfig.xml names, and accounts.xml beside the program.
using System;
using System.IO;

namespace SignInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string accountsPath = args.Length > 1 ? args[1]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.xml");
            var service = new Service(accountsPath);
            service.Start(port);
            Console.WriteLine("Sign-in stand-in listening on http://127.0.0.1:" + port + "/ with " + accountsPath + " (Enter or Ctrl+C stops it)");
            if (Console.ReadLine() == null)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            service.Stop();
        }
    }
}
