// Stand-in for the game's KSP.IO: text files in PluginData/<assembly name>/ beside the assembly
// of the type they are made for.
using System.IO;
using System.Reflection;

namespace KSP.IO {
    public class TextWriter {
        StreamWriter writer;

        public static TextWriter CreateForType<T>(string filename, Vessel flight) {
            TextWriter file = new TextWriter();
            file.writer = new StreamWriter(pathFor(typeof(T).Assembly, filename));
            return file;
        }

        public void WriteLine(string line) {
            writer.WriteLine(line);
        }

        public void Close() {
            writer.Close();
        }

        internal static string pathFor(Assembly assembly, string filename) {
            string folder = Path.Combine(Path.GetDirectoryName(assembly.Location), "PluginData", assembly.GetName().Name);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, filename);
        }
    }

    public class File {
        public static bool Exists<T>(string filename, Vessel flight) {
            return System.IO.File.Exists(TextWriter.pathFor(typeof(T).Assembly, filename));
        }
    }

    public class TextReader {
        StreamReader reader;

        // Opening a missing file throws, as the game's does.
        public static TextReader CreateForType<T>(string filename, Vessel flight) {
            TextReader file = new TextReader();
            file.reader = System.IO.File.OpenText(TextWriter.pathFor(typeof(T).Assembly, filename));
            return file;
        }

        public string ReadLine() {
            return reader.ReadLine();
        }

        public void Close() {
            reader.Close();
        }
    }
}
