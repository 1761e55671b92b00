/*
 * Hosts MainPage as the example does. It adds a one-shot recorder on a free loopback port,
 * redirects the console and registers the page's script functions. The background task records the
 * request before waiting on Hold, so a test can hold the reply while a save is in flight. Console,
 * HtmlPage and Deployment.Current are process-wide statics, which is why the assembly turns off
 * parallel tests. Dispose puts the console back, closes the listener and deletes the output file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Browser;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SDBackup.Tests
{
    /// <summary>
    /// The host page around MainPage, started as the example starts it, with a recorder of the
    /// test's own that records one request and answers it with the given status and bytes once Hold is set.
    /// </summary>
    public sealed class Page : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly StringWriter _out = new StringWriter();
        private readonly StringWriter _error = new StringWriter();
        private readonly TextWriter _console = Console.Out;
        private readonly TextWriter _consoleError = Console.Error;

        public Page(string initParams, byte[] reply, bool cancel = false, int status = 200)
        {
            // Port 0 lets the system pick a free port. The TcpListener is stopped at once so the
            // HttpListener can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            _listener.Prefixes.Add(address);
            _listener.Start();
            // Only one request is answered; a second one would find nothing accepting it.
            Task.Run(() =>
            {
                HttpListenerContext context = _listener.GetContext();
                Request = new StreamReader(context.Request.InputStream).ReadToEnd();
                Hold.Wait();
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(reply);
                context.Response.Close();
            });
            Console.SetOut(_out);
            Console.SetError(_error);
            // The save dialog reads one line. An empty line cancels; otherwise the path already
            // ends in ".out", so no default extension is added.
            Console.SetIn(new StringReader(cancel ? "\n" : File + "\n"));
            // The listener's prefix is the root, so it takes any path under this address.
            Control = (MainPage)Plugin.Start<App>(new Uri(address + "index.html"), initParams).RootVisual;
            // These functions must be registered after Plugin.Start, because HtmlPage.Load
            // replaces Window and its Functions.
            foreach (string name in new[] { "OpenSDWaitWindow", "CloseSDWaitWindow" })
            {
                HtmlPage.Window.Functions[name] = _ => Calls.Add(name);
            }
            HtmlPage.Window.Functions["GetSelectedTime"] = _ => HtmlPage.Call("SDBackupControl", "GetTime",
                2026, 12, 1, 10, 0, 0, 2026, 12, 1, 10, 10, 0);
        }

        /// <summary>
        /// Hold starts set, so replies go out at once unless a test resets it.
        /// </summary>
        public ManualResetEventSlim Hold { get; } = new ManualResetEventSlim(true);
        public List<string> Calls { get; } = new List<string>();
        public string Request { get; private set; }
        public string File { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".out");
        public MainPage Control { get; }
        public string Output => _out.ToString();
        public string Errors => _error.ToString();
        /// <summary>
        /// Both images have to agree; a visible normal button alone does not count.
        /// </summary>
        public bool ButtonBack => Control.SDBackupNormal.Visibility == Visibility.Visible
            && Control.SDBackupDim.Visibility == Visibility.Collapsed;

        /// <summary>Delivers a click to the button and pumps the UI thread until the button is back.</summary>
        public void Click()
        {
            Control.SDBackupNormal.Click();
            // Pump stops as soon as the normal image is visible. An exception left unhandled by
            // the application comes out of here.
            Plugin.Pump(() => Control.SDBackupNormal.Visibility == Visibility.Visible);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            Console.SetError(_consoleError);
            _listener.Close();
            // File.Delete does not throw when the file was never created, as in the cancel and
            // failure tests.
            System.IO.File.Delete(File);
        }
    }
}
