// Stand-in for Media Center's Microsoft.MediaCenter namespace: only the members that the add-in
// calls. The dialog is shown on the console and answered on standard input.
using System;

namespace Microsoft.MediaCenter {
    /// ダイアログの結果
    public enum DialogResult {
        /// ボタンなしで閉じた
        None,
        /// OK
        Ok,
        /// キャンセル
        Cancel,
    }

    /// ダイアログのボタン
    public enum DialogButtons {
        /// OK
        Ok,
        /// キャンセル
        Cancel,
    }

    /// ダイアログが閉じられたときのコールバック
    public delegate void DialogClosedCallback(DialogResult result);

    /// Media Centerの環境
    public class MediaCenterEnvironment {
        /// <summary>
        /// Shows caption, text and buttons on the console and reads the button typed. A line that
        /// names none of the buttons, or the end of input, closes the dialog with no button: None.
        /// Timeout, modality and image are not used.
        /// </summary>
        public DialogResult Dialog(string text, string caption, object[] buttons, int timeout,
                                   bool modal, string imagePath, DialogClosedCallback callback) {
            Console.WriteLine("[{0}] {1}", caption, text);
            Console.WriteLine(string.Join(" / ", Array.ConvertAll(buttons, Convert.ToString)));
            string typed = (Console.ReadLine() ?? string.Empty).Trim();
            DialogResult result = DialogResult.None;
            foreach (object button in buttons) {
                if (string.Equals(button.ToString(), typed, StringComparison.OrdinalIgnoreCase)) {
                    result = (DialogResult)Enum.Parse(typeof(DialogResult), button.ToString());
                }
            }
            if (callback != null) {
                callback(result);
            }
            return result;
        }
    }
}
