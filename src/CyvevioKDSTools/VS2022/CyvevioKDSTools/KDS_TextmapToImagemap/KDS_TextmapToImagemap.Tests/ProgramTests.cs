/*
 * Runs the built converter as a child process, types answers to its prompts on standard input, and
 * checks the images it writes beside the text maps. Each test builds a throwaway map folder
 * holding the two text map files, runs the program once with a fixed list of answers, then reads
 * pixels or file existence from that folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

namespace KDS_TextmapToImagemap.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The test output folder, which also holds the executable and the default rules file that
        /// the tests pass as the rules answer.
        /// </summary>
        static readonly string programDirectory = AppDomain.CurrentDomain.BaseDirectory;

        // Starts the built program, answers its prompts and returns what it printed.
        static string Run(params string[] answers)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(programDirectory, "KDS_TextmapToImagemap.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };

            using (Process process = Process.Start(startInfo))
            {
                // All answers are sent up front, one per line, and input is then closed so the
                // program reaches end of input rather than waiting if it asks for more.
                process.StandardInput.Write(string.Join("\n", answers) + "\n");
                process.StandardInput.Close();
                // Output is read to the end before waiting for exit, so a full output pipe cannot
                // block the child while the test waits on it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static string MakeDirectory(string name)
        {
            // A fresh random parent folder keeps tests from sharing files, while the given name
            // stays as the last path segment.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(path);
            return path;
        }

        static string MakeMap(string gameMap, string itemMap)
        {
            string path = MakeDirectory("test_map");
            File.WriteAllText(Path.Combine(path, "game_map.kds"), gameMap);
            File.WriteAllText(Path.Combine(path, "item_map.kds"), itemMap);
            return path;
        }

        static Color PixelOf(string path, string layer, int x, int y)
        {
            // The layer files are loaded as bitmaps despite their extension; disposing the bitmap
            // releases its hold on the file.
            using (Bitmap bitmap = new Bitmap(Path.Combine(path, layer)))
            {
                return bitmap.GetPixel(x, y);
            }
        }

        [Fact]
        public void ConvertsEachSectionToItsLayerAndKeepsTextMapsOnNo()
        {
            string map = MakeMap("wtzca\nwwwww\n", "aaaaa\naaaac\n");

            Run(map, programDirectory, "n", "n");

            // Tracing "wtzca": column 0 lands in buildings, 1 in decorations, 2 in enemies, 3 in
            // items, and the item map's "c" at (4, 1) also lands in items.
            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), PixelOf(map, "map_buildings.map", 0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), PixelOf(map, "map_decorations.map", 1, 0).ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), PixelOf(map, "map_enemies.map", 2, 0).ToArgb());
            Assert.Equal(Color.FromArgb(255, 215, 0).ToArgb(), PixelOf(map, "map_items.map", 3, 0).ToArgb());
            Assert.Equal(Color.FromArgb(255, 215, 0).ToArgb(), PixelOf(map, "map_items.map", 4, 1).ToArgb());
            // A cell whose character belongs to another layer, or to no layer, stays fully
            // transparent in the buildings image.
            Assert.Equal(0, PixelOf(map, "map_buildings.map", 4, 0).A);
            Assert.Equal(0, PixelOf(map, "map_buildings.map", 1, 0).A);
            Assert.True(File.Exists(Path.Combine(map, "game_map.kds")));
            Assert.True(File.Exists(Path.Combine(map, "item_map.kds")));
        }

        [Fact]
        public void DeletesTextMapsOnYes()
        {
            string map = MakeMap("wa\n", "ac\n");

            Run(map, programDirectory, "y", "n");

            Assert.True(File.Exists(Path.Combine(map, "map_items.map")));
            Assert.False(File.Exists(Path.Combine(map, "game_map.kds")));
            Assert.False(File.Exists(Path.Combine(map, "item_map.kds")));
        }

        [Fact]
        public void RestartConvertsAnotherMapWithItsOwnRules()
        {
            string firstMap = MakeMap("wa\n", "aa\n");
            string secondMap = MakeMap("wa\n", "aa\n");
            string secondRules = Path.Combine(secondMap, "red_rules.txt");
            // The copied rules differ only in the gray triple being changed to red, so a red
            // building pixel in the second map shows that the restarted run read the new rules.
            File.WriteAllText(secondRules, File.ReadAllText(Path.Combine(programDirectory, "resources_convert_rules.txt")).Replace("(128, 128, 128)", "(255, 0, 0)"));

            Run(firstMap, programDirectory, "x", "y", secondMap, secondRules, "x", "n");

            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), PixelOf(firstMap, "map_buildings.map", 0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), PixelOf(secondMap, "map_buildings.map", 0, 0).ToArgb());
        }

        [Fact]
        public void RefusesBadInput()
        {
            // Each case breaks one input: a folder without map files, a missing folder, an empty
            // path, a rules folder without the rules file, or an empty or missing rules path.
            Assert.Contains("Path is not valid.", Run(MakeDirectory("test_folder"), "n"));
            Assert.Contains("Path is not valid.", Run(Path.Combine(MakeDirectory("parent"), "missing_map"), "n"));
            Assert.Contains("Path is not valid.", Run("", "n"));
            Assert.Contains("Path is not valid.", Run(MakeDirectory("empty_map"), programDirectory, "n"));
            Assert.Contains("Path is not valid.", Run(MakeMap("wa\n", "aa\n"), MakeDirectory("no_rules"), "n"));
            Assert.Contains("Path is not valid.", Run(MakeMap("wa\n", "aa\n"), "", "n"));
            Assert.Contains("Path is not valid.", Run(MakeMap("wa\n", "aa\n"), Path.Combine(MakeDirectory("parent"), "missing", "resources_convert_rules.txt"), "n"));
            // "q" has no rule, so conversion fails with the error message instead of the path
            // message.
            Assert.Contains("An error occured.", Run(MakeMap("wq\n", "aa\n"), programDirectory, "n"));
        }
    }
}
