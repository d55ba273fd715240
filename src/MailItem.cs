/*
 * Holds one decoded mail: the card and mail IDs that locate its registry value, a UTC date built
 * from file-time ticks, the body, and a title made from the body. Select sends the item back to
 * its EmmMailApplication as the current mail, and CompareTo gives the newest-first order used when
 * the list is sorted.
 */
using System;

namespace VelleDex {
    /// EMMメールアイテムクラス
    public sealed class MailItem : IComparable {
        /// コンストラクタ
        public MailItem(EmmMailApplication mailClient, string bcasStr,
                        string mailStr, long ticks, string body) {
            this.mailClient = mailClient;
            this.bcasStr = bcasStr;
            this.mailStr = mailStr;
            this.body = body;
            // Ticks outside the file-time range make FromFileTimeUtc throw, and the item is not
            // built.
            this.date = DateTime.FromFileTimeUtc(ticks);
            // Title文字列を作成する。
            string line = body.Replace(Environment.NewLine, string.Empty);
            if (!string.IsNullOrEmpty(line) && line.Length > 20) {
                title = line.Substring(0, 20);
            } else {
                title = line;
            }
        }

        /// Body
        public string Body {
            get {
                return body;
            }
        }

        /// 日時
        public string Date {
            get {
                // Formatted on each read with the current culture's long date pattern; the value
                // stays in UTC.
                return date.ToLongDateString();
            }
        }

        /// タイトル文字列
        public string Title {
            get {
                return title;
            }
        }

        /// BCASカードID
        internal string BcasStr {
            get {
                return bcasStr;
            }
        }

        /// EMMメールID
        internal string MailStr {
            get {
                return mailStr;
            }
        }

        /// mailClientの選択メール切り替え
        public void Select() {
            // Updates the client's selection, which raises the change notices for the title and
            // body.
            mailClient.SelectMail(this);
        }

        /// IComparable.CompareTo
        public int CompareTo(object obj) {
            // Throws for an argument that is not a MailItem. The result is the other date minus
            // this one in whole seconds: with this at 10:00 and the other at 10:05 it is 300, so
            // this sorts after the other.
            MailItem mailItem = obj as MailItem;
            if (mailItem == null) {
                throw new ArgumentException(
                    "Argument not a MailItem");
            }
            // 降順ソート
            return (int)(mailItem.date - this.date).TotalSeconds;
        }

        /// 日時
        private readonly DateTime date;

        /// mailClientのインスタンス
        private readonly EmmMailApplication mailClient;

        /// BCASカードID
        private readonly string bcasStr;
        /// EMMメールID
        private readonly string mailStr;
        /// タイトル文字列
        private readonly string title;
        /// 本文文字列
        private readonly string body;
    }
}
