// Stand-in for the phone (program): starts the app as Android does and lets a person use it from a terminal,
// one command a line, printing the screen after each. See Phone for the commands.
using System;

namespace Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            string data = "device-data", db = null;
            bool offline = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = args[++i]; break;
                    case "--db": db = args[++i]; break;
                    case "--offline": offline = true; break;
                    default:
                        Console.Error.WriteLine("usage: Device [--data DIR] [--db FILE] [--offline]");
                        return 2;
                }
            }

            if (db != null && !System.IO.File.Exists(db))
            {
                Console.Error.WriteLine("no database file " + db);
                return 2;
            }

            var phone = new Phone();
            Console.WriteLine(phone.Start(data, db, offline));
            string line;
            while (!phone.Crashed && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "")
                    continue;
                if (line.Trim() == "quit")
                    break;
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                Console.WriteLine(phone.Send(line));
            }
            phone.Stop();
            return phone.Crashed ? 1 : 0;
        }
    }
}
