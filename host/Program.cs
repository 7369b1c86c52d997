using System;
using System.IO;

namespace Host
{
    /// <summary>The start: `Host [--data DIR] [SCRIPT]` boots the game, then reads commands from SCRIPT or standard input.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = "data";
            string script = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else script = args[i];
            }

            using (var game = Bootstrap.Start(data))
            {
                var input = script != null ? File.OpenText(script) : Console.In;
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#")) continue;
                    Console.WriteLine("> " + line.Trim());
                    var output = game.Commands.Execute(line);
                    if (output.Length > 0) Console.WriteLine(output);
                    if (game.Commands.Quit) break;
                }
            }
            return 0;
        }
    }
}
