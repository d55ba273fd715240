// Stand-in for Media Center's Microsoft.MediaCenter.UI namespace: only the members that the
// add-in calls.
using System.Collections;
using System.ComponentModel;

namespace Microsoft.MediaCenter.UI {
    /// ページにバインドされるモデル
    public class ModelItem : INotifyPropertyChanged {
        /// プロパティ変更通知
        public event PropertyChangedEventHandler PropertyChanged;

        /// プロパティ変更を通知する。
        protected void FirePropertyChanged(string property) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// ページにバインドされるリスト
    public class ArrayListDataSet : ArrayList {
    }
}
