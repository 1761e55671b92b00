/*
 * Checks the page script's side of the bridge. The tests expect EnableButton to leave the button
 * dimmed while a save waits on its reply. They also expect an exception on the UI thread to reach
 * the page as exactly one thrown script error.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using Xunit;

namespace SDBackup.Tests
{
    public class PageScriptTests
    {
        [Fact]
        public void EnableButtonWaitsWhileASaveRuns()
        {
            byte[] reply = new byte[300];
            "STWX"u8.CopyTo(reply.AsSpan(68));
            using var page = new Page("", reply);
            HtmlPage.Call("SDBackupControl", "DisableButton");
            Assert.Equal(Visibility.Visible, page.Control.SDBackupDim.Visibility);
            Assert.Equal(Visibility.Collapsed, page.Control.SDBackupNormal.Visibility);
            HtmlPage.Call("SDBackupControl", "EnableButton");
            Assert.True(page.ButtonBack);

            page.Hold.Reset();
            page.Control.SDBackupNormal.Click();
            // Runs only the queued press and release, then returns while the reply is still held.
            Plugin.Pump(() => true);
            HtmlPage.Call("SDBackupControl", "EnableButton");
            Assert.Equal(Visibility.Visible, page.Control.SDBackupDim.Visibility);
            Assert.Equal(Visibility.Collapsed, page.Control.SDBackupNormal.Visibility);

            // Releasing the reply lets the save finish, and the button is expected to come back
            // then.
            page.Hold.Set();
            Plugin.Pump(() => page.ButtonBack);
        }

        [Fact]
        public void ErrorOnTheUIThreadIsThrownIntoThePage()
        {
            using var page = new Page("", new byte[0]);
            HtmlPage.Window.Functions["GetSelectedTime"] = _ => throw new InvalidOperationException("the page said \"no\"");

            page.Click();

            // Eval writes each script to standard error, so the thrown errors are counted there.
            // The test expects double quotes in the message to appear as single quotes.
            string[] scripts = page.Errors.Split("throw new Error(").Skip(1).ToArray();
            Assert.Single(scripts);
            Assert.StartsWith("\"Unhandled Error in Silverlight 2 Application the page said 'no'", scripts[0]);
            Assert.Null(page.Request);
        }
    }
}
