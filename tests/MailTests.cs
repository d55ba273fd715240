using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.MediaCenter.Hosting;
using Microsoft.Win32;
using Xunit;

namespace VelleDex.Tests {
    /// Jobs 2, 4 and 5 on mails stored by the tuner's stand-in, through the add-in as Media Center starts it.
    public class MailTests {
        private const long Newest = 134396388000000000L;
        /// <summary>
        /// One day in 100-nanosecond ticks (86400 seconds times ten million), the unit of the
        /// file-time dates stored in each mail.
        /// </summary>
        private const long Day = 864000000000L;

        public MailTests() {
            // xUnit builds a new instance for each test, so every test starts with no stored mail.
            Launcher.ClearMails();
        }

        private static void Store(string cardId, string mailId, long date, string body) {
            // The date goes in as its decimal file-time count and the body as a string of
            // hexadecimal pairs.
            EmmMailStore.Program.Store(cardId, mailId,
                "<mail><date>" + date + "</date><body>" + body + "</body></mail>");
        }

        /// The stored bytes; Mono drops a value of no bytes when it reloads the key, so that reads as none.
        private static byte[] StoredValue(string cardId, string mailId) {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Launcher.MailKey + @"\" + cardId)) {
                // A missing value also gives null and reads as empty, so a deleted mail passes
                // Assert.Empty whether its value was emptied or removed.
                return (byte[])key.GetValue(mailId) ?? new byte[0];
            }
        }

        /// あいう (newest), 亜 (its 00 pair ends the text) and AB after LS1 (oldest).
        private static void StoreThree() {
            Store("card1", "old", Newest - 2 * Day, "0E41420F");
            Store("card1", "new", Newest, "A2A4A6");
            // Dates a day apart across two cards, so newest first the titles run あいう, 亜, AB.
            Store("card2", "mid", Newest - Day, "3021003022");
        }

        private static string[] Titles(EmmMailApplication application) {
            return application.MailList.Cast<MailItem>().Select(m => m.Title).ToArray();
        }

        private static List<string> Announced(EmmMailApplication application) {
            List<string> names = new List<string>();
            // The returned list keeps filling as the model raises PropertyChanged later, in the
            // order the events arrive.
            application.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            return names;
        }

        /// Selects a mail and deletes it, answering the dialog with answer.
        private static void Delete(EmmMailApplication application, int index, string answer) {
            ((MailItem)application.MailList[index]).Select();
            Console.SetIn(new StringReader(answer + "\n"));
            application.DeleteMail();
        }

        [Fact]
        public void ReadListsNewestFirstAndLeavesOutBadMails() {
            StoreThree();
            string five = "A2A4A6A8AA";
            // A line break between five and twenty characters: the test expects the part after it
            // as the title, and both lines joined by Environment.NewLine as the body.
            Store("card1", "long", Newest - 3 * Day, five + "0D" + five + five + five + five);
            Store("card1", "large", Newest, "A2" + new string('0', 4100));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Launcher.MailKey + @"\card2")) {
                key.SetValue("empty", new byte[0]);
                key.SetValue("undecryptable", Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());
            }
            EmmMailStore.Program.Store("card2", "notxml", "mail");
            EmmMailStore.Program.Store("card2", "nomail", "<post><date>1</date><body>A2</body></post>");
            EmmMailStore.Program.Store("card2", "nodate", "<mail><body>A2</body></mail>");
            EmmMailStore.Program.Store("card2", "textdate", "<mail><date>x</date><body>A2</body></mail>");
            Store("card2", "badhex", Newest, "A2ZZ");
            Store("card2", "nothing", Newest, "9041");

            EmmMailApplication application = Launcher.Start(new AddInHost());

            string twenty = "あいうえおあいうえおあいうえおあいうえお";
            // Exactly four titles are expected, so every other value stored above, including the
            // large one and those dated Newest, is left out of the list.
            Assert.Equal(new[] { "あいう", "亜", "AB", twenty }, Titles(application));
            Assert.Equal("あいうえお" + Environment.NewLine + twenty, ((MailItem)application.MailList[3]).Body);
            Assert.Equal(DateTime.FromFileTimeUtc(Newest).ToLongDateString(),
                         ((MailItem)application.MailList[0]).Date);
        }

        [Fact]
        public void SelectShowsTheMail() {
            StoreThree();
            EmmMailApplication application = Launcher.Start(new AddInHost());
            // Subscribed after the launch, so only the selection's own notifications are recorded.
            List<string> names = Announced(application);

            ((MailItem)application.MailList[1]).Select();

            Assert.Equal("亜", application.SelectedTitle);
            Assert.Equal("亜", application.SelectedBody);
            Assert.Equal(new[] { "SelectedTitle", "SelectedBody" }, names);
        }

        [Fact]
        public void DeleteCancelledOrClosedKeepsTheMail() {
            StoreThree();
            EmmMailApplication application = Launcher.Start(new AddInHost());
            Delete(application, 1, "Cancel");
            // A dialog closed without a button, as by its timeout, deletes nothing either.
            Delete(application, 1, "");

            Assert.Equal(3, application.MailList.Count);
            Assert.NotEmpty(StoredValue("card2", "mid"));
        }

        [Fact]
        public void DeleteEmptiesTheValueAndSelectsTheNewestLeft() {
            StoreThree();
            EmmMailApplication application = Launcher.Start(new AddInHost());
            Delete(application, 0, "Ok");

            // Index 0 was the newest mail, card1's new, so that value is the one emptied.
            Assert.Empty(StoredValue("card1", "new"));
            Assert.Equal(new[] { "亜", "AB" }, Titles(application));
            Assert.Equal("亜", application.SelectedTitle);
            // A fresh launch rereads the registry, so the deletion has to last in the stored
            // values and not only in the model.
            application = Launcher.Start(new AddInHost());
            Assert.Equal(new[] { "亜", "AB" }, Titles(application));

            // The last mail: nothing is left to select and MailEmpty is announced.
            Launcher.ClearMails();
            Store("card2", "mid", Newest, "3021");
            application = Launcher.Start(new AddInHost());
            List<string> names = Announced(application);
            Delete(application, 0, "ok");

            Assert.True(application.MailEmpty);
            Assert.Contains("MailEmpty", names);
        }
    }
}
