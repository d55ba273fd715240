/*
 * Turns an ARIB-style 8-bit coded byte stream into text. Decode keeps four designated sets, G0 to
 * G3, and two invoked areas, GL and GR. It sends each byte to shift, escape or control handling,
 * or passes graphic bytes to the CharTable invoked for their range. The CharTable subclasses
 * append to one static StringBuilder; Decode resets it through CharTable.Initialize before reading
 * and returns its contents through GetResult. Only the kanji, alphanumeric, hiragana and katakana
 * sets produce output. Other sets, DRCS among them, map to a table that drops its input, and
 * display controls are skipped along with their parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace VelleDex {
    // ARIB STD B10 Table.3-1 コード表駆動用の中間コード
    public enum CharTableCode : byte {
        /// KANJI
        Kanji = 0x42,
        /// ALPHANUMERIC
        Eisuu = 0x4A,
        /// HIRAGANA
        Hiragana = 0x30,
        /// KATAKANA
        Katakana = 0x31,
        /// モザイクA
        MosaicA = 0x32,
        /// モザイクB
        MosaicB = 0x33,
        /// モザイクC
        MosaicC = 0x34,
        /// モザイクD
        MosaicD = 0x35,
        /// プロポーショナル英数
        ProportionalEisuu = 0x36,
        /// プロポーショナルひらがな
        ProportionalHiragana = 0x37,
        /// プロポーショナルカタカナ
        ProportionalKatakana = 0x38,
        /// JIS X 0201 カタカナ
        JISX0201Katakana = 0x49,
        /// JIS 互換漢字第1水準
        JISCompatibleKanji1 = 0x39,
        /// JIS 互換漢字第2水準
        JISCompatibleKanji2 = 0x3A,
        /// 追加シンボル
        Kigou = 0x3B,

        /// DRCS-0
        DRCS0 = 0x40,
        /// DRCS-1
        DRCS1 = 0x41,
        /// DRCS-2
        DRCS2 = 0x42,
        /// DRCS-3
        DRCS3 = 0x43,
        /// DRCS-4
        DRCS4 = 0x44,
        /// DRCS-5
        DRCS5 = 0x45,
        /// DRCS-6
        DRCS6 = 0x46,
        /// DRCS-7
        DRCS7 = 0x47,
        /// DRCS-8
        DRCS8 = 0x48,
        /// DRCS-9
        DRCS9 = 0x49,
        /// DRCS-10
        DRCSA = 0x4A,
        /// DRCS-11
        DRCSB = 0x4B,
        /// DRCS-12
        DRCSC = 0x4C,
        /// DRCS-13
        DRCSD = 0x4D,
        /// DRCS-14
        DRCSE = 0x4E,
        /// DRCS-15
        DRCSF = 0x4F,
        /// マクロ
        MACRO = 0x70,

        /// なし
        NONE = 0x00,
    }

    // ControlCode
    public enum ControlCode : byte {
        /// NUL
        NUL = 0x00,
        /// BEL
        BEL = 0x07,
        /// APB
        APB = 0x08,
        /// APF
        APF = 0x09,
        /// APD
        APD = 0x0A,
        /// APU
        APU = 0x0B,
        /// CS
        CS = 0x0C,
        /// APR
        APR = 0x0D,
        /// LS1
        LS1 = 0x0E,
        /// LS0
        LS0 = 0x0F,
        /// PAPF
        PAPF = 0x16,
        /// CAN
        CAN = 0x18,
        /// SS2
        SS2 = 0x19,
        /// ESC
        ESC = 0x1B,
        /// APS
        APS = 0x1C,
        /// SS3
        SS3 = 0x1D,
        /// RS
        RS = 0x1E,
        /// US
        US = 0x1F,
        /// SP
        SP = 0x20,
        /// DEL
        DEL = 0x7F,
        /// BKF
        BKF = 0x80,
        /// RDF
        RDF = 0x81,
        /// GRF
        GRF = 0x82,
        /// YLF
        YLF = 0x83,
        /// BLF
        BLF = 0x84,
        /// MGF
        MGF = 0x85,
        /// CNF
        CNF = 0x86,
        /// WHF
        WHF = 0x87,
        /// SSZ
        SSZ = 0x88,
        /// MSZ
        MSZ = 0x89,
        /// NSZ
        NSZ = 0x8A,
        /// SZX
        SZX = 0x8B,
        /// COL
        COL = 0x90,
        /// FLC
        FLC = 0x91,
        /// CDC
        CDC = 0x92,
        /// POL
        POL = 0x93,
        /// WMM
        WMM = 0x94,
        /// MACRO
        MACRO = 0x95,
        /// HLC
        HLC = 0x97,
        /// RPC
        RPC = 0x98,
        /// SPL
        SPL = 0x99,
        /// STL
        STL = 0x9A,
        /// CSI
        CSI = 0x9B,
        /// TIME
        TIME = 0x9D,
    }

    /// JIS8デコードを担当するクラス
    public class JIS8Decoder {
        /// JIS8文字列
        private Queue<byte> jis8input;

        /// 符号集合
        private CharTable GR;
        /// <summary>
        /// GL and GR hold the table of the G slot that glSlot and grSlot number. An ESC that
        /// designates a new set into that slot changes GL or GR at once.
        /// </summary>
        private CharTable GL;
        /// <summary>
        /// Designated sets; the HandleESC overloads replace them.
        /// </summary>
        private CharTable G0;
        private CharTable G1;
        private CharTable G2;
        private CharTable G3;
        /// <summary>
        /// Set to 0 and 2 at the start of every Decode, so GL begins as G0 (kanji) and GR as G2
        /// (hiragana).
        /// </summary>
        private int glSlot;
        private int grSlot;

        /// JIS8デコード処理
        ///
        /// JIS8バイト列を文字列に変換する。
        public String Decode(byte[] buf) {
            // Each call starts from the initial sets, whatever the previous call left.
            G0 = CharTable.LookUpGSetTable(CharTableCode.Kanji);
            G1 = CharTable.LookUpGSetTable(CharTableCode.Eisuu);
            G2 = CharTable.LookUpGSetTable(CharTableCode.Hiragana);
            G3 = CharTable.LookUpGSetTable(CharTableCode.Katakana);
            GL = G0;
            GR = G2;
            glSlot = 0;
            grSlot = 2;
            // Must come after the lookups and before reading: it clears the shared output and any
            // pending kanji lead byte.
            CharTable.Initialize();
            jis8input = new Queue<byte>(buf);
            // Byte dispatch: 0x0F and 0x0E lock G0 or G1 into GL, 0x19 and 0x1D shift for one
            // character, 0x1B starts an escape, 0x0D appends a newline, 0x21–0x7E go to GL and
            // 0xA1–0xFE go to GR.
            while (jis8input.Count > 0) {
                byte b = jis8input.Dequeue();
                if (b == (byte)ControlCode.LS0) {
                    GL = G0;
                    glSlot = 0;
                }
                else if (b == (byte)ControlCode.LS1) {
                    GL = G1;
                    glSlot = 1;
                }
                // SS2
                else if (b == (byte)ControlCode.SS2) {
                    HandleSingleShift(G2);
                }
                // SS3
                else if (b == (byte)ControlCode.SS3) {
                    HandleSingleShift(G3);
                }
                // ESC
                else if (b == (byte)ControlCode.ESC) {
                    HandleESC();
                    CharTable[] gSets = { G0, G1, G2, G3 };
                    GL = gSets[glSlot];
                    GR = gSets[grSlot];
                }
                // CR
                else if (b == (byte)ControlCode.APR) {
                    CharTable.Append(System.Environment.NewLine);
                }
                // GL
                else if (0x20 < b && b < 0x7f) {
                    GL.ProcessInput(b);
                }
                // GR 最上位ビットを抹消する。
                else if (0xA0 < b && b < 0xff) {
                    // For example, 0xB0 reaches GR as 0x30, the same code as in the GL range.
                    GR.ProcessInput((byte)(b & 0x7F));
                }
                // 表示不要な制御文字を受信
                else if (Enum.IsDefined(typeof(ControlCode), b)) {
                    // Every other byte, including 0x20, 0x7F, 0xA0 and 0xFF, appends nothing. A
                    // defined control code may also swallow its parameters, and the returned flag
                    // is not used.
                    IgnoreControlCommand((ControlCode)b);
                }
            }
            return CharTable.GetResult();
        }

        /// SS2 SS3解析処理
        ///
        /// SS2 SS3の処理を行う。
        private void HandleSingleShift(CharTable tempGL) {
            // Only the next byte is shifted. A GL-range byte goes to the given G2 or G3 table, but
            // a GR-range byte goes to the current GR. Any other byte, or the end of input, is
            // dropped.
            if (jis8input.Count > 0) {
                byte n2 = jis8input.Dequeue();
                if (0x20 < n2 && n2 < 0x7f) {
                    tempGL.ProcessInput(n2);
                }
                else if (0xA0 < n2 && n2 < 0xff) {
                    this.GR.ProcessInput((byte)(n2 & 0x7F));
                }
            }
        }

        /// パラメータ無視処理
        ///
        /// n文字分のパラメータを無視する。
        private bool SkipParameter(int n) {
            // Consumes up to n bytes. It returns false if input ran out first, having already
            // consumed whatever was left.
            for (int i = 0; i < n; i++) {
                if (jis8input.Count > 0) {
                    jis8input.Dequeue();
                }
                else {
                    return false;
                }
            }
            return true;
        }

        /// 可変パラメータ無視処理
        ///
        /// 第1パラメータが0x20の場合 さらに1文字分のパラメータを無視する。
        private bool SkipParameterVarLength() {
            // Used by COL and CDC: a first parameter of 0x20 means one more byte follows, so 0x20
            // 0x41 takes two bytes and 0x48 takes one.
            if (jis8input.Count > 0) {
                byte n = jis8input.Dequeue();
                if (n == 0x20) {
                    if (jis8input.Count > 0) {
                        jis8input.Dequeue();
                        return true;
                    }
                    else {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// CSIパラメータ無視処理
        ///
        /// CSIパラメータと終端文字を無視する。
        /// 終端文字が存在すればtrueを返す。
        private bool SkipParameterCSI() {
            // Consumes bytes up to and including the first whose high nibble is 4, 5 or 6, that is
            // 0x40–0x6F. For 0x33 0x3B 0x53 it stops after 0x53; with no such byte it empties the
            // input.
            while (jis8input.Count > 0) {
                byte n = jis8input.Dequeue();
                n >>= 4;
                if (n == 0x4 || n == 0x5 || n == 0x6) {
                    return true;
                }
            }
            return false;
        }

        /// パラメータ無視判定処理
        ///
        /// 表示に必要ない制御文字のパラメータを読み飛ばす。読み飛ばせない場合はfalseを返す。
        private bool IgnoreControlCommand(ControlCode c) {
            // Codes not listed, such as BEL, SP or 0x80–0x87, consume nothing and give false.
            switch (c) {
            case ControlCode.PAPF:          // 0x16
                return this.SkipParameter(1);
            case ControlCode.APS:           // 0x1C
                return this.SkipParameter(2);
            case ControlCode.SZX:           // 0x8B
                return this.SkipParameter(1);
            case ControlCode.COL:           // 0x90
                return this.SkipParameterVarLength();
            case ControlCode.FLC:           // 0x91
                return this.SkipParameter(1);
            case ControlCode.CDC:           // 0x92
                return this.SkipParameterVarLength();
            case ControlCode.POL:           // 0x93
                return this.SkipParameter(1);
            case ControlCode.WMM:           // 0x94
                return this.SkipParameter(1);
            case ControlCode.HLC:           // 0x97
                return this.SkipParameter(1);
            case ControlCode.RPC:           // 0x98
                return this.SkipParameter(1);
            case ControlCode.CSI:           // 0x9B
                return this.SkipParameterCSI();
            case ControlCode.TIME:          // 0x9D
                return this.SkipParameter(2);
            default:
                break;
            }
            return false;
        }

        /// エスケープ処理
        ///
        /// エスケープシーケンスの相対GSET呼び出し、絶対GSET呼び出し。
        private void HandleESC() {
            // Reads one byte at a time and tries the one-, two-, three- and four-byte forms in
            // turn, so the shortest matching form wins. Bytes read by a failed try stay consumed,
            // and an unknown escape eats up to four bytes. For ESC 0x24 0x29 0x4A: 0x24 matches no
            // one-byte form, 0x29 is not a final byte, so the three-byte form puts the
            // alphanumeric table in G1.
            byte c0 = 0;
            byte c1 = 0;
            byte c2 = 0;
            if (jis8input.Count > 0 && this.HandleESC(c0 = jis8input.Dequeue())) {
                return;
            }
            if (jis8input.Count > 0 && this.HandleESC(c0, c1 = jis8input.Dequeue())) {
                return;
            }
            if (jis8input.Count > 0 && this.HandleESC(c0, c1, c2 = jis8input.Dequeue())) {
                return;
            }
            if (jis8input.Count > 0 && this.HandleESC(c0, c1, c2, jis8input.Dequeue())) {
                return;
            }
        }

        /// 1バイトESC処理
        private bool HandleESC(byte c0) {
            // Locking shifts: each one sets GL or GR and its slot together, which keeps Decode's
            // rebuild from the slots consistent.
            if (c0 == 0x6E) {        // LS2
                this.GL = this.G2;
                this.glSlot = 2;
                return true;
            }
            else if (c0 == 0x6F) {   // LS3
                this.GL = this.G3;
                this.glSlot = 3;
                return true;
            }
            else if (c0 == 0x7E) {   // LS1R
                this.GR = this.G1;
                this.grSlot = 1;
                return true;
            }
            else if (c0 == 0x7D) {   // LS2R
                this.GR = this.G2;
                this.grSlot = 2;
                return true;
            }
            else if (c0 == 0x7C) {   // LS3R
                this.GR = this.G3;
                this.grSlot = 3;
                return true;
            }
            return false;
        }

        /// 2バイトESC処理
        private bool HandleESC(byte c0, byte c1) {
            // c1 must be a final byte. ESC 0x28 0x4A puts the alphanumeric table in G0, and 0x24
            // followed by a final byte also designates G0.
            if (CharTable.IsFinalByte(c1)) {
                if (c0 == 0x28) {                    // GSET G0 rev1
                    this.G0 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
                else if (c0 == 0x29) {              // GSET G1 rev1
                    this.G1 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
                else if (c0 == 0x2A) {              // GSET G2 rev1
                    this.G2 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
                else if (c0 == 0x2B) {              // GSET G3 rev1
                    this.G3 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
                else if (c0 == 0x24) {              // GSET G0:0x42　または　0x4A 
                    this.G0 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
            }
            return false;
        }

        /// 3バイトESC処理
        private bool HandleESC(byte c0, byte c1, byte c2) {
            // The forms with 0x20 as second byte designate DRCS, for which LookUpDRCSTable always
            // gives the dropping table.
            if (CharTable.IsFinalByte(c2)) {
                if (c0 == 0x24 && c1 == 0x29) {
                    this.G1 = CharTable.LookUpGSetTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x24 && c1 == 0x2A) {
                    this.G2 = CharTable.LookUpGSetTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x24 && c1 == 0x2B) {
                    this.G3 = CharTable.LookUpGSetTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x28 && c1 == 0x20) { // GSET G0 DRCS
                    this.G0 = CharTable.LookUpDRCSTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x29 && c1 == 0x20) { // GSET G1 DRCS
                    this.G1 = CharTable.LookUpDRCSTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x2A && c1 == 0x20) { // GSET G2 DRCS
                    this.G2 = CharTable.LookUpDRCSTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x2B && c1 == 0x20) { // GSET G3 DRCS
                    this.G3 = CharTable.LookUpDRCSTable((CharTableCode)c2);
                    return true;
                }
            }
            return false;
        }

        /// 4バイトESC処理
        private bool HandleESC(byte c0, byte c1, byte c2, byte c3) {
            // Each of these four DRCS designations into G0–G3 also ends in the dropping table.
            if (CharTable.IsFinalByte(c3)) {
                if (c0 == 0x24 && c1 == 0x28 && c2 == 0x20) {
                    this.G0 = CharTable.LookUpDRCSTable((CharTableCode)c3);
                    return true;
                }
                else if (c0 == 0x24 && c1 == 0x29 && c2 == 0x20) {
                    this.G1 = CharTable.LookUpDRCSTable((CharTableCode)c3);
                    return true;
                }
                else if (c0 == 0x24 && c1 == 0x2A && c2 == 0x20) {
                    this.G2 = CharTable.LookUpDRCSTable((CharTableCode)c3);
                    return true;
                }
                else if (c0 == 0x24 && c1 == 0x2B && c2 == 0x20) {
                    this.G3 = CharTable.LookUpDRCSTable((CharTableCode)c3);
                    return true;
                }
            }
            return false;
        }

        // JIS8コード表
        internal abstract class CharTable {
            /// <summary>
            /// Tables are shared across all decoders and calls. A KanjiTable holding half a pair
            /// keeps it into the next byte it receives in the same Decode call.
            /// </summary>
            private static readonly Dictionary<CharTableCode, CharTable> dictionary;
            /// <summary>
            /// Stands for every set that is missing from dictionary; it appends nothing.
            /// </summary>
            private static readonly CharTable defaultTable;
            /// <summary>
            /// The one output buffer all tables write to; Initialize replaces it.
            /// </summary>
            private static StringBuilder output;

            abstract internal void ProcessInput(byte b);

            /// <summary>
            /// Codes left out, such as the mosaic, additional symbol and JIS X 0201 katakana sets,
            /// fall back to defaultTable. The kanji codes get separate KanjiTable instances, so
            /// each keeps its own pending lead byte.
            /// </summary>
            static CharTable() {
                dictionary = new Dictionary<CharTableCode, CharTable>();
                defaultTable = new NotImplementedTable();
                output = new StringBuilder();
                // KanjiTable asks for code page 20932, which Mono offers only through this provider.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                dictionary[CharTableCode.Kanji] = new KanjiTable();
                dictionary[CharTableCode.Eisuu] = new EisuuTable();
                dictionary[CharTableCode.Hiragana] = new HiraganaTable();
                dictionary[CharTableCode.Katakana] = new KatakanaTable();
                dictionary[CharTableCode.JISCompatibleKanji1] = new KanjiTable();
                dictionary[CharTableCode.JISCompatibleKanji2] = new KanjiTable();
                dictionary[CharTableCode.ProportionalEisuu] = new EisuuTable();
                dictionary[CharTableCode.ProportionalHiragana] = new HiraganaTable();
                dictionary[CharTableCode.ProportionalKatakana] = new KatakanaTable();
            }

            internal static CharTable LookUpGSetTable(CharTableCode code) {
                if (dictionary.ContainsKey(code)) {
                    return dictionary[code];
                }
                return defaultTable;
            }

            /// <summary>
            /// The code is not consulted.
            /// </summary>
            internal static CharTable LookUpDRCSTable(CharTableCode code) {
                return defaultTable;
            }

            internal static void Initialize() {
                output = new StringBuilder();
                // A half kanji pair that an earlier call left is dropped.
                foreach (CharTable table in dictionary.Values) {
                    KanjiTable kanji = table as KanjiTable;
                    if (kanji != null) {
                        // KanjiTable reads a zero first byte as meaning no lead byte is pending.
                        kanji.buf[0] = 0x00;
                    }
                }
            }

            internal static void Append(String str) {
                output.Append(str);
            }

            internal static String GetResult() {
                return output.ToString();
            }

            internal static bool IsFinalByte(byte code) {
                // Because CharTableCode is byte-based, this is true for any byte equal to one of
                // its values, including 0x00 and the whole 0x40–0x4F range.
                return Enum.IsDefined(typeof(CharTableCode), code);
            }
        }

        // KANJIテーブル
        internal class KanjiTable : CharTable {
            // 漢字変換のためのエンコーディング
            private readonly Encoding encoding = Encoding.GetEncoding(20932);
            // 2バイトのバッファー
            internal byte[] buf = new byte[2];

            /// <summary>
            /// The first byte is held and the second completes the pair. Both get the top bit set
            /// to form a code page 20932 (EUC-JP) double byte, so 0x30 0x21 is decoded as 0xB0
            /// 0xA1. A stored lead byte always has its top bit set, so zero in buf[0] can mark an
            /// empty buffer.
            /// </summary>
            internal override void ProcessInput(byte b) {
                if (b == 0x00) {
                    return;
                }
                else if (this.buf[0] == 0x00) {
                    this.buf[0] = (byte)(b | 0x80);
                }
                else {
                    this.buf[1] = (byte)(b | 0x80);
                    CharTable.Append(
                        encoding.GetString(this.buf));
                    this.buf[0] = 0x00;
                    this.buf[1] = 0x00;
                }
            }
        }

        // EISUテーブル
        internal class EisuuTable : CharTable {
            /// <summary>
            /// Appends the character with the same code as the byte, so 0x41 gives 'A'.
            /// </summary>
            internal override void ProcessInput(byte b) {
                CharTable.Append(new String((char)b, 1));
            }
        }

        // カタカナテーブル
        internal class KatakanaTable : CharTable {
            private static string[] ARIBKatakana = {
                "ヽ", "ヾ", "ー", "。", "「", "」", "、", "・",
            };

            internal override void ProcessInput(byte b) {
                // Bytes 0x21–0x76 map in order from ァ, so 0x21 gives ァ and 0x22 gives ア. Bytes
                // 0x77–0x7E index the eight entries above.
                if (0x20 < b && b < 0x77) {
                    char ch = (char)('ァ' + (b - 0x21));
                    CharTable.Append(new String(ch, 1));
                }
                else if (0x77 <= b && b < 0x7f) {
                    CharTable.Append(ARIBKatakana[b - 0x77]);
                }
            }
        }

        // ひらがなテーブル
        internal class HiraganaTable : CharTable {
            private static string[] ARIBHiragana = {
                "　", "　", "　", "ゝ", "ゞ", "ー", "。", "「", "」", "、", "・",
            };

            internal override void ProcessInput(byte b) {
                // Bytes 0x21–0x73 map in order from ぁ. Bytes 0x74–0x7E index the eleven entries
                // above, whose first three are full-width spaces, so 0x77 gives ゝ.
                if (0x20 < b && b < 0x74) {
                    char ch = (char)('ぁ' + (b - 0x21));
                    CharTable.Append(new String(ch, 1));
                }
                else if (0x74 <= b && b < 0x7f) {
                    CharTable.Append(ARIBHiragana[b - 0x74]);
                }
            }
        }

        // 未実装テーブル
        internal class NotImplementedTable : CharTable {
            /// <summary>
            /// Drops every byte, so text in sets that map here does not appear in the output.
            /// </summary>
            internal override void ProcessInput(byte b) {
            }
        }
    }
}
