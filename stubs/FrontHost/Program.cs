// Stand-in of the front's program start: loads one plug-in and takes the typed commands from stdin.
using System;

namespace FrontHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string plugin = null, configs = null, logs = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--plugin": plugin = args[i + 1]; break;
                    case "--configs": configs = args[i + 1]; break;
                    case "--logs": logs = args[i + 1]; break;
                }
            }

            if (plugin == null || configs == null)
            {
                Console.Error.WriteLine("usage: FrontHost --plugin PATH --configs DIR [--logs DIR]");
                return 2;
            }

            var front = new Front(configs, Console.Out, logs);
            front.Load(plugin);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                front.Execute(line);
                if (line.Trim() == "quit")
                    Environment.Exit(0);
            }

            front.Unload();
            Environment.Exit(0);
            return 0;
        }
    }
}
