using System;
using Xunit;

namespace VelleDex.Tests {
    /// Job 6: one decoder reused for every body, as EmmMailApplication uses it.
    public class JIS8DecoderTests {
        private readonly JIS8Decoder decoder = new JIS8Decoder();

        private string Decode(params byte[] jis8) {
            return this.decoder.Decode(jis8);
        }

        [Fact]
        public void DecodesAMixedBody() {
            // 亜 (kanji in GL), あ (hiragana in GR), LS1 AB, CR, COL 48 skipped, LS0 唖.
            Assert.Equal("亜あAB" + Environment.NewLine + "唖",
                         Decode(0x30, 0x21, 0xA2, 0x0E, 0x41, 0x42, 0x0D, 0x90, 0x48, 0x0F, 0x30, 0x22));
        }

        [Fact]
        public void KatakanaAndHiraganaTablesWithTheirTails() {
            // LS3 puts the katakana set G3 in GL.
            Assert.Equal("ァアヶヽヾー・", Decode(0x1B, 0x6F, 0x21, 0x22, 0x76, 0x77, 0x78, 0x79, 0x7E));
            Assert.Equal("ぁあん　ゝゞー・", Decode(0xA1, 0xA2, 0xF3, 0xF4, 0xF7, 0xF8, 0xF9, 0xFE));
        }

        [Fact]
        public void SingleShiftsTakeOneCharacter() {
            Assert.Equal("あ亜ア亜", Decode(0x19, 0x22, 0x30, 0x21, 0x1D, 0x22, 0x30, 0x21));
        }

        [Fact]
        public void EscapeDesignations() {
            // ESC 28 4A: G0 alphanumeric; ESC 24 29 42: G1 kanji; ESC 24 28 20 41: G0 DRCS, dropped.
            Assert.Equal("A亜", Decode(0x1B, 0x28, 0x4A, 0x0F, 0x41, 0x1B, 0x24, 0x29, 0x42, 0x0E, 0x30, 0x21,
                                      0x1B, 0x24, 0x28, 0x20, 0x41, 0x0F, 0x41));
            // A designation into the slot that GL or GR invokes is used at once: ESC 2A 31 puts
            // katakana in G2, which GR invokes.
            Assert.Equal("Aア", Decode(0x1B, 0x28, 0x4A, 0x41, 0x1B, 0x2A, 0x31, 0xA2));
            // ESC 2B 20 41: G3 DRCS by the 3-byte form, dropped under SS3.
            Assert.Equal("亜", Decode(0x1B, 0x2B, 0x20, 0x41, 0x1D, 0x22, 0x30, 0x21));
        }

        [Fact]
        public void ControlCodesSkipTheirParameters() {
            // In alphanumerics: COL 48, COL 20 41, APS 44 45 and CSI 31 3B 32 20 53 leave A B C D.
            Assert.Equal("ABCD", Decode(0x0E, 0x90, 0x48, 0x41, 0x90, 0x20, 0x41, 0x42,
                                        0x1C, 0x44, 0x45, 0x43, 0x9B, 0x31, 0x3B, 0x32, 0x20, 0x53, 0x44));
        }

        [Fact]
        public void EachDecodeStartsFromTheInitialSets() {
            Assert.Equal("A", Decode(0x0E, 0x41));
            // A half kanji pair at the end of one body is not carried into the next.
            Assert.Equal("", Decode(0x30));
            Assert.Equal("亜", Decode(0x30, 0x21));
            Assert.Equal("A", Decode(0x1B, 0x28, 0x4A, 0x0F, 0x41));
            Assert.Equal("亜あ", Decode(0x30, 0x21, 0xA2));
        }
    }
}
