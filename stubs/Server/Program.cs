using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string settingsPath = args.Length > 1 ? args[1] : null;
            QuestionServer server = new QuestionServer(settingsPath);
            server.Start(port);
            Console.WriteLine("Question server stand-in listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
