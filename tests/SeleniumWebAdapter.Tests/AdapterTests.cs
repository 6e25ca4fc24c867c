/*
 * Checks the Selenium web adapter from the outside: which commands it registers with the EasyTest
 * host, how a request for an IE browser fails, and what each of its three commands asks of the
 * command adapter it is given. Recording doubles from TestDoubles.cs play the host, so most
 * assertions compare the exact sequence of calls a command made.
 */
using System;
using System.Collections.Generic;
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter.Commands;
using Xunit;
using Adapter = DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter.SeleniumWebAdapter;

namespace SeleniumWebAdapter.Tests {
    public class AdapterTests {
        [Fact]
        public void RegisterCommandsRegistersTheAdapterCommands() {
            var registrar = new TestRegistrar();
            new Adapter().RegisterCommands(registrar);
            // TestRegistrar.Commands.Add throws on a repeated name and dictionary equality
            // compares every pair, so this passes only for exactly these three names with these
            // types.
            Assert.Equal(new Dictionary<string, Type> {
                { "SendKeys", typeof(SendKeysCommand) },
                { "BrowserActionEx", typeof(BrowserActionCommandEx) },
                { "RestartWebServer", typeof(RestartWebServer) }
            }, registrar.Commands);
        }

        [Fact]
        public void IEBrowserIsCreatedByTheHostWebAdapter() {
            // The second argument is null, and the options not named here keep their defaults.
            var context = (WebApplicationContext)new WebApplicationOptions("App", null, browser: "IE").CreateApplicationContext();
            // The stub base WebAdapter.CreateWebBrowser throws an AdapterOperationException whose
            // message names Internet Explorer, which is what this assertion looks for.
            var error = Assert.Throws<AdapterOperationException>(() => context.RunApplication());
            Assert.Contains("Internet Explorer", error.Message);
        }
    }

    public class CommandTests {
        [Fact]
        public void BrowserActionExActsOnTheDialog() {
            var adapter = new TestCommandAdapter();
            var command = new BrowserActionCommandEx();
            command.Parameters.MainParameter = new Parameter("Save");
            command.Parameters.ExtraParameter = new Parameter("report.pdf");
            command.Execute(adapter);
            // The blank after the comma shows the dialog control is requested with an empty or
            // null name; the main parameter becomes the action name and the extra parameter the
            // only value.
            Assert.Equal(new[] { "CreateTestControl(Dialog, )", "ActEx(Save, [report.pdf])" }, adapter.Calls);
        }

        [Fact]
        public void SendKeysSendsTheKeysThenWaitsForTheBrowser() {
            var adapter = new TestCommandAdapter();
            var command = new SendKeysCommand();
            command.Parameters.MainParameter = new Parameter("{ESC}");
            command.Execute(adapter);
            // Only the wait is recorded, so sending the keys creates no test control through the
            // adapter.
            Assert.Equal(new[] { "WaitForBrowserResponse" }, adapter.Calls);

            // A fresh adapter keeps the second run's calls apart, while the same command object is
            // reused with a new main parameter.
            var adapterForBadKeys = new TestCommandAdapter();
            command.Parameters.MainParameter = new Parameter("{NOSUCHKEY}");
            Assert.Throws<ArgumentException>(() => command.Execute(adapterForBadKeys));
            // Nothing is recorded, so the unknown key is rejected before the command waits for the
            // browser.
            Assert.Empty(adapterForBadKeys.Calls);
        }

        [Fact]
        public void RestartWebServerRestartsTheWebServer() {
            var adapter = new TestRestartingCommandAdapter();
            new RestartWebServer().Execute(adapter);
            // The override only counts, so a count of one shows the command called
            // RestartWebServer on its adapter exactly once.
            Assert.Equal(1, adapter.RestartCount);
        }
    }
}
