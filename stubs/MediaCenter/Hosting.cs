// Stand-in for Media Center's Microsoft.MediaCenter.Hosting namespace: only the members that the
// add-in calls. GoToPage hands the page to whatever shows pages through PageShown.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Microsoft.MediaCenter.Hosting {
    /// アド・インのモジュール
    public interface IAddInModule {
        /// 初期化
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        /// 終了
        void Uninitialize();
    }

    /// アド・インのエントリポイント
    public interface IAddInEntryPoint {
        /// 起動
        void Launch(AddInHost host);
    }

    /// アプリケーションのコンテキスト
    public class ApplicationContext {
        /// シングルインスタンス
        public bool SingleInstance { get; set; }
    }

    /// アド・インホスト
    public class AddInHost {
        private readonly MediaCenterEnvironment mediaCenterEnvironment = new MediaCenterEnvironment();
        private readonly ApplicationContext applicationContext = new ApplicationContext();

        /// MediaCenterEnvironment
        public MediaCenterEnvironment MediaCenterEnvironment {
            get {
                return this.mediaCenterEnvironment;
            }
        }

        /// ApplicationContext
        public ApplicationContext ApplicationContext {
            get {
                return this.applicationContext;
            }
        }
    }

    /// ページセッション
    public class HistoryOrientedPageSession {
        /// <summary>
        /// Raised by GoToPage with the page's address, its markup and the properties handed to it.
        /// </summary>
        public static event Action<string, string, IDictionary<string, object>> PageShown;

        /// <summary>
        /// Resolves resx://Assembly/BaseName/Key through that assembly's ResourceManager and shows
        /// the page; throws when the address names no markup.
        /// </summary>
        public void GoToPage(string source, IDictionary<string, object> properties) {
            string[] parts = source.Substring("resx://".Length).Split('/');
            ResourceManager resources = new ResourceManager(parts[1], Assembly.Load(parts[0]));
            byte[] markup = resources.GetObject(parts[2]) as byte[];
            if (markup == null) {
                throw new ArgumentException("No page markup at " + source, "source");
            }
            if (PageShown != null) {
                PageShown(source, Encoding.UTF8.GetString(markup), properties);
            }
        }
    }
}
