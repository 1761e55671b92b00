/*
 * Clicks MainPage's backup button inside a Page whose local listener returns crafted bytes, then
 * checks the XML request, the saved file and the last console line. In normal mode a reply is a
 * 232-byte leading block, a body and a 232-byte header that starts with "STWX". In mega mode the
 * test expects the file to hold the reply's last 2048 bytes followed by the rest. The tests expect
 * any short, mis-marked or non-200 reply to leave no file and to end with the failure message.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using SDBackup.Resources;
using Xunit;

namespace SDBackup.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// Ten minutes, from 10:00:00 to 10:10:00. This matches the times that Page's
        /// GetSelectedTime passes to GetTime.
        /// </summary>
        private const string Range = "<StartTime><Year>2026</Year><Month>12</Month><Day>1</Day><Hour>10</Hour><Min>0</Min><Sec>0</Sec></StartTime>"
            + "<EndTime><Year>2026</Year><Month>12</Month><Day>1</Day><Hour>10</Hour><Min>10</Min><Sec>0</Sec></EndTime>";

        /// <summary>
        /// Counting bytes that wrap at 256. For example, Bytes(3, 254) gives 254, 255 and 0,
        /// because 256 is cast to byte without a check.
        /// </summary>
        private static byte[] Bytes(int length, byte first = 0) => Enumerable.Range(first, length).Select(i => (byte)i).ToArray();

        /// <summary>
        /// The final non-blank console line. The tests expect the save result message there.
        /// </summary>
        private static string LastLine(string output) => output.TrimEnd().Split(Environment.NewLine).Last();

        [Fact]
        public void NormalBackupMovesTheTrailingBlockOverTheLeadingOne()
        {
            // The header starts counting at 1 and the leading block at 0, so a file that kept the
            // leading block would fail the comparison.
            byte[] header = Bytes(232, 1);
            "STWX"u8.CopyTo(header);
            byte[] body = Bytes(500, 7);
            // The reply is 232 + 500 + 232 = 964 bytes. The expected file is the 732 bytes of
            // header and then body.
            using var page = new Page("", Bytes(232).Concat(body).Concat(header).ToArray());

            page.Click();

            Assert.Equal("<GetBackup>" + Range + "</GetBackup>", page.Request);
            Assert.Equal(header.Concat(body), File.ReadAllBytes(page.File));
            Assert.Equal(Strings.MESSAGEBOX_SAVEOK, LastLine(page.Output));
            Assert.True(page.ButtonBack);
        }

        [Theory]
        [InlineData("STWX", 231)]
        [InlineData("STWY", 1000)]
        public void NormalBackupRefusesAShortOrForeignReply(string mark, int length)
        {
            byte[] reply = Bytes(length);
            // The mark goes where a trailing header would begin, length - 232. The 231-byte case
            // is too short for one header, so its mark goes at offset 0. In the 1000-byte case the
            // header sits at 768 but carries a different mark.
            System.Text.Encoding.ASCII.GetBytes(mark).CopyTo(reply, length - 232 < 0 ? 0 : length - 232);
            using var page = new Page("", reply);

            page.Click();

            Assert.False(File.Exists(page.File));
            Assert.Equal(Strings.MESSAGEBOX_SAVEFAIL, LastLine(page.Output));
            Assert.True(page.ButtonBack);
        }

        [Theory]
        [InlineData(5000)]
        [InlineData(2047)]
        [InlineData(5000, 500)]
        public void MegaBackupWritesTheLast2048BytesFirstInsideTheWaitWindow(int length, int status = 200)
        {
            byte[] reply = Bytes(length);
            using var page = new Page("isMEGAMODE=true", reply, status: status);
            // Setting an index before the click is what adds the DBIndex element to the request.
            HtmlPage.Call("SDBackupControl", "SetDBIndex", 5);

            page.Click();

            Assert.Equal("<GetBackup>" + Range + "<DBIndex>5</DBIndex></GetBackup>", page.Request);
            // The test expects the wait window to open and close even for the 2047-byte and
            // status-500 replies.
            Assert.Equal(new[] { "OpenSDWaitWindow", "CloseSDWaitWindow" }, page.Calls);
            if (length >= 2048 && status == 200)
            {
                // For 5000 bytes the file is bytes 2952 to 4999 and then bytes 0 to 2951.
                Assert.Equal(reply.Skip(length - 2048).Concat(reply.Take(length - 2048)), File.ReadAllBytes(page.File));
                Assert.Equal(Strings.MESSAGEBOX_SAVEOK, LastLine(page.Output));
            }
            else
            {
                Assert.False(File.Exists(page.File));
                Assert.Equal(Strings.MESSAGEBOX_SAVEFAIL, LastLine(page.Output));
            }
            Assert.True(page.ButtonBack);
        }

        [Fact]
        public void CancelledDialogSendsNoRequest()
        {
            // An empty answer makes the save dialog return false.
            using var page = new Page("", Bytes(1000), cancel: true);

            page.Click();

            Assert.Null(page.Request);
            Assert.False(File.Exists(page.File));
        }
    }
}
