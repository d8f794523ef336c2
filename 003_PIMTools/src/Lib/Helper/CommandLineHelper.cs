/*
 * Console helpers for the PIM tools: colored alert lines, yes/no and number prompts read key by
 * key, numbered selection menus, path prompts, and reading of command line parameters through
 * CommandLineArgument. TryGetParam is the base for the enum, password and user-parameter readers,
 * and each of them prints its own warnings. The selection helpers can take a preset value from a
 * named command line argument through TryGetCommandLineValueForSelectAndPrintHelpText. If that
 * value does not resolve, they fall back to interactive input through EnterNumber or
 * Console.ReadLine. All output goes straight to Console, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.Password;
using MySqlConnector;

namespace de.BrileTia.PIM.Tools
{
    public static class CommandLineHelper
    {
        /// <summary>
        /// Default parameter names used by the parameterless TryGetPassword and TryGetUserParams
        /// overloads.
        /// </summary>
        public const string PasswordParamName = "password";
        public const string PasswordTypeParamName = "passwordtype";
        public const string UsernameParamName = "user";


        /// <summary>
        /// CallerMemberName fills caller with the calling member's name, which PrintPimAlertMessage
        /// prints after an "@".
        /// </summary>
        public static void PrintError(string message, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {

            PrintPimAlertMessage("Error", message, caller, ConsoleColor.Red);
        }
        public static void PrintInfo(string message, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            PrintPimAlertMessage("Info", message, caller, ConsoleColor.DarkGray);
        }

        public static void PrintWarning(string message, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)

        {
            PrintPimAlertMessage("Warnung", message, caller, ConsoleColor.Yellow);
        }
        /// <summary>
        /// EnterNumber moves the cursor with Console.CursorLeft, which needs a real console window,
        /// so it calls this first to fail early with NotSupportedException.
        /// </summary>
        public static void ThowIfOutputIsRedirecred()
        {
            if (!Console.IsOutputRedirected) return;
            throw new NotSupportedException("Die Konsolenausgabe wird umgeleitet! Diese funktion kann nicht verwendet werden!");
        }

        /// <summary>
        /// Loops until a recognised key arrives: Enter, J or Y give true, and Escape or N give
        /// false. Any other key is ignored, although ReadKey() without intercept still echoes it.
        /// </summary>
        internal static bool EnterBool(string message)
        {
            Console.Write(message);
            Console.WriteLine(" [J/N]");
            while (true)
            {
                var enter = Console.ReadKey().Key;

                switch (enter)
                {
                    case ConsoleKey.Enter:
                    case ConsoleKey.J:
                    case ConsoleKey.Y:
                        {
                            return true;

                        }
                    case ConsoleKey.Escape:
                    case ConsoleKey.N:
                        {
                            return false;

                        }
                }
            }
        }
        /// <summary>
        /// Result of EnterNumber: exactly one of Key or Number is set, depending on which
        /// constructor ran.
        /// </summary>
        public class EnterNumberResult
        {
            public ConsoleKey? Key { get; }
            public int? Number { get; }

            internal EnterNumberResult(int number)
            {
                Number = number;
            }

            internal EnterNumberResult(ConsoleKey key)
            {
                Key = key;
            }

            /// <summary>
            /// Converts a null result or a key-only result to null, so callers can treat the result
            /// as a plain int?.
            /// </summary>
            public static implicit operator int?(EnterNumberResult enr)
            {
                return enr?.Number;
            }
        }

        /// <summary>
        /// Builds a non-negative integer from digit keys and draws the digits itself, because keys
        /// are read with intercept. Escape or any key in otherKeys returns a key result at once.
        /// Enter returns the typed number; with nothing typed it returns defaultNumber if given,
        /// otherwise a key result for Enter. Backspace drops the last digit, and every other key is
        /// ignored.
        /// </summary>
        internal static EnterNumberResult EnterNumber(string text, string additionalEnterKeyText = null, int? defaultNumber = null, params ConsoleKey[] otherKeys)
        {
            ThowIfOutputIsRedirecred();
            Console.Write(text);
            Console.Write(" (Enter = OK");

            if (additionalEnterKeyText != null)
            {
                Console.Write(", ");
                Console.Write(additionalEnterKeyText);
            }
            Console.Write("; ESC = Abbrechen");

            if (defaultNumber != null)
            {
                Console.Write("; Ohne Eingabe = ");
                Console.Write(defaultNumber);

            }
            Console.Write("): ");
            // Column where input starts; the backspace handling redraws from here.
            int leftOffset = Console.CursorLeft;
            int? number = null;
            // Shifts the number one decimal place and adds the digit, for example 12 then 3 gives
            // 12*10+3 = 123.
            void AppendDigit(int digit)
            {

                if (number == null)
                {
                    number = digit;
                }
                else
                {
                    number = number * 10 + digit;
                }
                // Keeps leading zeros from piling up on screen: after a first 0 is shown, a second
                // 0 leaves number at 0 with the cursor already past leftOffset, so nothing is
                // written.
                if (number == 0 && Console.CursorLeft - leftOffset > 0) return;
                Console.Write(digit);
            }


            while (true)
            {
                var key = Console.ReadKey(true).Key;
                if (key == ConsoleKey.Escape || otherKeys.Contains(k => k == key))
                {
                    Console.WriteLine();
                    return new EnterNumberResult(key);
                }
                if (key == ConsoleKey.Enter)
                {
                    Console.WriteLine();
                    if (number == null)
                    {
                        if (defaultNumber != null) return new EnterNumberResult(defaultNumber.Value);
                        return new EnterNumberResult(key);
                    }

                    return new EnterNumberResult(number.Value);
                }

                if (key == ConsoleKey.Backspace)
                {
                    // Integer division drops the last digit, so 123 becomes 12. A single digit
                    // becomes 0 and is turned into null, which makes Enter fall back to the
                    // default again; null divided by 10 stays null.
                    number = number / 10;
                    if (number == 0)
                    {
                        number = null;
                    }
                    // Redraws the shortened number from the input start, blanks the 20 following
                    // columns to wipe the removed digit, then puts the cursor back after the
                    // number.
                    Console.CursorLeft = leftOffset;
                    Console.Write(number);
                    var lastLeft = Console.CursorLeft;
                    Console.Write("                    ");
                    Console.CursorLeft = lastLeft;

                }
                else if ((int)key >= (int)ConsoleKey.D0 && (int)key <= (int)ConsoleKey.D9)
                {
                    AppendDigit((int)key - (int)ConsoleKey.D0);
                }
                else if ((int)key >= (int)ConsoleKey.NumPad0 && (int)key <= (int)ConsoleKey.NumPad9)
                {
                    AppendDigit((int)key - (int)ConsoleKey.NumPad0);
                }
            }
        }

        /// <summary>
        /// True when the parameter is present on the command line; it echoes "Ja" or warns about
        /// "Nein" as the default.
        /// </summary>
        internal static bool HasParam(string paramName)
        {
            return HasParam(paramName, true, false);
        }

        /// <summary>
        /// Returns trueValue if the parameter key exists, whatever its value, otherwise falseValue.
        /// Both paths print which value is used.
        /// </summary>
        internal static T HasParam<T>(string paramName, T trueValue, T falseValue)
        {
            if (CommandLineArgument.ContainsKey(paramName))
            {
                Console.WriteLine(paramName + ": " + ParamToStirng(trueValue));
                return trueValue;
            }
            else
            {
                PrintWarning(paramName + ": Fehlt! Standard wird genutzt. (" + ParamToStirng(falseValue) + ")", nameof (HasParam));
                return falseValue;
            }
        }

        /// <summary>
        /// Renders booleans as "Ja"/"Nein" and everything else with ToString. Null stays null.
        /// </summary>
        internal static string ParamToStirng(object val)
        {
            if (val == null) return null;
            if (val.GetType() == typeof(bool))
            {
                return ((bool)val) ? ("Ja") : ("Nein");
            }
            return val.ToString();
        }
        /// <summary>
        /// Menu numbered from 1, with 0 as cancel only when allowNoSelection is set. The whole list
        /// is printed again after any non-numeric or out-of-range input. With allowNoSelection, 0
        /// returns default(T); without it, 0 is rejected.
        /// </summary>
        internal static T Select<T>(string title, bool allowNoSelection, IList<T> items, Func<T, string> toString)
        {
            int countWithNull = items.Count;
            if (allowNoSelection) countWithNull++;
            // Width of the largest menu number for right-aligned keys, for example 9 items plus
            // cancel = 10 gives width 2.
            int strLengthMaxKey = countWithNull.ToString().Length;
            int selectedIndex;
            while (true)
            {

                if (allowNoSelection)
                {
                    Console.Write("0".PadLeft(strLengthMaxKey));
                    Console.WriteLine(" - Abbrechen");
                }
                selectedIndex= 1;
                foreach (T item in items)
                {
                    Console.Write((selectedIndex).ToString().PadLeft(strLengthMaxKey));
                    Console.Write(" - ");
                    Console.WriteLine(toString(item));
                    selectedIndex++;
                }
                Console.Write("Eingabe: ");
                if (int.TryParse(Console.ReadLine(), out selectedIndex))
                {
                    if (allowNoSelection)
                    {
                        if (0 > selectedIndex) continue;
                    }
                    if (!allowNoSelection)
                    {
                        if (1 > selectedIndex) continue;
                    }
                    if (selectedIndex > items.Count) continue;
                    break;
                }
            }

            if (selectedIndex == 0) return default(T);
            return items[selectedIndex - 1];


        }
        /// <summary>
        /// Zero items return default(T) and a single item is returned without any prompt. Otherwise
        /// the menu is zero-based, unlike the other overloads. A command line value equal to an
        /// item's display text, ignoring case, selects that item without asking. Escape, or Enter
        /// with no digits, returns default(T). An out-of-range number redraws the list and asks
        /// again.
        /// </summary>
        internal static T Select<T>(IEnumerable<T> items, Func<T, string> toString, string commandLineArgumentNameSelectWithValue = null, string commandLineArgumentDescription = null)
        {

            var itemList = new List<T>(items);
            switch (itemList.Count)
            {
                case 0:
                {
                    return default(T);
                }
                case 1:
                {
                    return itemList[0];
                }
                default:
                {

                    var strLengthMaxKey = (itemList.Count + 1).ToString().Length;
                    TryGetCommandLineValueForSelectAndPrintHelpText(commandLineArgumentNameSelectWithValue, commandLineArgumentDescription, out var searchValue);

                    try
                    {
                        EnterNumberResult selectedIndex;
                        while (true)
                        {

                            selectedIndex = null;
                            for (int i = 0; i < itemList.Count; i++)
                            {

                                Console.Write(i.ToString().PadLeft(strLengthMaxKey));
                                Console.Write(" - ");




                                var itemToString = toString(itemList[i]);
                                // The loop keeps going after a match, so if several items show the
                                // same text the last one wins.
                                if (searchValue != null && itemToString.Equals(searchValue, StringComparison.OrdinalIgnoreCase))
                                {

                                    selectedIndex = new EnterNumberResult(i);
                                }
                                Console.WriteLine(itemToString);


                            }

                            if (selectedIndex == null)
                            {
                                selectedIndex = EnterNumber("Auswahl");
                            }
                            else
                            {
                                // Shows which item the command line argument picked instead of
                                // prompting.
                                Console.WriteLine(string.Format("Auswahl (Command line argument '{0}'): {1} => {2}", commandLineArgumentNameSelectWithValue, selectedIndex.Number, toString(itemList[selectedIndex.Number.Value])));
                            }
                            // EnterNumber returns a key-only result for Escape or an empty Enter;
                            // its Number is null, which means cancel.
                            if (selectedIndex.Number == null) return default(T);
                            if (0 > selectedIndex.Number) continue;
                            if (itemList.Count <= selectedIndex.Number) continue;
                            break;
                        }

                        return itemList[selectedIndex.Number.Value];
                    }

                    finally
                    {

                        // Runs on every return path, so the next output always starts on a fresh
                        // line.
                        Console.WriteLine();
                    }

                }
            }










        }

        /// <summary>
        /// A null description prints nothing, so callers can pass an optional description straight
        /// through.
        /// </summary>
        private static void PrintParameterDescription(string paramName, string parameterDescription)
        {
            if (paramName == null) throw new ArgumentNullException(nameof(paramName));

            if (parameterDescription == null)
                return;
            PrintInfo("CommandLineParameter '" + paramName + "': " + parameterDescription, null);

        }

        /// <summary>
        /// Asks for a search text, builds a query with getSelect and maps every row to T over the
        /// MySQL ConnectionHandler. The command line value, if any, is used as the first search. An
        /// empty or whitespace search returns default(T). No hits, or invalid input, clears the
        /// command line value so the next round prompts the user.
        /// </summary>
        internal static T Select<T>(string title, Func<string, SelectBuilder> getSelect, Func<T, string> toString, string commandLineArgumentNameSelectWithValue = null, string commandLineArgumentDescription = null) where T : MappableObject, new()
        {
            try
            {

                var hasSearchValueInCommandLine = TryGetCommandLineValueForSelectAndPrintHelpText(commandLineArgumentNameSelectWithValue, commandLineArgumentDescription, out var searchValue);
                while (true)
                {
                    Console.Write("Suche " + title + ": ");
                    string search;
                    if (hasSearchValueInCommandLine)
                    {
                        Console.WriteLine(searchValue);
                        search = searchValue;
                    }
                    else
                    {

                        search = Console.ReadLine();
                    }
                    if (string.IsNullOrWhiteSpace(search)) return default(T);


                    // Every search runs a new database query; the results are not cached between
                    // rounds.
                    var items = ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapAll<List<T>, T>(getSelect(search));
                    if (items.Count == 0)
                    {
                        PrintError("Keinen Eintrag gefunden!");
                        hasSearchValueInCommandLine = false;
                        continue;
                    }
                    // This list is numbered from 1, so a typed number n maps to items[n - 1].
                    for (int i = 0; i < items.Count; i++)
                    {
                        Console.WriteLine($"{i + 1} - {toString(items[i])}");

                    }

                    // A unique hit from the command line value is taken without a prompt. Several
                    // hits still go to the prompt.
                    if (items.Count == 1 & hasSearchValueInCommandLine)
                    {
                        Console.WriteLine("CommandLine Auswahl: " + (toString(items[0])));
                      
                        return items[0];
                    }

                    // EnterNumber is called without a default, so Enter with nothing typed comes
                    // back as Key Enter, and this method maps that to the first hit.
                    var selectedIndex = EnterNumber("Auswahl ", "ohne Nummer -> " + toString(items[0]));
                    if (selectedIndex.Key == ConsoleKey.Enter && items.Count > 0)
                    {
                        return items[0];
                    }
                    else if (selectedIndex.Number > 0 && selectedIndex.Number <= items.Count)
                    {
                        return items[selectedIndex.Number.Value - 1];
                    }
                    else if (selectedIndex.Key == ConsoleKey.Escape)
                    {

                        return default;
                    }
                    hasSearchValueInCommandLine = false;
                    PrintError("Ungültige Eingabe!");
                }

            }
            finally
            {
                Console.WriteLine();
            }


        }

        /// <summary>
        /// Repeats until an existing directory is entered. Blank input returns defaultDir when one
        /// is given; without a default, blank input fails Directory.Exists and the prompt repeats.
        /// </summary>
        internal static string SelectDirectory(string defaultDir = null)
        {
            while (true)
            {
                Console.Write("Ordner");
                if (defaultDir != null)
                {
                    Console.Write(" (Enter = ");
                    Console.Write(defaultDir);
                    Console.Write(")");
                }
                Console.Write(": ");
                string newDir = Console.ReadLine();
                if (string.IsNullOrWhiteSpace(newDir) && defaultDir != null) return defaultDir;
                if (Directory.Exists(newDir)) return newDir;
                PrintError("Pfad nicht gefunden!");
            }
        }

        /// <summary>
        /// Lists every value of the enum T and hands it to the list Select. A command line value is
        /// therefore matched against the enum names, ignoring case. Enum.GetValues throws
        /// ArgumentException if T is not an enum.
        /// </summary>
        internal static T SelectEnum<T>(string commandLineArgumentNameSelectWithValue = null, string commandLineArgumentDescription = null)
        {

            List<T> items = new List<T>();
            var array = Enum.GetValues(typeof(T));
            foreach (T item in array)
            {
                items.Add(item);
            }
            return Select(items, (e) => e.ToString(), commandLineArgumentNameSelectWithValue, commandLineArgumentDescription);

        }

        /// <summary>
        /// Same loop as SelectDirectory, but checks File.Exists.
        /// </summary>
        internal static string SelectFile(string defaultFile = null)
        {
            while (true)
            {
                Console.Write("Datei");
                if (defaultFile != null)
                {
                    Console.Write(" (Enter = ");
                    Console.Write(defaultFile);
                    Console.Write(")");
                }
                Console.Write(": ");
                string newFile = Console.ReadLine();
                if (string.IsNullOrWhiteSpace(newFile) && defaultFile != null) return defaultFile;
                if (File.Exists(newFile)) return newFile;
                PrintError("Datei nicht gefunden!");
            }
        }

        /// <summary>
        /// Searches Land by Alpha2Code or Bezeichnung. No command line argument is passed, so the
        /// choice is always made interactively.
        /// </summary>
        internal static Land SelectLand()

        {
            return Select<Land>("Land/Sprache", (search) =>
            {
                return new SelectBuilder()
                {
                    Fields = Field.All,
                    From = TableName.FromMappableObject<Land>(),
                    Where = new OrWhere
                    {
                        LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<Land>(nameof(Land.Alpha2Code), search),
                        LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<Land> (nameof(Land.Bezeichnung), search)
                    }
                };
            }, (l) => l.Alpha2Code + " (" + l.Bezeichnung + ")");
        }

        /// <summary>
        /// The "supplier" command line argument can preset the search. The built query is passed
        /// through ToolHelper.AddSupplierLimit before it runs.
        /// </summary>
        internal static Lieferant SelectLieferant()
        {
            return Select<Lieferant>("Lieferant", (search) =>
            {


                var lieferantSelect = new SelectBuilder()
                {
                    Fields = Field.All,
                    From = TableName.FromMappableObject<Lieferant>(),
                    Where = new OrWhere
                    {
                        LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<Lieferant>(nameof(Lieferant.ShortCutIM32), search),
                        LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<Lieferant> (nameof(Lieferant.Description), search)
                    }
                };
                return ToolHelper.AddSupplierLimit<Lieferant>(lieferantSelect, "Lieferant");
            }, (l) => l.ShortCutIM32 + " " + l.Description, "supplier", "Name oder Kürzel für die Suche nach einem Lieferant.");
        }

        /// <summary>
        /// Filters on DefaultPimString in the Having clause rather than Where. The select is
        /// extended by PimStringHelper.AddPimStringSelect with the StringSetID and DefaultPimString
        /// field names.
        /// </summary>
        internal static MerkmalType SelectMerkmalType()
        {
            return Select<MerkmalType>("Merkmaltype", (search) =>
              {
                  return PimStringHelper.AddPimStringSelect<MerkmalType>(new SelectBuilder()
                  {
                      Fields = Field.All,
                      From = TableName.FromMappableObject<MerkmalType>(),
                      Having = LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<MerkmalType>(nameof(MerkmalType.DefaultPimString), search, false)

                  },
                  nameof(MerkmalType.StringSetID), nameof(MerkmalType.DefaultPimString));
              }, (t) => t.DefaultPimString);
        }

        /// <summary>
        /// Reads the parameter without echo and matches it against the enum names by upper-casing
        /// both sides, so "text" matches a value named Text. A missing, blank or unknown value
        /// prints the valid names joined with "|" and returns false with val = default(T).
        /// </summary>
        internal static bool TryGetEnumParam<T>(string paramName, out T val) where T : struct
        {

            void PrintValidValues()
            {
                List<string> list = new List<string>();
                foreach (T item in Enum.GetValues(typeof(T)))
                {
                    list.Add(item.ToString());
                }
                PrintError(paramName + " must be " + string.Join("|", list), nameof(TryGetEnumParam));
            }
            val = default(T);
            if (!TryGetParam(paramName, out var valS, false, null, printParameterDescriptionOnError: true))
            {
                PrintValidValues();
                return false;
            }
            valS = valS.ToUpper();
            bool hasVal = false;
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                if (item.ToString().ToUpper() == valS)
                {
                    hasVal = true;
                    val = item;
                    break;
                }
            }
            if (!hasVal)
            {
                PrintValidValues();


                return false;
            }

            Console.WriteLine("Type: " + valS);
            return true;
        }

        /// <summary>
        /// A command line value wins. Otherwise the user is prompted, and blank input returns
        /// defaultValue, which may be null. The prompt text also serves as the parameter
        /// description when none is given.
        /// </summary>
        internal static string TryGetOrEnter(string paramName, string enterValueInfoMessage, string defaultValue = null, bool echoValue = false, string parameterDescription = null)
        {
            if (TryGetParam(paramName, out var val, echoValue, parameterDescription ?? enterValueInfoMessage, false, printErrors: true))
            {
                return val;
            }
            else
            {
                Console.Write(enterValueInfoMessage);
                if (!string.IsNullOrWhiteSpace(defaultValue))
                {
                    Console.Write(" (leer = " + defaultValue+")");
                }
                Console.Write(": ");
                val = Console.ReadLine();
                if (string.IsNullOrWhiteSpace(val))

                {
                    return defaultValue;
                }
                else
                {
                    return val;
                }
            }
        }

       

        /// <summary>
        /// Separator without a title.
        /// </summary>
        internal static void WriteSeperator()
        {
            WriteSeperator((string)null);
        }

        internal static void WriteSeperator(ITool tool)
        {
            WriteSeperator(tool.Name);
           
        }

        internal static void WriteSeperator(ITool tool, string stepTitle)
        {
            WriteSeperator(tool.Name + " - " + stepTitle);
        }

        /// <summary>
        /// In a real console, a half-written line is finished first, and a blank line is added
        /// unless the cursor is at the top. The rule then fills the window width: width 120 gives
        /// 119 '=' and a line break. When output is redirected, a fixed amount of 20 gives 19 '='.
        /// </summary>
        internal static void WriteSeperator(string title)
        {
            int amount = 20;
            if (!Console.IsOutputRedirected)
            {
                if (Console.CursorLeft != 0) Console.WriteLine();
                if (Console.CursorTop != 0) Console.WriteLine();
                amount = Console.WindowWidth;
            }
            else
            {
                Console.WriteLine();
            }
            Console.ForegroundColor = ConsoleColor.DarkGray;
            for (int i = 0; i < amount; i++)
            {
                if (i < amount - 1)
                {
                    Console.Write('=');
                }
                else
                {
                    Console.WriteLine();
                }
            }
            Console.ResetColor();
            if (title != null) Console.WriteLine(title);
            Console.WriteLine();
        }
        /// <summary>
        /// CommandLineArgument returns null for an absent parameter, which gives a warning, while a
        /// present but whitespace value gives an error. Both return false. On failure the out value
        /// still holds whatever was read. With echoValue, the value and its description are
        /// printed.
        /// </summary>
        internal static bool TryGetParam(string paramName, out string value, bool echoValue = true, string parameterDescription = null, bool printParameterDescriptionOnError  = true, bool printErrors  = true)
        {
            value = CommandLineArgument.ValueAs<string>(paramName);
            if (value == null)
            {
                if(printErrors)PrintWarning("Parameter '" + paramName + "=' fehlt!");
                if (printParameterDescriptionOnError) PrintParameterDescription(paramName, parameterDescription);
                return false;
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                if (printErrors) PrintError("Parameter '" + paramName + "=' hat keinen Wert! ");
                if (printParameterDescriptionOnError) PrintParameterDescription(paramName, parameterDescription);
                return false;
            }
            if (echoValue)
            {
                Console.WriteLine(paramName + ": " + value);
                PrintParameterDescription(paramName, parameterDescription);

            }

            return true;
        }
        private static void PrintPimAlertMessage(string prefix, string message, string caller, ConsoleColor color)
        {
            if (!Console.IsOutputRedirected)
            {

                Console.ForegroundColor = color;

            }

            Console.Write(prefix.ToUpper());
            if (caller != null)
            {
                Console.Write(" @");
                Console.Write(caller);
            }
            Console.Write(": ");
            Console.Write(message);
            if (!Console.IsOutputRedirected)
            {
                Console.ResetColor();

            }
            Console.WriteLine();
        }

        /// <summary>
        /// Uses the default "password" and "passwordtype" parameter names.
        /// </summary>
        internal static bool TryGetPassword(out string password)
        {
            return TryGetPassword(PasswordParamName, PasswordTypeParamName,out password);
        }

        /// <summary>
        /// Uses the default "user", "password" and "passwordtype" parameter names.
        /// </summary>
        internal static bool? TryGetUserParams(out string username, out string password)
        {
            return TryGetUserParams(UsernameParamName, PasswordParamName, PasswordTypeParamName,out username, out password);
        }

        /// <summary>
        /// Without an argument name, this returns false and prints nothing. With one, it prints the
        /// hint and the description even when the argument is absent, and returns whether it was
        /// found.
        /// </summary>
        private static bool TryGetCommandLineValueForSelectAndPrintHelpText(string argument, string argumentDescription, out string searchValue)
        {
            if (argument == null) { searchValue = null; return false; }
            var result = CommandLineArgument.TryGetValue(argument, out searchValue);
            PrintInfo("Die Auswahl kann über das Command line argument '" + argument + "' festgelegt werden.", null);

            PrintParameterDescription(argument, argumentDescription);
            return result;
        }

        /// <summary>
        /// A missing password returns false. If the type parameter is missing or not a valid
        /// PasswordType, the value is used as given, with a warning. If it parses, the value is
        /// passed through PasswortTool.Decrypt, whichever type was named. Only "***" is echoed.
        /// </summary>
        internal static bool TryGetPassword(string pwParamName, string pwTypeParamName, out string password)
        {
            if (!TryGetParam(pwParamName, out password, false, printErrors: true))
            {
                return false;
            }

            if (!TryGetEnumParam<PasswordType>(pwTypeParamName, out var enumVal))
            {
                PrintWarning("Parameter " + pwTypeParamName + " fehlt! Type 'Text' wird verwendet!");

            }
            else
            {
                password = PasswortTool.Decrypt(password);
            }
            Console.WriteLine(pwParamName + ": ***");
            return true;
        }

        /// <summary>
        /// Tri-state result: true when both are present, false when neither is, null when only one
        /// is. Both lookups always run, so messages appear for both parameters.
        /// </summary>
        internal static bool? TryGetUserParams(string userNameParamName, string pwParamName, string pwTypeParamName, out string username, out string password)
        {
            bool userNamePresent = TryGetParam(userNameParamName, out username);
            bool passwordPresent = TryGetPassword(pwParamName, pwTypeParamName, out password);
            if (userNamePresent && passwordPresent)
            {
                return true;
            }
            else if (userNamePresent == false && passwordPresent == false)
            {
                return false;
            }
            else
            {
                return null;
            }
        }
    }
}
