/*
 * Serves as the Media Center entry point: Launch marks the add-in single-instance, creates the
 * page session and passes it with the host to a new EmmMailApplication, which loads mail and opens
 * the menu page.
 */
using System;
using System.Collections.Generic;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;


namespace VelleDex {
    public class MyAddIn: IAddInModule, IAddInEntryPoint {
        #region IAddInModule Members

        /// IAddInModule.Initialize
        public void Initialize(Dictionary<String,Object> appInfo,
                               Dictionary<string,object> entryPointInfo) {
        }

        /// IAddInModule.Uninitialize
        public void Uninitialize() {
        }

        /// IAddInEntryPoint.Launch
        public void Launch(AddInHost host) {
            // Without a host or context this step is skipped, but the mail client still starts.
            if (host != null && host.ApplicationContext != null) {
                // SingleInstanceプロパティを「true」にすることにより、Media Center内での
                // アド・インの動作が、シングルインスタンスに設定される。
                host.ApplicationContext.SingleInstance = true;
            }
            // Each Launch replaces the static session with a new one.
            s_session = new HistoryOrientedPageSession();
            // ここでmyAddInインスタンスを作る
            // インスタンスには、セッションと、アド・インホストが参照される。
            EmmMailApplication myAddIn = new EmmMailApplication(s_session, host);

            // アプリケーションのエントリ処理
            // メニューページに移動して、メールメニューを表示する。
            myAddIn.StartEmmMailClient();
        }
        #endregion

        /// シングルトンのセッションの参照
        private static HistoryOrientedPageSession s_session;
    }
}
