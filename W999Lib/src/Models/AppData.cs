/*
 * The module's data folder (the user's application data, JALNOVEX\ELEET X1) and its small
 * "key=value" files: the update settings and the profile slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace W999Lib.Models
{
    static class AppData
    {
        public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JALNOVEX", "ELEET X1");

        public static string PathOf(string file) => Path.Combine(Folder, file);

        /// <summary>Empty when the file does not exist.</summary>
        public static Dictionary<string, string> Read(string file)
        {
            string path = PathOf(file);
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return File.ReadAllLines(path).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1]);
        }

        public static void Write(string file, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(PathOf(file), values.Select(p => p.Key + "=" + p.Value));
        }
    }
}
