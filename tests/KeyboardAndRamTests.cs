/*
 * Checks how KeyLayout turns low-level hook data into key ids and display names, and how RamTester
 * writes and verifies memory blocks, both run to the end and stopped midway. The constructor sets
 * Ui.Lang to 1 so that names come out in the English the asserts expect.
 */
using System;
using System.Threading;
using Xunit;

namespace MiveZa.Tests
{
    public class KeyboardAndRamTests
    {
        public KeyboardAndRamTests() { Ui.Lang = 1; }

        static Native.KBDLLHOOKSTRUCT Key(uint vk, uint scan, uint flags) { return new Native.KBDLLHOOKSTRUCT { vkCode = vk, scanCode = scan, flags = flags }; }

        [Fact]
        public void IdFromTellsKeysApart()
        {
            Assert.Equal(0x1E, KeyLayout.IdFrom(Key(0x41, 0x1E, 0)));
            // A flags value of 1, the extended-key flag, puts 0xE0 before the scan code, so scan
            // 0x1D gives 0xE01D. Plain A, with no flags, keeps its bare scan 0x1E.
            Assert.Equal(0xE01D, KeyLayout.IdFrom(Key(0xA3, 0x1D, 1)));
            // Pause and Num Lock share scan 0x45; the virtual key decides.
            Assert.Equal(KeyLayout.Pause, KeyLayout.IdFrom(Key(0x13, 0x45, 0)));
            Assert.Equal(KeyLayout.NumLock, KeyLayout.IdFrom(Key(0x90, 0x45, 1)));
            // These asserts expect Media ids keyed by the virtual key: 0xAD despite its scan of
            // 0x20, and 0xFF with a scan of 0.
            Assert.Equal(KeyLayout.Media(0xAD), KeyLayout.IdFrom(Key(0xAD, 0x20, 1)));
            Assert.Equal(KeyLayout.Media(0xFF), KeyLayout.IdFrom(Key(0xFF, 0, 0)));
        }

        [Fact]
        public void LabelsAndNamesComeFromTheLayout()
        {
            Assert.Equal("·", KeyLayout.LayoutLabel(0x3A));
            Assert.Equal("?", KeyLayout.LayoutLabel(0xE052));
            Assert.Equal("Calculator", KeyLayout.ExtraName(KeyLayout.Media(0xB7), 0xB7));
            Assert.Equal("VK 0xB8", KeyLayout.ExtraName(KeyLayout.Media(0xB8), 0xB8));
            Assert.Equal("F13", KeyLayout.ExtraName(0x64, 0x7C));
            Assert.Equal("scan 0x73", KeyLayout.ExtraName(0x73, 0xC1));
        }

        /// <summary>
        /// Returns the tester once Finished has set the event. The 60-second wait turns a run that
        /// never ends into a failed assert instead of a hung test.
        /// </summary>
        static RamTester Run(long target, int passes, bool stop)
        {
            var t = new RamTester { Target = target, Passes = passes };
            var done = new ManualResetEventSlim();
            t.Finished += done.Set;
            t.Start();
            if (stop)
            {
                // Stops as the page's Stop button would, once its map shows a verified block.
                while (t.Running && Array.IndexOf(t.State, (byte)4) < 0) Thread.Sleep(1);
                t.Stop();
            }
            Assert.True(done.Wait(60000));
            return t;
        }

        [Fact]
        public void RamTesterWritesAndVerifiesEveryBlock()
        {
            RamTester t = Run(2 * RamTester.Chunk, 2, false);
            Assert.False(t.Running);
            Assert.Equal(3, t.Phase);
            Assert.Equal("", t.Error);
            Assert.Equal(0, t.Errors);
            Assert.Equal(new byte[] { 4, 4 }, t.State);
            // Total is the product of the target, the passes and 2. Here that is 2 chunks × 2
            // passes × 2 = 8 chunks, all of them done.
            Assert.Equal(2 * RamTester.Chunk * 2 * 2, t.Total);
            Assert.Equal(t.Total, t.Done);
        }

        [Fact]
        public void AStoppedRunEndsShortAndKeepsWhatItVerified()
        {
            RamTester t = Run(4 * RamTester.Chunk, 4, true);
            Assert.False(t.Running);
            Assert.True(t.Done < t.Total);
            Assert.Contains((byte)4, t.State);
        }
    }
}
