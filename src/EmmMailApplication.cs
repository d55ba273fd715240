/*
 * Reads encrypted mail records from the local-machine registry, decrypts and parses each into a
 * MailItem, and exposes them with selection state and labels to a Media Center page.
 * StartEmmMailClient fills the list through LoadEmmMail. For each stored value, LoadEmmMail runs
 * Decrypt and then ParseMail, which unpacks UTF-16 XML and hands the hex body to DecodeJIS8 and
 * the shared JIS8Decoder. The page then works through MailList, SelectMail and the Selected
 * properties, which raise change notices for bound markup. DeleteMail asks for confirmation,
 * blanks the stored value and drops the item from the list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.Win32;

namespace VelleDex {
    ///
    /// EMM Mailクライアント本体
    ///
    public class EmmMailApplication : ModelItem {
        /// EMMメールレジストリキー名
        private readonly String regKeyName = @"SOFTWARE\CALREBEX\EmmMail";
        /// EMMメール最大長
        private readonly Int32 MaxMailLength = 8192;

        /// コンストラクタ
        public EmmMailApplication(HistoryOrientedPageSession session,
                                  AddInHost host) {
            this.session = session;
            this.host = host;
            this.mailList = new ArrayListDataSet();
            // One decoder is reused for every mail; each Decode starts from the initial G sets,
            // GL and GR.
            this.jis8decoder = new JIS8Decoder();
        }

        /// MediaCenterEnvironment
        public Microsoft.MediaCenter.MediaCenterEnvironment MediaCenterEnvironment {
            get {
                if (host == null) {
                    return null;
                }
                return this.host.MediaCenterEnvironment;
            }
        }

        /// EMMメールレコードのタイトル
        public string SelectedTitle {
            get {
                // Before any selection, or after the last mail is deleted, both Selected
                // properties give an empty string rather than null.
                if (this.selectedMail == null) {
                    return string.Empty;
                }
                return this.selectedMail.Title;
            }
        }

        /// EMMメールレコードの本文
        public string SelectedBody {
            get {
                if (this.selectedMail == null) {
                    return string.Empty;
                }
                return this.selectedMail.Body;
            }
        }

        /// メールが存在しないかどうか
        public bool MailEmpty {
            get {
                // Reads the live count, but SelectMail raises the change notice for it only when
                // it is given null.
                return this.mailList.Count <= 0;
            }
        }

        /// すべてのEMMメールレコード
        public ArrayListDataSet MailList {
            get {
                return this.mailList;
            }
        }

        /// MainTitleラベル
        public string MainTitleLabel {
            get {
                return Resources.MainTitle;
            }
        }

        /// タイトルラベル
        public string TitleLabel {
            get {
                return Resources.Title;
            }
        }

        /// 日時ラベル
        public string DateLabel {
            get {
                return Resources.Date;
            }
        }

        /// 削除ラベル
        public string DeleteLabel {
            get {
                return Resources.Delete;
            }
        }

        /// キャンセルラベル
        public string CancelLabel {
            get {
                return Resources.Cancel;
            }
        }

        /// メールなしメッセージ
        public string NoMailMessage {
            get {
                return Resources.NoMailMessage;
            }
        }

        /// EMMメールクライアントの開始処理
        public void StartEmmMailClient() {
            // Loading comes before navigation so the page starts with a filled list; LoadEmmMail
            // appends to mailList without clearing it first.
            LoadEmmMail();

            // The page receives this instance in its property dictionary under the key
            // EmmMailApplication.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["EmmMailApplication"] = this;
            // Without a session the mails are still loaded, but no page is shown.
            if (this.session != null) {
                this.session.GoToPage("resx://VelleDex/VelleDex.Resources/Menu", dict);
            }
        }

        /// メール削除処理
        public void DeleteMail() {
            // Both the session and the environment are needed; without either no dialog is shown
            // and nothing is deleted.
            if (this.session == null || MediaCenterEnvironment == null) {
                return;
            }
            const Int32 dialogTimeout = 10000;
            const Boolean dialogDefaultButton = true;
            // Waits up to 10000 ms with a default button. Only Ok goes on to delete; Cancel, a
            // timeout or a dialog closed without a button keeps the mail.
            DialogResult result = MediaCenterEnvironment.Dialog(
                Resources.DialogMessage,
                Resources.DialogCaption,
                new Object[] { DialogButtons.Ok, DialogButtons.Cancel },
                dialogTimeout,
                dialogDefaultButton,
                null,
                delegate(DialogResult dialogResult) { }
            );
            if (DialogResult.Ok != result) {
                return;
            }

            // 選択したメール削除処理を行う。
            if (this.selectedMail != null &&
                this.mailList.Contains(this.selectedMail)) {
                // Contains guards against a selection that is no longer in the list, in which case
                // nothing happens.
                try {
                    // The value is overwritten with an empty byte array rather than removed;
                    // LoadEmmMail skips zero-length values, so the mail stays hidden on later
                    // loads. CreateSubKey opens the key or creates it, and needs write access to
                    // the local-machine hive.
                    using (RegistryKey rCreateKey =
                        Registry.LocalMachine.CreateSubKey(regKeyName)) {
                        if (rCreateKey == null) {
                            return;
                        }
                        using (RegistryKey rCreateSubKey =
                            rCreateKey.CreateSubKey(this.selectedMail.BcasStr)) {
                            if (rCreateSubKey == null) {
                                return;
                            }
                            rCreateSubKey.SetValue(this.selectedMail.MailStr, new Byte[0]);
                        }
                    }
                    // The list changes only after the registry write succeeds, so any caught
                    // exception, or a null key above, leaves the mail listed and selected.
                    // Afterwards the first remaining item, the newest after sorting, is selected,
                    // or null when none remain.
                    this.mailList.Remove(this.selectedMail);
                    SelectMail((this.mailList.Count > 0) ?
                               (MailItem)this.mailList[0] : null);
                    // MailList still returns the same object, so the notice is raised by name to
                    // make bindings read it again.
                    FirePropertyChanged("MailList");
                }
                catch (SecurityException) {
                }
                catch (UnauthorizedAccessException) {
                }
                catch (ArgumentException) {
                }
                catch (IOException) {
                }
            }
        }

        /// メールの選択処理
        internal void SelectMail(MailItem mail) {
            // Called from MailItem.Select and DeleteMail. MailEmpty is announced only on null, the
            // one case here in which the list may just have become empty.
            this.selectedMail = mail;
            FirePropertyChanged("SelectedTitle");
            FirePropertyChanged("SelectedBody");
            if (mail == null) {
                FirePropertyChanged("MailEmpty");
            }
        }

        /// メールの読み込み処理
        /// 
        /// レジストリに格納されたEMMメールを復号し、日時の降順に並べる。
        private void LoadEmmMail() {
            // Expected layout: one subkey per card ID, each holding one binary value per mail ID.
            // A value is skipped if it is not a byte array, is empty (a deleted mail) or is 8192
            // bytes or longer, and also if it fails to decrypt or parse. Only IOException is
            // caught here.
            try {
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(this.regKeyName)) {
                    if (reg == null) {
                        return;
                    }
                    foreach (string cardId in reg.GetSubKeyNames()) {
                        using (RegistryKey mailReg = reg.OpenSubKey(cardId)) {
                            if (mailReg == null) {
                                continue;
                            }
                            foreach (string mailId in mailReg.GetValueNames()) {
                                byte[] byteBuf = mailReg.GetValue(mailId, null) as byte[];
                                if (byteBuf == null ||
                                    byteBuf.Length == 0 ||
                                    byteBuf.Length >= this.MaxMailLength) {
                                    continue;
                                }
                                byteBuf = Decrypt(byteBuf);
                                if (byteBuf == null) {
                                    continue;
                                }
                                long ticks;
                                string mailBody;
                                if (ParseMail(byteBuf, out ticks, out mailBody)) {
                                    mailList.Add(new MailItem(this, cardId, mailId, ticks, mailBody));
                                }
                            }
                        }
                    }
                    // Sort relies on MailItem.CompareTo, which puts the newest mail first.
                    mailList.Sort();
                }
            }
            catch (IOException) {
                // do nothing.
            }
        }

        /// EMMメール復号化処理
        /// 
        /// EMMメールを復号する。
        /// AESによる128ビットブロック暗号モードで復号する。
        private static byte[] Decrypt(byte[] srcBuffer) {
            // Layout: the first 16 bytes are the IV and the rest is ciphertext, so a 48-byte value
            // gives a 16-byte IV and 32 bytes of ciphertext. A buffer shorter than one block gives
            // null. Rijndael.Create defaults to 128-bit blocks, CBC mode and PKCS7 padding, and
            // the 16-byte key makes it AES-128.
            const int BLOCKLENGTH = 16;
            if (srcBuffer == null || srcBuffer.Length < BLOCKLENGTH) {
                return null;
            }

            MemoryStream srcMemory = null;
            MemoryStream dstMemory = null;
            CryptoStream ds = null;
            byte[] KEY = {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            };

            try {
                byte[] iv = new byte[BLOCKLENGTH];
                Array.Copy(srcBuffer, iv, iv.Length);
                byte[] srcArray = new byte[srcBuffer.Length - BLOCKLENGTH];
                Array.Copy(srcBuffer, BLOCKLENGTH, srcArray, 0, srcArray.Length);
                srcMemory = new MemoryStream(srcArray);
                dstMemory = new MemoryStream();
                Rijndael rin = Rijndael.Create();
                ds = new CryptoStream(srcMemory,
                                      rin.CreateDecryptor(KEY, iv),
                                      CryptoStreamMode.Read);
                // Reads in 1024-byte chunks until Read returns 0. Padding is checked on the final
                // block, where wrong data raises CryptographicException, which is caught below.
                byte[] dataArray = new byte[ 1024];
                while (true) {
                    int readSize = ds.Read(dataArray, 0, dataArray.Length);
                    if (readSize == 0) {
                        break;
                    }
                    dstMemory.Write(dataArray, 0, readSize);
                }
                return dstMemory.ToArray();
            }
            catch (CryptographicException) {
                // do nothing.
            }
            catch (UnauthorizedAccessException) {
                // do nothing.
            }
            catch (IOException) {
                // do nothing.
            }
            finally {
                if (ds != null) {
                    try {
                        ds.Close();
                    }
                    catch (CryptographicException) {
                        // A stream that failed to decrypt fails again as it closes.
                    }
                }
                if (srcMemory != null) {
                    srcMemory.Close();
                }
                if (dstMemory != null) {
                    dstMemory.Close();
                }
            }
            // Reached only after a caught exception, so every decrypt failure reaches the caller
            // as null.
            return null;
        }

        /// EMMメール解析処理
        private bool ParseMail(byte[] byteBuf, out long ticks, out string mailBody) {
            // Returns true only when the root /mail has a date element holding an Int64 and a body
            // whose decoded text is non-empty. Every other path sets the body to empty and the
            // ticks to zero.
            try {
                if (byteBuf == null || byteBuf.Length == 0) {
                    mailBody = string.Empty;
                    ticks = 0;
                    return false;
                }
                // EMMメール本文は UTF-16 で格納されている。
                char[] carray = new char[byteBuf.Length / 2];
                // Bytes are read as little-endian pairs, so 0x3C 0x00 gives U+003C. Because of the
                // halving above, an odd trailing byte is dropped.
                for (int i = 0; i < carray.Length; i++) {
                    carray[i] = (char)((byteBuf[2 * i + 1] << 8) | byteBuf[2 * i + 0]);
                }
                string str = new string(carray);

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(str);
                // XMLにメール本文を埋め込んで格納されている。
                XmlNode mail = xmlDoc.SelectSingleNode("/mail");
                // A root with any other name leaves mail null and falls through to the false
                // return at the end.
                if (mail != null) {
                    XmlElement dateElement = mail["date"];
                    if (dateElement == null) {
                        mailBody = string.Empty;
                        ticks = 0;
                        return false;
                    } else {
                        string date = dateElement.InnerText;
                        // The number becomes the file-time ticks passed to
                        // DateTime.FromFileTimeUtc in MailItem, counted in 100-nanosecond units.
                        ticks = Int64.Parse(date, CultureInfo.InvariantCulture);
                    }

                    XmlElement bodyElement = mail["body"];
                    if (bodyElement == null) {
                        mailBody = string.Empty;
                        ticks = 0;
                        return false;
                    } else {
                        string mailStrJIS8 = bodyElement.InnerText;
                        // The body element holds hex digits, not text.
                        mailBody = DecodeJIS8(mailStrJIS8);
                        // EMMメール本文をパースできなかった場合は、処理を抜けます。
                        if (String.IsNullOrEmpty(mailBody)) {
                            mailBody = string.Empty;
                            ticks = 0;
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (ArgumentException) {
                // dateElement.InnerTextがnullだった場合。
            }
            catch (FormatException) {
                // 数値をパースできなかった場合。
            }
            catch (XmlException) {
                // strが要素がないXMLフォーマットだった場合。
            }

            mailBody = string.Empty;
            ticks = 0;
            return false;
        }

        /// JIS8デコード処理
        ///
        /// 16進数表記のJIS8文字列をUTF16へ変換する。
        private string DecodeJIS8(string inputStr) {
            // Every two hex digits become one byte: "0E41" gives 0x0E 0x41, which the decoder
            // reads as LS1 and then 0x41 in G1, the alphanumeric set, giving "A". A lone trailing
            // digit is ignored and "00" ends the input early. Any pair that is not hex makes the
            // whole body empty, which ParseMail treats as a failed mail.
            List<Byte> jis8Buff = new List<Byte>();
            // 16進数表記を2文字ずつ2進数1バイトにおきかえる
            for (int i = 0; i + 1 < inputStr.Length; i += 2) {
                string parseStr = inputStr.Substring(i, 2);
                // 文字列を16進数でパースする。
                byte bValue = 0;
                if (byte.TryParse(parseStr, NumberStyles.HexNumber,
                                  CultureInfo.InvariantCulture, out bValue)) {
                    // 0はNULL文字
                    if (bValue == 0) {
                        break;
                    }
                    jis8Buff.Add(bValue);
                }
                // パースできない場合は、本文表記異常とする。
                else {
                    return string.Empty;
                }
            }
            return jis8decoder.Decode(jis8Buff.ToArray());
        }

        /// ページセッション
        private HistoryOrientedPageSession session;

        /// アド・インホスト
        private AddInHost host;

        /// メールのリスト
        private readonly ArrayListDataSet mailList;

        /// 現在選択されているメールアイテム
        private MailItem selectedMail;

        /// JIS8デコーダー
        private readonly JIS8Decoder jis8decoder;
    }
}
