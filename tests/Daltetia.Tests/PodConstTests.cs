/*
 * Checks the hex dump formatter's exact text and the trace log's window and hand-over rules. A
 * dump row shows an eight-digit hex offset, then the bytes in hex with an extra gap after the
 * eighth, then a text column where a byte shown as a letter stays a letter and others become "·";
 * the last row is padded to full width. LoggingProvider keeps its trace in shared static state, so
 * each trace test first calls GetTrace to empty what earlier tests left.
 */
using System;
using System.Linq;
using Daltetia.PodConst;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.PodConst: the hex dump of device messages and the in-memory trace log.</summary>
    public class PodConstTests
    {
        /// <summary>
        /// Expected rows end with the platform newline, so the same strings hold on any OS.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void Hex_dump_shows_offset_hex_and_text_and_pads_the_last_row()
        {
            var formatter = new HexDumpFormatter();

            // Null input gives a marker string rather than an exception.
            Assert.Equal("<null>", formatter.Format(null));
            // At four bytes per row, five bytes give one full row and a second row holding only
            // 0x01, whose hex and text columns are padded to the full row's width.
            Assert.Equal(
                "00000000   41 42 43 44   ABCD" + NL +
                "00000004   01            ·   " + NL,
                formatter.Format(new byte[] { 0x41, 0x42, 0x43, 0x44, 0x01 }, 4));
            // At ten bytes per row the extra space after the eighth byte shows inside one row.
            Assert.Equal(
                "00000000   00 01 02 03 04 05 06 07  08 09   ··········" + NL,
                formatter.Format(Enumerable.Range(0, 10).Select(i => (byte)i).ToArray(), 10));
        }

        [Fact]
        public void Hex_dump_is_cut_after_max_lines_only_when_bytes_are_left()
        {
            var formatter = new HexDumpFormatter();
            var eight = new byte[] { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37 };
            var twoLines =
                "00000000   30 31 32 33   0123" + NL +
                "00000004   34 35 36 37   4567" + NL;

            // Eight bytes at four per row fill exactly two rows, so a limit of two lines cuts
            // nothing and no ellipsis follows.
            Assert.Equal(twoLines, formatter.Format(eight, 4, 2));
            // A ninth byte is left after two rows, so "..." is added, with no newline after it.
            Assert.Equal(twoLines + "...", formatter.Format(eight.Concat(new byte[] { 0x38 }).ToArray(), 4, 2));
            // A limit of zero does not cut: nine bytes at four per row give three rows.
            Assert.Equal(3, formatter.Format(eight.Concat(new byte[] { 0x38 }).ToArray(), 4, 0).Split(new[] { NL }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void Trace_keeps_the_newest_hundred_entries_never_drops_an_exception_and_is_handed_over_once()
        {
            // Empties whatever earlier tests left in the shared trace.
            LoggingProvider.GetTrace();
            for (var i = 0; i < 105; i++) LoggingProvider.Log("p" + i);

            var trace = LoggingProvider.GetTrace();
            // Of 105 entries the oldest five, p0 to p4, are dropped, so p5 comes first and p104
            // last.
            Assert.Equal(100, trace.Count);
            Assert.Equal("p5", trace[0].Messsage);
            Assert.Equal("p104", trace[99].Messsage);
            // Source holds the name of the assembly that logged, here the test assembly.
            Assert.Equal("Daltetia.Tests", trace[0].Source);
            // GetTrace hands the entries over and clears them, so a second call returns none.
            Assert.Empty(LoggingProvider.GetTrace());

            Exception error;
            try { throw new InvalidOperationException("boom"); }
            catch (Exception e) { error = e; }
            // The exception is logged before 105 more messages, which would push it out of a plain
            // newest-hundred window.
            LoggingProvider.Log(error);
            for (var i = 0; i < 105; i++) LoggingProvider.Log("q" + i);

            trace = LoggingProvider.GetTrace();
            // The exception stays first, marked DontScavenge so trimming passes over it, with its
            // message in Messsage and its stack trace as the body.
            Assert.Equal("boom", trace[0].Messsage);
            Assert.True(trace[0].DontScavenge);
            Assert.Equal(error.StackTrace, trace[0].MessageBody);
            Assert.Equal("q104", trace.Last().Messsage);
        }

        [Fact]
        public void Trace_behind_a_logged_exception_still_stays_at_a_hundred_entries()
        {
            LoggingProvider.GetTrace();
            LoggingProvider.Log(new InvalidOperationException("boom"));
            for (var i = 0; i < 150; i++) LoggingProvider.Log("r" + i);

            var trace = LoggingProvider.GetTrace();
            // One kept exception plus the 99 newest messages: of r0 to r149 only r51 to r149
            // remain, which is 99 entries and 100 in all.
            Assert.Equal(100, trace.Count);
            Assert.Equal("boom", trace[0].Messsage);
            Assert.Equal("r51", trace[1].Messsage);
            Assert.Equal("r149", trace.Last().Messsage);
        }
    }
}
