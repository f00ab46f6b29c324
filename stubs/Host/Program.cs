// Stand-in for the host program: starts the mod in the stand-in game and feeds it the commands read
// from standard input, one a line, until the input ends.
using System;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            var runner = new Runner(Console.Out);
            runner.Start();
            string line;
            while ((line = Console.ReadLine()) != null) runner.Execute(line);
            runner.Stop();
        }
    }
}
