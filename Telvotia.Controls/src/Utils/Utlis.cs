/*
 * Shared helpers: a reversible scramble for passwords kept in settings, a warning message box, and
 * a shortcut to the timestamped log.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Telvotia
{
    public class Utlis
    {
        private static readonly byte[] _klucz = Encoding.ASCII.GetBytes("Telvotia");

        public static string ScramblePass(string strPass)
        {
            // UTF-8 bytes are XORed with the repeating key bytes and Base64-encoded, and
            // UnScramblePass reverses both steps. An empty string maps to an empty string in both
            // directions.
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(strPass)));
        }

        public static string UnScramblePass(string strScrambled)
        {
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(strScrambled)));
        }

        private static byte[] Xor(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                // Changes the given array in place; byte i uses key byte i modulo the key length,
                // so the key repeats over longer input.
                bytes[i] ^= _klucz[i % _klucz.Length];
            }
            return bytes;
        }

        public static void ShowWarning(string strText)
        {
            MessageBox.Show(strText, "Uwaga", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void SimpleWriteToLog(string strText, string strFileName)
        {
            BriralorLog.getInstance().SimpleWriteToLogAppend(strText, strFileName, 0, true);
        }
    }
}
