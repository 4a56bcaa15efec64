/*
 * Turns two text maps in one directory, game_map.kds and item_map.kds, into four layered images,
 * using a rules file that links each map character to a name, an RGB color and a layer. Main asks
 * for both paths and checks them, LoadRules fills four static lists kept in step by index, and
 * Processing paints every map cell onto the bitmap of its rule's layer, clears cells matching the
 * color of symbol 'a', saves the images and offers to delete the sources. GetMatchingColor and
 * GetMatchingType read those lists, so the rules must be loaded before any map is processed.
 * Errors and the end of a run both pass through Finish, which either starts Main again or exits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace KDS_TextmapToImagemap
{
    internal class Program
    {
        /// <summary>
        /// Parallel lists: entry i of each list describes one rule, and LoadRules appends to all
        /// four together so the indexes stay aligned.
        /// </summary>
        static List<string> names = new List<string>();
        static List<char> symbols = new List<char>();
        static List<Color> colors = new List<Color>();
        /// <summary>
        /// Layer of each rule, taken from the section header above it: 0 building, 1 decoration, 2
        /// enemies, 3 items.
        /// </summary>
        static List<int> types = new List<int>();

        static void Main()
        {
            Console.ResetColor();

            Console.WriteLine("Please enter the path of the map directory you want to convert");
            string path = Console.ReadLine();

            // The last path segment must contain "map". For example "C:\game\map_01" passes, but
            // "C:\game\map_01\" splits to an empty last segment and is rejected.
            string[] pathSplit = path.Split(Path.DirectorySeparatorChar);

            if (!pathSplit[pathSplit.Length - 1].Contains("map")) PathNotValid();
            if (!Directory.Exists(path)) PathNotValid();
            if (!File.Exists(Path.Combine(path, "game_map.kds")) || !File.Exists(Path.Combine(path, "item_map.kds"))) PathNotValid();

            Console.WriteLine("Please enter the path of resources_convert_rules.txt");
            string pathRules = Console.ReadLine();

            // A directory is also accepted, and the default rules file name is appended to it.
            if (Directory.Exists(pathRules)) pathRules = Path.Combine(pathRules, "resources_convert_rules.txt");

            // Starts as an empty array because the catch branches assign nothing. Exceptions other
            // than the three caught below, such as access errors, are not turned into the path
            // message.
            string[] convertRulesLines = new string[0];

            try
            {
                convertRulesLines = File.ReadAllLines(pathRules);
            }
            catch (FileNotFoundException)
            {
                PathNotValid();
            }
            catch (DirectoryNotFoundException)
            {
                PathNotValid();
            }
            catch (ArgumentException)
            {
                PathNotValid();
            }

            // Has to run before Processing, because every map lookup indexes into the lists this
            // fills.
            LoadRules(convertRulesLines);

            Processing(path);
        }

        static void PathNotValid()
        {
            DisplayError("Path is not valid.");
        }

        static void Error()
        {
            DisplayError("An error occured.");
        }

        static void DisplayError(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;

            Console.WriteLine(message);

            Finish();
        }

        static void Processing(string path)
        {
            string[] gameMapLines = File.ReadAllLines(Path.Combine(path, "game_map.kds"));
            string[] itemMapLines = File.ReadAllLines(Path.Combine(path, "item_map.kds"));

            Console.WriteLine(gameMapLines[gameMapLines.Length - 1]);
            Console.WriteLine("Loading text maps...");

            List<char[]> gameMaps = new List<char[]>();
            List<char[]> itemMaps = new List<char[]>();

            // Lines of length 0 or 1 are skipped. Every other line becomes one pixel row, read up
            // to the width of the first kept row.
            for (int i = 0; i < gameMapLines.Length; i++) if (gameMapLines[i].Length > 1) gameMaps.Add(gameMapLines[i].ToCharArray());
            for (int i = 0; i < itemMapLines.Length; i++) if (itemMapLines[i].Length > 1) itemMaps.Add(itemMapLines[i].ToCharArray());

            Console.WriteLine("Text maps loaded.");

            // If no line is longer than one character, gameMaps[0] throws
            // ArgumentOutOfRangeException.
            int gameMapSizeX = gameMaps[0].Length;
            int gameMapSizeY = gameMaps.Count;
            int itemMapSizeX = itemMaps[0].Length;
            int itemMapSizeY = itemMaps.Count;

            Console.WriteLine("Generating empty bitmaps...");
            // All four layers take the game map's size. Item map cells are painted at the same
            // coordinates, and SetPixel throws for any cell outside this size.
            Bitmap buildingBitmap = new Bitmap(gameMapSizeX, gameMapSizeY);
            Bitmap decorationBitmap = new Bitmap(gameMapSizeX, gameMapSizeY);
            Bitmap enemiesBitmap = new Bitmap(gameMapSizeX, gameMapSizeY);
            Bitmap itemBitmap = new Bitmap(gameMapSizeX, gameMapSizeY);

            Graphics buildingGraphics = Graphics.FromImage(buildingBitmap);
            Graphics decorationGraphics = Graphics.FromImage(decorationBitmap);
            Graphics enemiesGraphics = Graphics.FromImage(enemiesBitmap);
            Graphics itemGraphics = Graphics.FromImage(itemBitmap);

            // A fully transparent clear leaves every unpainted cell see-through. Colors from the
            // rules have alpha 255, so painted cells are opaque.
            buildingGraphics.Clear(Color.FromArgb(0, 0, 0, 0));
            decorationGraphics.Clear(Color.FromArgb(0, 0, 0, 0));
            enemiesGraphics.Clear(Color.FromArgb(0, 0, 0, 0));
            itemGraphics.Clear(Color.FromArgb(0, 0, 0, 0));

            Console.WriteLine("Empty bitmaps generated.");

            Console.WriteLine("Generating levels to bitmaps...");
            // Progress counter only. The total is rows times first-row width, so 20 rows of 30
            // characters give 600.
            int index = 1;
            int max = gameMaps.Count * gameMaps[0].Length;
            for (int y = 0; y < gameMapSizeY; y++)
            {
                for (int x = 0; x < gameMapSizeX; x++)
                {
                    // GetMatchingColor runs first and sends an unknown symbol to Error, so
                    // GetMatchingType only sees symbols that have a rule.
                    Color color = GetMatchingColor(gameMaps[y][x]);

                    int type = GetMatchingType(gameMaps[y][x]);

                    // Each cell goes onto exactly one layer, chosen by the section its symbol's
                    // rule was listed under.
                    switch (type)
                    {
                        case 0:
                            buildingBitmap.SetPixel(x, y, color);
                            break;
                        case 1:
                            decorationBitmap.SetPixel(x, y, color);
                            break;
                        case 2:
                            enemiesBitmap.SetPixel(x, y, color);
                            break;
                        case 3:
                            itemBitmap.SetPixel(x, y, color);
                            break;
                        default:
                            Error();
                            break;
                    }

                    Console.WriteLine("Generated and sorted: " + index + "/" + max + " at (" + x + ", " + y + ")");
                    index++;
                }
            }

            Console.WriteLine("Levels generated.");
            Console.WriteLine("Generating items to bitmaps...");

            index = 1;
            max = itemMaps.Count * itemMaps[0].Length;
            for (int y = 0; y < itemMapSizeY; y++)
            {
                for (int x = 0; x < itemMapSizeX; x++)
                {
                    Color color = GetMatchingColor(itemMaps[y][x]);

                    int type = GetMatchingType(itemMaps[y][x]);

                    // The item map only adds symbols from the items section, painted over whatever
                    // the game map put into itemBitmap. Symbols from other sections are skipped
                    // here.
                    switch (type)
                    {
                        case 0:
                            break;
                        case 1:
                            break;
                        case 2:
                            break;
                        case 3:
                            itemBitmap.SetPixel(x, y, color);
                            break;
                        default:
                            Error();
                            break;
                    }

                    Console.WriteLine("Item generated: " + index + "/" + max + " at (" + x + ", " + y + ")");
                    index++;
                }
            }

            Console.WriteLine("Items generated.");

            Console.WriteLine("Patching generated map...");

            // Every pixel on any layer whose color equals the color of the rule for 'a' is made
            // transparent; without such a rule, GetMatchingColor calls Error. Because index is not
            // advanced here, each message repeats the count left by the item pass.
            for (int y = 0; y < gameMapSizeY; y++)
            {
                for (int x = 0; x < gameMapSizeX; x++)
                {
                    if (buildingBitmap.GetPixel(x, y) == GetMatchingColor('a'))
                    {
                        buildingBitmap.SetPixel(x, y, Color.FromArgb(0, 0, 0, 0));
                        Console.WriteLine("Patched: " + index + "/? at buildingBitmap (" + x + ", " + y + ")");
                    }
                }
            }
            for (int y = 0; y < gameMapSizeY; y++)
            {
                for (int x = 0; x < gameMapSizeX; x++)
                {
                    if (decorationBitmap.GetPixel(x, y) == GetMatchingColor('a'))
                    {
                        decorationBitmap.SetPixel(x, y, Color.FromArgb(0, 0, 0, 0));
                        Console.WriteLine("Patched: " + index + "/? at decorationBitmap (" + x + ", " + y + ")");
                    }
                }
            }
            for (int y = 0; y < gameMapSizeY; y++)
            {
                for (int x = 0; x < gameMapSizeX; x++)
                {
                    if (enemiesBitmap.GetPixel(x, y) == GetMatchingColor('a'))
                    {
                        enemiesBitmap.SetPixel(x, y, Color.FromArgb(0, 0, 0, 0));
                        Console.WriteLine("Patched: " + index + "/? at enemiesBitmap (" + x + ", " + y + ")");
                    }
                }
            }
            for (int y = 0; y < gameMapSizeY; y++)
            {
                for (int x = 0; x < gameMapSizeX; x++)
                {
                    if (itemBitmap.GetPixel(x, y) == GetMatchingColor('a'))
                    {
                        itemBitmap.SetPixel(x, y, Color.FromArgb(0, 0, 0, 0));
                        Console.WriteLine("Patched: " + index + "/? at itemBitmap (" + x + ", " + y + ")");
                    }
                }
            }


            Console.WriteLine("Generated map patched.");

            Console.WriteLine("Saving bitmaps...");

            // Each layer is written beside the source maps under a fixed name, replacing any file
            // already there.
            buildingBitmap.Save(Path.Combine(path, "map_buildings.map"));
            decorationBitmap.Save(Path.Combine(path, "map_decorations.map"));
            enemiesBitmap.Save(Path.Combine(path, "map_enemies.map"));
            itemBitmap.Save(Path.Combine(path, "map_items.map"));

            Console.WriteLine("Bitmaps saved.");

            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Finished!");

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("Do you want us to delete the old game_map.kds and item_map.kds?");
            Console.WriteLine("y/n");
            string answer = Console.ReadLine();
            // Only an exact "y" deletes the text maps. "n" and any other answer keep them.
            switch (answer)
            {
                case "y":
                    Console.WriteLine("Deleting files...");
                    File.Delete(Path.Combine(path, "game_map.kds"));
                    File.Delete(Path.Combine(path, "item_map.kds"));
                    Console.WriteLine("Files deleted.");
                    break;
                case "n":
                    Console.WriteLine("Deleting files...");
                    Thread.Sleep(3000);
                    Console.WriteLine("Just joking... Were you scared?");
                    Thread.Sleep(1000);
                    break;
                default:
                    Console.WriteLine("Not a valid value. Defaulting to: No.");
                    break;
            }

            Finish();
        }

        /// <summary>
        /// Ends a run or an error. "y" calls Main again from inside the current call, so each
        /// restart nests deeper on the stack. Every other answer waits for a key, resets the
        /// console color and exits with code 1.
        /// </summary>
        static void Finish()
        {
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("Do you want to restart?");
            Console.WriteLine("y/n");
            string answer = Console.ReadLine();
            Console.ForegroundColor = ConsoleColor.Green;
            switch (answer)
            {
                case "y":
                    Main();
                    break;
                case "n":
                    Console.WriteLine("Press any key to finish...");
                    Console.ReadKey();
                    Console.ResetColor();
                    Environment.Exit(1);
                    break;
                default:
                    Console.WriteLine("Not a valid value. Defaulting to: No.");
                    Console.WriteLine("Press any key to finish...");
                    Console.ReadKey();
                    Console.ResetColor();
                    Environment.Exit(1);
                    break;
            }
        }

        /// <summary>
        /// Looks up the symbol by linear search, so if two rules share a symbol the first one wins.
        /// For an unknown symbol, Error hands control to Finish, which exits or restarts before the
        /// lookup below is reached.
        /// </summary>
        static Color GetMatchingColor(char symbol)
        {
            if (symbols.IndexOf(symbol) == -1)
            {
                Error();
            }
            return colors[symbols.IndexOf(symbol)];
        }

        /// <summary>
        /// No check here: an unknown symbol gives index -1 and types[-1] throws. Callers avoid this
        /// by calling GetMatchingColor first.
        /// </summary>
        static int GetMatchingType(char symbol)
        {
            return types[symbols.IndexOf(symbol)];
        }

        /// <summary>
        /// Spaces are stripped and each line is split on commas. For example "wall, #, (120, 80,
        /// 40)" becomes ["wall","#","(120","80","40)"], which yields name wall, symbol '#' and
        /// color 120,80,40. The header lines "building:", "decoration:", "enemies:" and "items:"
        /// set the layer for the rules that follow; rules before any header get layer 0.
        /// </summary>
        static void LoadRules(string[] convertRulesLines)
        {
            // Clearing first means a restart reloads the rules instead of appending a second copy
            // of them.
            int currentType = 0;

            names.Clear();
            symbols.Clear();
            colors.Clear();
            types.Clear();

            foreach (string convertRulesLine in convertRulesLines)
            {
                // Only space characters are removed; tabs stay and become part of the fields.
                string removedEmpty = Regex.Replace(convertRulesLine, " ", string.Empty);
                bool isEmpty = true;
                List<string> values = removedEmpty.Split(',').ToList();
                switch (values[0])
                {
                    case "building:":
                        currentType = 0;
                        break;
                    case "decoration:":
                        currentType = 1;
                        break;
                    case "enemies:":
                        currentType = 2;
                        break;
                    case "items:":
                        currentType = 3;
                        break;
                    default:
                        // Any non-blank first field that is not a header counts as a rule and must
                        // have at least five comma-separated fields. Blank lines split to a single
                        // empty field and are skipped.
                        if (values[0].Length > 0) isEmpty = false;
                        break;
                }

                if (!isEmpty)
                {
                    // Strips the parentheses wrapped around the RGB triple so the three numbers
                    // convert cleanly.
                    values[2] = values[2].Replace("(", string.Empty);
                    values[4] = values[4].Replace(")", string.Empty);

                    names.Add(values[0]);
                    // Convert.ToChar needs a string of exactly one character. Since spaces were
                    // removed, a space can never be a symbol.
                    symbols.Add(Convert.ToChar(values[1]));
                    // The three-argument FromArgb sets alpha to 255 and throws ArgumentException
                    // for any component outside 0 to 255.
                    colors.Add(
                        Color.FromArgb(
                            Convert.ToInt32(values[2]),
                            Convert.ToInt32(values[3]),
                            Convert.ToInt32(values[4])
                        )
                    );
                    types.Add(currentType);
                }
            }
        }
    }
}
