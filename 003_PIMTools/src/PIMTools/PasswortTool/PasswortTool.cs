/*
 * Converts a password to the stored PIM form and back. Encrypt inverts every bit of the UTF-8
 * bytes and encodes them as Base64, and Decrypt reverses both steps. Bit inversion is its own
 * inverse, so one FlipBits serves both directions. Execute keeps prompting until it reads an empty
 * or blank line.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace de.BrileTia.PIM.Tools.Password {
    public class PasswortTool : ToolBase {
        public override string Name => "Passwort verschlüsseler";

        public override string ShortInfo => "Wandelt ein Passwort in ein PIM-Verschlüsseltes Passwort um.";

        public static string Decrypt(string base64str) {
            // Null passes through as null.
            if (base64str == null)
                return null;
            var a64 = Convert.FromBase64String(base64str);
            FlipBits(a64);
            return Encoding.UTF8.GetString(a64);
        }

        public static string Encrypt(string passwort) {
            if (passwort == null)
                return null;
            var a64 = Encoding.UTF8.GetBytes(passwort);
            FlipBits(a64);
            return Convert.ToBase64String(a64);
        }

        public override bool Execute(bool isCommandLineStart, string[] args) {
            while(true) {
                Console.Write("Passwort eingeben: ");
                var input = Console.ReadLine();
                if(string.IsNullOrWhiteSpace(input))
                    break;
                input = Encrypt(input);
                Console.WriteLine("Passwort: " + input);
                Console.WriteLine();
            }
            return true;
        }

        /// <summary>
        /// Inverts each byte in place, so 0x41 becomes 0xBE and back.
        /// </summary>
        private static void FlipBits(byte[] arr) {
            for(int i = 0; i < arr.Length; i++) {
                arr[i] = (byte)(~arr[i]);
            }
        }
    }
}
