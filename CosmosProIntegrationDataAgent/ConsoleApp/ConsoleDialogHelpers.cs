/*
 * Console prompts that loop until the user gives valid input. It offers a numbered menu built from
 * an int-backed enum or from a dictionary, and a typed prompt that converts text to any type
 * through a TypeDescriptor converter. The enum menu labels each member through GetEnumDescription.
 * The typed prompt reads keys through CancelableReadLine so ESC can abort it. Every attempt, valid
 * or not, ends by clearing the console, and invalid input prints a dark red message and waits for
 * a key before asking again. The error messages and WriteLineColored save the current foreground
 * color and put it back after writing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace CosmosProIntegrationDataAgent.ConsoleApp
{
    public static class ConsoleDialogHelpers
    {
        /// <summary>
        /// Returns only a value defined in TEnum. The (int) and (TEnum)(object) casts unbox, so
        /// TEnum must have int as its underlying type.
        /// </summary>
        public static TEnum GetUserChoiceInList<TEnum>(string Title = "Escolha uma Opção:") where TEnum : Enum
        {
            bool OptionValid = false;

            //Transforma Enum em Lista.
            Array EnumValues = Enum.GetValues(typeof(TEnum));
            string UserStringInput;
            int UserIntInput;
            do
            {
                Console.WriteLine(Title);
                foreach (object item in EnumValues)
                {

                    // item.ToString() gives the member name, which GetEnumDescription uses to find
                    // the field; e.g. ConfigTypeOptions.ConfigurarAgenteNovo prints as
                    // '1-Cadastrar novo Agente.'.
                    var Description = GetEnumDescription<TEnum>(item.ToString());
                    Console.WriteLine($"{(int)item}-{Description}.");



                }
                UserStringInput = Console.ReadLine();
                // Parsing alone is not enough: text such as '7' parses, but IsDefined rejects it
                // when no member has that value.
                OptionValid = int.TryParse(UserStringInput, out UserIntInput);
                if (OptionValid)
                {
                    OptionValid = Enum.IsDefined(typeof(TEnum), UserIntInput);
                }
                if (!OptionValid)
                {
                    var myColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.DarkRed;
                    Console.WriteLine("Opção com valor '" + UserStringInput + "' Inexistente, aperte qualquer tecla para tentar novamente.");
                    Console.ForegroundColor = myColor;
                    Console.ReadKey();
                }

                // The screen is cleared on success too, so the caller always starts from an empty
                // console.
                Console.Clear();

            } while (!OptionValid);

            return (TEnum)(object)UserIntInput;
        }

        /// <summary>
        /// Same loop as the enum overload, but the valid numbers are the dictionary keys and the
        /// whole pair with the chosen key is returned.
        /// </summary>
        public static KeyValuePair<int, string> GetUserChoiceInList(Dictionary<int, string> Choices, string Title = "Escolha uma opção")
        {
            bool OptionValid = false;

            string UserStringInput;
            int UserIntInput;

            do
            {
                Console.WriteLine(Title);
                foreach (var item in Choices)
                {
                    Console.WriteLine($"{item.Key}-{item.Value}.");
                }

                UserStringInput = Console.ReadLine();

                OptionValid = int.TryParse(UserStringInput, out UserIntInput);
                if (OptionValid)
                {
                    OptionValid = Choices.ContainsKey(UserIntInput);
                }
                if (!OptionValid)
                {
                    var myColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.DarkRed;
                    Console.WriteLine("Opção com valor '" + UserStringInput + "' Inexistente, aperte qualquer tecla para tentar novamente.");
                    Console.ForegroundColor = myColor;
                    Console.ReadKey();
                }

                Console.Clear();

            } while (!OptionValid);
            // ContainsKey has already confirmed the key, so First always finds exactly that entry.
            return Choices.Where(c => c.Key == UserIntInput).First();
        }
        /// <summary>
        /// Returns true when the user pressed ESC, leaving Result at default, and false once the
        /// text converts to T, so callers treat true as cancel.
        /// </summary>
        public static bool GetUserTypedInput<T>(string Title, out T Result)
        {

            Result = default;
            string UserStringInput;
            bool Valid = false;
            bool Checked = false;
            do
            {
                // The prompt ends with a newline, so typing starts at column 0. CancelableReadLine
                // relies on this, because it uses the cursor column as the index into its buffer.
                Console.WriteLine($"{Title}{Environment.NewLine}(ESC para cancelar)");



                Checked = CancelableReadLine(out UserStringInput);
                if (!Checked)
                {
                    // ESC leaves the loop at once, without reaching the conversion or the while
                    // test.
                    break;
                }

                Valid = TryConvert(UserStringInput, out Result);
                if (!Valid)
                {
                    var myColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.DarkRed;
                    Console.WriteLine("Valor '" + UserStringInput + "' Inválido.");
                    Console.ForegroundColor = myColor;
                    Console.ReadKey();
                }

                Console.Clear();

            } while (!Valid);

            // Checked is false only after ESC, so its inverse signals cancellation.
            return !Checked;
        }
        /// <summary>
        /// Converts through the converter for T; the string converter returns the text as it is,
        /// while for int the text 'abc' throws and becomes false. Only FormatException,
        /// NotSupportedException and ArgumentException are mapped to false; any other exception
        /// propagates to the caller.
        /// </summary>
        private static bool TryConvert<T>(this string input, out T result)
        {
            try
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                if (converter != null)
                {
                    result = (T)converter.ConvertFromString(input);
                    return true;
                }
                result = default(T);
                return false;
            }
            catch (FormatException)
            {
                result = default(T);
                return false;
            }
            catch (NotSupportedException)
            {
                result = default(T);
                return false;
            }
            catch (ArgumentException)
            {
                // Number converters wrap the parse error of empty or non-numeric text in this one.
                result = default(T);
                return false;
            }
        }
        /// <summary>
        /// Finds the public static field with that member name and returns the text of its first
        /// DescriptionAttribute, or the member name when it has none.
        /// </summary>
        private static string GetEnumDescription<TEnum>(string enumValue)
        {
            var fi = typeof(TEnum).GetField(enumValue);
            {
                var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attributes.Length > 0)
                    return attributes[0].Description;
                else
                    return fi.Name;
            }
        }
        /// <summary>
        /// Reads keys without echo and draws the line itself, which lets it support ESC, backspace
        /// and left/right movement inside the text. Returns true with the typed text on Enter, and
        /// false with an empty string on ESC.
        /// </summary>
        private static bool CancelableReadLine(out string value)
        {
            value = string.Empty;
            var sb = new StringBuilder();
            ConsoleKeyInfo keyInfo = Console.ReadKey(true);

            // Only Enter or ESC end the loop. Any key that is not backspace, an arrow, a letter, a
            // digit or whitespace is read and dropped, so a '-' cannot be typed.
            while (keyInfo.Key != ConsoleKey.Enter && keyInfo.Key != ConsoleKey.Escape)
            {
                if (keyInfo.Key == ConsoleKey.Backspace && Console.CursorLeft > 0)
                {
                    // Moves the cursor back one column and removes the character there; e.g. with
                    // 'abc' and the cursor at 3, index becomes 2 and the buffer becomes 'ab'.
                    int index = --Console.CursorLeft;
                    sb.Remove(index, 1);

                    Console.CursorLeft = 0;
                    // Blanks one column more than the new length, which wipes the removed trailing
                    // character before the text is redrawn.
                    Console.Write(new string(Enumerable.Range(0, sb.Length + 1).Select(o => ' ').ToArray()));
                    Console.CursorLeft = 0;
                    Console.Write(sb.ToString());
                    Console.CursorLeft = index;

                    keyInfo = Console.ReadKey(true);
                }
                else if (char.IsLetterOrDigit(keyInfo.KeyChar) || char.IsWhiteSpace(keyInfo.KeyChar))
                {
                    // Inserts at the cursor column, redraws the whole buffer from column 0, then
                    // puts the cursor just after the new character.
                    int index = Console.CursorLeft;
                    sb.Insert(index, keyInfo.KeyChar);

                    Console.CursorLeft = 0;
                    Console.Write(sb.ToString());
                    Console.CursorLeft = index + 1;

                    keyInfo = Console.ReadKey(true);
                }
                else if (keyInfo.Key == ConsoleKey.LeftArrow && Console.CursorLeft > 0)
                {
                    Console.CursorLeft--;
                    keyInfo = Console.ReadKey(true);
                }
                else if (keyInfo.Key == ConsoleKey.RightArrow && Console.CursorLeft < sb.Length)
                {
                    // The right arrow stops at the end of the text, since sb.Length is the last
                    // valid column.
                    Console.CursorLeft++;
                    keyInfo = Console.ReadKey(true);
                }
                else
                    keyInfo = Console.ReadKey(true);
            }

            if (keyInfo.Key == ConsoleKey.Enter)
            {
                // Moves to a new line because the Enter key itself was read without echo.
                Console.WriteLine();
                value = sb.ToString();
                return true;
            }

            return false;
        }
        /// <summary>
        /// Writes one line in the given color and then restores the previous foreground color.
        /// </summary>
        public static void WriteLineColored(string Text, ConsoleColor consoleColor)
        {
            var myColor = Console.ForegroundColor;
            Console.ForegroundColor = consoleColor;
            Console.WriteLine(Text);
            Console.ForegroundColor = myColor;

        }
    }
}
