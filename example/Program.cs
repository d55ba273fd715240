// Does Media Center's part on the console: loads MyAddIn, shows the Menu page that its session goes
// to as the page would, and takes the viewer's keys from standard input.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.MediaCenter.Hosting;
using VelleDex;

namespace Example {
    /// コンソールのMedia Center
    public static class Program {
        /// ページに渡されたアプリケーション
        private static EmmMailApplication application;

        /// 番号: メールを読む, d: 削除, q: 終了
        public static void Main() {
            // Writes UTF-8 without a byte order mark, so the Japanese labels and mail text reach
            // the console with no stray marker in front.
            Console.OutputEncoding = new UTF8Encoding(false);
            // Subscribed before Launch, because the launch goes to the Menu page and raises
            // PageShown during that call; subscribing later would leave application null when the
            // first key is read.
            HistoryOrientedPageSession.PageShown += ShowPage;
            MyAddIn addIn = new MyAddIn();
            addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            addIn.Launch(new AddInHost());

            string line;
            // Stops at end of input or a line of q; a line that is neither d nor a listed number
            // does nothing.
            while ((line = Console.ReadLine()) != null && line.Trim() != "q") {
                int number;
                if (line.Trim() == "d") {
                    // The delete dialog reads its answer from the same standard input, so the
                    // viewer's next line answers it.
                    application.DeleteMail();
                }
                else if (int.TryParse(line, out number) &&
                         0 < number && number <= application.MailList.Count) {
                    ((MailItem)application.MailList[number - 1]).Select();
                }
            }
            addIn.Uninitialize();
        }

        /// ページの表示
        private static void ShowPage(string source, string markup,
                                     IDictionary<string, object> properties) {
            // The page's properties carry the model under this key; it is kept so Main can act on
            // it.
            application = (EmmMailApplication)properties["EmmMailApplication"];
            application.PropertyChanged += ShowChange;
            ShowList();
        }

        /// モデルが通知した変更の表示
        private static void ShowChange(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "SelectedTitle") {
                Console.WriteLine("{0}: {1}", application.TitleLabel, application.SelectedTitle);
            }
            else if (e.PropertyName == "SelectedBody") {
                Console.WriteLine(application.SelectedBody);
            }
            else if (e.PropertyName == "MailList" || e.PropertyName == "MailEmpty") {
                // A changed list and a changed empty state both redraw the whole list.
                ShowList();
            }
        }

        /// メール一覧の表示
        private static void ShowList() {
            Console.WriteLine("== {0} ==", application.MainTitleLabel);
            if (application.MailEmpty) {
                Console.WriteLine(application.NoMailMessage);
                return;
            }
            Console.WriteLine("    {0} / {1}", application.DateLabel, application.TitleLabel);
            for (int i = 0; i < application.MailList.Count; i++) {
                MailItem mail = (MailItem)application.MailList[i];
                // Numbers start at 1 and are right-aligned to two places; Main subtracts 1 to
                // reach the same item.
                Console.WriteLine("{0,2}. {1} / {2}", i + 1, mail.Date, mail.Title);
            }
        }
    }
}
