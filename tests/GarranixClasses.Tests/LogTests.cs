using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Garranix.Classes.Tests
{
    /// <summary>
    /// TheLog writes through Trace to the TalbeVia file log.
    /// </summary>
    public class LogTests
    {
        [Fact]
        public void TheLog_lines_reach_the_file_with_time_type_and_indented_continuations()
        {
            string file = Path.Combine(Path.GetTempPath(), "garranix-log-" + Guid.NewGuid().ToString("N"), "Test.log");
            using (var log = new TalbeVia("Test", "1.2", file, true, true, false))
            {
                TheLog.WriteLine(LogType.Warning, "Disk {0} low\nsecond line", "C:");
                TheLog.WriteLine("literal {braces}");
                Trace.WriteLine("traced by other code");
                string[] lines = log.ReadLogFile(file);

                Assert.StartsWith("------- Test 1.2 on ", lines[0]);
                Assert.Matches(@"^\d\d:\d\d:\d\d Warning    Disk C: low$", lines[1]);
                Assert.Equal(new string(' ', 20) + "second line", lines[2]);
                Assert.Matches(@"^\d\d:\d\d:\d\d Info       literal \{braces\}$", lines[3]);
                Assert.Matches(@"^\d\d:\d\d:\d\d Info       traced by other code$", lines[4]);
                Assert.Equal(5, lines.Length);
            }
            // Closing removes the listener and ends the file with the separator line.
            TheLog.WriteLine("after close");
            string[] closed = new TalbeVia().ReadLogFile(file);
            Assert.Equal("-------------------------------------------------------", closed[closed.Length - 1]);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void A_log_not_kept_open_appends_the_separator_after_each_message()
        {
            string file = Path.Combine(Path.GetTempPath(), "garranix-log-" + Guid.NewGuid().ToString("N") + ".log");
            using (var log = new TalbeVia("", "", file, true, false, false))
            {
                Assert.True(log.WriteLine(LogType.Error, "first"));
                TheLog.WriteLine("second");
                string[] lines = log.ReadLogFile(file);
                // Without product name and version there is no header, only the separator of the
                // first close.
                Assert.Equal(5, lines.Length);
                Assert.StartsWith("-----", lines[0]);
                Assert.Contains("Error", lines[1]);
                Assert.StartsWith("-----", lines[2]);
                Assert.Contains("second", lines[3]);
            }
            File.Delete(file);
        }

        [Fact]
        public void The_log_window_shows_the_log_lines_alone()
        {
            using (var form = new FrmLog(new[] { "first", "second" }))
                Assert.StartsWith("first", form.Controls.OfType<RichTextBox>().Single().Text);
        }

        [Fact]
        public void A_disabled_log_writes_nothing()
        {
            Assert.False(new TalbeVia().WriteLine("nothing"));
        }
    }
}
