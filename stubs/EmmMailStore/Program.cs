// Stand-in for the TV tuner's own software, which writes the EMM mails: it stores one mail file in
// the registry the way the add-in reads it.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace EmmMailStore {
    /// EMMメールの格納
    public static class Program {
        /// EMMメールレジストリキー名
        private const string RegKeyName = @"SOFTWARE\CALREBEX\EmmMail";

        /// EmmMailStore.exe &lt;card id&gt; &lt;mail id&gt; &lt;mail file&gt;
        public static int Main(string[] args) {
            if (args.Length < 3 || !File.Exists(args[2])) {
                Console.Error.WriteLine("usage: EmmMailStore.exe <card id> <mail id> <mail file>");
                return 1;
            }
            Store(args[0], args[1], File.ReadAllText(args[2]));
            return 0;
        }

        /// <summary>
        /// Encodes the mail's XML as UTF-16LE without a byte order mark, encrypts it with a fresh
        /// IV by AES-128-CBC and PKCS7 under the add-in's key (sixteen zero bytes), and stores the
        /// IV and the ciphertext as the binary value mailId under the card's key.
        /// </summary>
        public static void Store(string cardId, string mailId, string xml) {
            using (Aes aes = Aes.Create())
            using (MemoryStream stored = new MemoryStream()) {
                aes.Key = new byte[16];
                aes.GenerateIV();
                stored.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream cs = new CryptoStream(stored, aes.CreateEncryptor(),
                                                          CryptoStreamMode.Write)) {
                    byte[] plain = Encoding.Unicode.GetBytes(xml);
                    cs.Write(plain, 0, plain.Length);
                }
                using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(RegKeyName + @"\" + cardId)) {
                    reg.SetValue(mailId, stored.ToArray(), RegistryValueKind.Binary);
                }
            }
        }
    }
}
