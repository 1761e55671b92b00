/*
 * Sets up the Silverlight application. At startup it picks the UI culture from the "culture" init
 * parameter, falling back to en-US, then creates MainPage. When no debugger is attached, unhandled
 * exceptions are marked handled and passed to the browser as a script error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using SDBackup.Resources;
using System.Globalization;
using System.Threading;

namespace SDBackup
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CultureInfo culture;
            // If the culture name is not valid, the constructor throws and en-US is used instead,
            // so startup does not fail on a bad parameter.
            if (Application.Current.Host.InitParams.ContainsKey("culture"))
            {
                try
                {
                    culture = new CultureInfo(e.InitParams["culture"]);
                }
                catch
                {
                    culture = new CultureInfo("en-US");
                }

            }
            else
            {
                culture = new CultureInfo("en-US");
            }

            // Strings.Culture and the thread cultures are set before RootVisual is created, so
            // MainPage and its resource lookups already use the chosen culture.
            Strings.Culture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // Marking the exception handled keeps the application running. The report is
                // posted through the dispatcher so it reaches the browser from the UI thread.
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                      {
                          ReportErrorToDOM(e);
                      });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF becomes a literal \n. Without this,
                // the message could break the JavaScript string literal passed to Eval.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", "\\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
