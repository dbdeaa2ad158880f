using System;
using System.IO;
using Host;
using Xunit;

// The tests share the game's static state, so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// One game in the stand-in game, with the repository as its game folder, played through its
    /// commands. A command that the game refuses, or that throws in the add-on, fails the test.
    /// </summary>
    public class Play {
        public Runner game;
        public string title;
        StringWriter output = new StringWriter();

        public Play(string title, string save = null) {
            this.title = title;
            Console.SetOut(output);
            game = new Runner(root());
            global::SellingSpace.SellingSpace.displayingResults = false;
            global::SellingSpace.SellingSpace.displayingStatus = false;
            global::SellingSpace.SellingSpace.random = new Random(7);
            Directory.CreateDirectory(Path.GetDirectoryName(savePath(title)));
            File.Delete(savePath(title));
            if (save != null) File.WriteAllText(savePath(title), save);
            run("game " + title);
        }

        static string root() {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "GameData"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string savePath(string title) {
            string plugin = Path.GetDirectoryName(typeof(global::SellingSpace.SellingSpace).Assembly.Location);
            return Path.Combine(plugin, "PluginData", "SellingSpace", title);
        }

        // A delivery system, as the save holds it.
        public static string lane(string name, int cost, double cargo, int body, bool landing) {
            return "deliverySystem=" + name + "\ncost=" + cost + "\nprice=1\ncargo=" + cargo + "\ntarget=" + body + "\nlanding=" + landing + "\n";
        }

        public string saved {
            get { return File.ReadAllText(savePath(title)); }
        }

        public string screen {
            get { return game.screen; }
        }

        public string log {
            get { return output.ToString(); }
        }

        public Play run(params string[] lines) {
            foreach (string line in lines) {
                int before = output.ToString().Length;
                game.run(line);
                string said = output.ToString().Substring(before);
                if (said.Contains("No button") || said.Contains("Can't do") || (said.Contains("Exception in") && !said.Contains("FileNotFound"))) {
                    throw new Xunit.Sdk.XunitException("'" + line + "': " + said);
                }
            }
            return this;
        }

        // The space centre of a game, one frame on.
        public Play start() {
            return run("scene SPACECENTER", "frame");
        }

        // Flight in the vessel, once the add-on has queued its windows again.
        public Play fly(string vessel) {
            return run("scene FLIGHT", "fly " + vessel, "frame 76");
        }
    }
}
