// Console start of the platform server stand-in (see StandInServer.cs):
//   dotnet run --project stubs/PlatformServer -- PORT [--dlc FOLDER]
// While it runs, a line "mail USER_ID ITEM AMOUNT [MESSAGE]" on standard input puts an admin mail item in
// that user's mailbox (USER_ID is the user's game id), and "calendar GAME TYPE HOURS" puts a calendar item of that
// type ("event", "weekendBonus") for that game (Splash, Starlight, Flutter, CatCafe) in the settings from now on;
// "stop" drops off the network as a lost server does, and "start" answers again with the state it kept.
using System;
using System.Threading;

namespace PlatformServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: PlatformServer PORT [--dlc FOLDER]");
                return 1;
            }
            int dlc = Array.IndexOf(args, "--dlc");
            var server = new StandInServer(port, dlc > 0 && dlc + 1 < args.Length ? args[dlc + 1] : null);
            server.Start();
            Console.WriteLine("Platform server stand-in listening on " + server.Url);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 5, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 4 && words[0] == "mail")
                {
                    try
                    {
                        int id = server.PutMail(long.Parse(words[1]), words[2], int.Parse(words[3]), words.Length > 4 ? words[4] : "");
                        Console.WriteLine("mail item " + id + " put in the mailbox of user " + words[1]);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("mail not put: " + e.Message);
                    }
                }
                else if (line.Trim() == "stop")
                {
                    server.Stop();
                    Console.WriteLine("stopped: off the network");
                }
                else if (line.Trim() == "start")
                {
                    server.Start();
                    Console.WriteLine("listening again on " + server.Url);
                }
                else if (words.Length >= 4 && words[0] == "calendar")
                {
                    try
                    {
                        string id = server.PutCalendarItem(words[1], words[2], double.Parse(words[3]));
                        Console.WriteLine("calendar item " + id + " (" + words[2] + ") put for " + words[1]);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("calendar item not put: " + e.Message);
                    }
                }
                else if (words.Length > 0)
                {
                    Console.WriteLine("commands: mail USER_ID ITEM AMOUNT [MESSAGE] | calendar GAME TYPE HOURS | stop | start");
                }
            }
            // Standard input closed (for instance when started in the background): keep serving.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
