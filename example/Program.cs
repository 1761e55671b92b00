// The start: plays the host page and the Silverlight plug-in around SDBackup.
//   Example <page address> <initParams> <from> <to> [DBIndex]
// such as: Example http://127.0.0.1:8080/ "isMEGAMODE=true,culture=ja-JP" 2026-12-01T10:00:00 2026-12-01T10:10:00 3
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Browser;
using SDBackup;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: Example <page address> <initParams> <from> <to> [DBIndex]");
    return 2;
}
App app = Plugin.Start<App>(new Uri(args[0]), args[1]);
var page = (MainPage)app.RootVisual;
Console.WriteLine("MainPage started from " + args[0] + " in " + CultureInfo.CurrentUICulture.Name);

DateTime from = DateTime.ParseExact(args[2], "s", CultureInfo.InvariantCulture);
DateTime to = DateTime.ParseExact(args[3], "s", CultureInfo.InvariantCulture);
HtmlPage.Window.Functions["GetSelectedTime"] = _ => HtmlPage.Call("SDBackupControl", "GetTime",
    from.Year, from.Month, from.Day, from.Hour, from.Minute, from.Second,
    to.Year, to.Month, to.Day, to.Hour, to.Minute, to.Second);
HtmlPage.Window.Functions["OpenSDWaitWindow"] = _ => Console.WriteLine("page: OpenSDWaitWindow");
HtmlPage.Window.Functions["CloseSDWaitWindow"] = _ => Console.WriteLine("page: CloseSDWaitWindow");
if (args.Length > 4)
{
    HtmlPage.Call("SDBackupControl", "SetDBIndex", int.Parse(args[4]));
}

// The button is back once the backup has ended, or at once after a cancelled dialog.
var button = (UIElement)page.FindName("SDBackupNormal");
button.Click();
Plugin.Pump(() => button.Visibility == Visibility.Visible);
return 0;
