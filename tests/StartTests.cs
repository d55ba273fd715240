/*
 * Launches the add-in over an empty mail store and checks three things: the host's single-instance
 * flag is set, the Menu page is reached with the model in its properties, and the model's labels
 * and no-mail message are as expected.
 */
using Microsoft.MediaCenter.Hosting;
using Xunit;

namespace VelleDex.Tests {
    public class StartTests {
        [Fact]
        public void LaunchGoesToTheMenuPageWithTheApplication() {
            Launcher.ClearMails();
            AddInHost host = new AddInHost();
            var page = Launcher.Launch(host);

            Assert.True(host.ApplicationContext.SingleInstance);
            Assert.Equal("resx://VelleDex/VelleDex.Resources/Menu", page.Item1);
            Assert.Contains("EmmMailApplication=\"$Required\"", page.Item2);
            EmmMailApplication application = (EmmMailApplication)page.Item3["EmmMailApplication"];
            Assert.True(application.MailEmpty);
            Assert.Equal("EMMメール", application.MainTitleLabel);
            Assert.Equal("タイトル", application.TitleLabel);
            Assert.Equal("日時", application.DateLabel);
            Assert.Equal("削除", application.DeleteLabel);
            Assert.Equal("キャンセル", application.CancelLabel);
            Assert.Equal("メールはありません。", application.NoMailMessage);
        }
    }
}
