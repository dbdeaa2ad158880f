// The stand-in game's start: `dotnet run --project stubs/Host -- FILE` from the game folder, with
// one command a line in FILE (or on standard input without one).
using System;
using System.IO;

namespace Host {
    public class Program {
        public static void Main(string[] args) {
            Runner game = new Runner(Directory.GetCurrentDirectory());
            System.IO.TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            for (string line = input.ReadLine(); line != null; line = input.ReadLine()) {
                game.run(line);
            }
        }
    }
}
