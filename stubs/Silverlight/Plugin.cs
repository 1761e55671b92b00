// Stand-in for the Silverlight plug-in itself, the host's side: it loads the application into a page
// and runs the UI thread on the thread that calls it.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Browser;

namespace System.Windows
{
    public static class Plugin
    {
        /// <summary>
        /// Loads the page at <paramref name="page"/>, creates the application and raises Startup
        /// with the init parameters as the initParams parameter gives them ("a=1,b=2").
        /// </summary>
        public static T Start<T>(Uri page, string initParams) where T : Application, new()
        {
            HtmlPage.Load(page);
            Deployment.Current = new Deployment();
            Dictionary<string, string> parameters = initParams.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1].Trim() : "");
            T app = new T();
            app.Host.InitParams = parameters;
            app.OnStartup(new StartupEventArgs { InitParams = parameters });
            return app;
        }

        /// <summary>
        /// Runs the queued UI actions until none is left and <paramref name="done"/> holds, waiting
        /// for more as long as it does not. An exception goes to Application.UnhandledException and
        /// ends the host when the application leaves it unhandled.
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            var queue = Deployment.Current.Dispatcher.Queue;
            while (true)
            {
                while (queue.TryTake(out Action action))
                {
                    Run(action);
                }
                if (done())
                {
                    return;
                }
                if (!queue.TryTake(out Action next, TimeSpan.FromSeconds(30)))
                {
                    throw new TimeoutException("The UI thread waited 30 s for work.");
                }
                Run(next);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
                Application.Current.OnUnhandledException(e);
                if (!e.Handled)
                {
                    throw;
                }
            }
        }
    }
}
