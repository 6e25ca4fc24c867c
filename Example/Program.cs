/*
 * Reads the browser name, application URL and web driver folder from the command line and builds
 * Selenium web test options from them. It lists the adapter's commands, opens the application,
 * prints the page title and HTML length, then closes the browser. It returns 2 when fewer than
 * three arguments are given, 1 on an exception inside the try, and 0 on success.
 */
using System;
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter;
using DevExpress.ExpressApp.EasyTest.WebAdapter;

namespace Example {
    /// <summary>
    /// Writes each registered command's name and full type name to the console instead of storing
    /// it.
    /// </summary>
    class ConsoleRegistrar : IRegisterCommand {
        public void RegisterCommand(string name, Type commandType) {
            Console.WriteLine("Command {0}: {1}", name, commandType.FullName);
        }
    }
    static class Program {
        static int Main(string[] args) {
            if(args.Length < 3) {
                Console.WriteLine("Usage: Example.exe <Chrome|Edge|Firefox|IE> <application url> <web driver folder> [browser binary path]");
                return 2;
            }
            var options = new WebApplicationOptions("Example", null, url: args[1], browser: args[0], webDriverPath: args[2]) {
                BrowserBinaryPath = args.Length > 3 ? args[3] : null
            };
            // Both casts run outside the try, so an exception here is not turned into exit code 1.
            var context = (WebApplicationContext)options.CreateApplicationContext();
            var adapter = (SeleniumWebAdapter)context.ApplicationAdapter;
            try {
                adapter.RegisterCommands(new ConsoleRegistrar());
                context.RunApplication();
                Console.WriteLine("Title: {0}", context.WebDriver.Title);
                Console.WriteLine("HTML length: {0}", ((IHtmlProvider)adapter.WebBrowser).GetHtml().Length);
                adapter.WebBrowser.Close();
                return 0;
            }
            catch(Exception e) {
                Console.WriteLine("Error: {0}", e.Message);
                if(e.InnerException != null) {
                    // GetBaseException follows the chain of inner exceptions to the innermost one,
                    // so this shows the root cause.
                    Console.WriteLine("Cause: {0}", e.GetBaseException().Message);
                }
                return 1;
            }
        }
    }
}
