/*
 * Extends the web adapter with three Selenium-specific commands and creates the browser wrapper
 * named by the test application's Browser setting. A Browser value that does not parse falls back
 * to DefaultBrowserType. IE is handed to the base adapter, while Chrome, Firefox and Edge get
 * their own wrappers, whose driver is started before they are returned. Driver exposes the
 * Selenium driver only when the current browser provides one.
 */
using DevExpress.ExpressApp.EasyTest.WebAdapter.Utils;
using OpenQA.Selenium;
using System;
using DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter.Commands;
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using DevExpress.EasyTest.Framework;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    public class SeleniumWebAdapter : WebAdapter.WebAdapter {
        /// <summary>
        /// This field is static and writable, so a change affects every adapter instance. It is
        /// used only when the Browser text does not parse.
        /// </summary>
        public static BrowserType DefaultBrowserType = BrowserType.Edge;
        public IWebDriver Driver {
            get { return WebBrowser is IWebDriverProvider ? ((IWebDriverProvider)WebBrowser).WebDriver : null; }
        }
        public override void RegisterCommands(IRegisterCommand registrator) {
            using(new LogMethodCall("SeleniumWebAdapter.RegisterCommands")) {
                base.RegisterCommands(registrator);
                registrator.RegisterCommand("SendKeys", typeof(SendKeysCommand));
                registrator.RegisterCommand("BrowserActionEx", typeof(BrowserActionCommandEx));
                registrator.RegisterCommand("RestartWebServer", typeof(RestartWebServer));
            }
        }
        protected override IEasyTestWebBrowser CreateWebBrowser(DevExpress.EasyTest.Framework.TestApplication testApplication) {
            BrowserType browserType;
            // This overload is case-sensitive, so "chrome" does not parse and falls back to the
            // default, while "Chrome" selects Chrome.
            if(Enum.TryParse<BrowserType>(testApplication.Browser, out browserType)) {
                return CreateWebBrowser(testApplication, browserType);
            }
            else {
                return CreateWebBrowser(testApplication, DefaultBrowserType);
            }
        }
        private IEasyTestWebBrowser CreateWebBrowser(DevExpress.EasyTest.Framework.TestApplication testApplication, BrowserType browserType) {
            try {
                switch(browserType) {
                    case BrowserType.IE:
                        return base.CreateWebBrowser(testApplication);
                    case BrowserType.Chrome:
                        var chromeBrowser = new ChromeBrowser();
                        // The flag must be set before CreateWebDriver, which builds the options
                        // from it. bool.Parse accepts only "true" or "false" in any letter case
                        // and throws otherwise; that exception is logged and rethrown below.
                        if(testApplication.FindParamValue("UseUserProfile") != null && chromeBrowser is IChromiumBrowser) {
                            ((IChromiumBrowser)chromeBrowser).UseUserProfile = bool.Parse(testApplication.GetParamValue("UseUserProfile"));
                        }
                        chromeBrowser.CreateWebDriver(testApplication.WebDriverPath, testApplication.BrowserBinaryPath);
                        return chromeBrowser;
                    case BrowserType.Firefox:
                        var firefoxBrowser = new FirefoxBrowser();
                        firefoxBrowser.CreateWebDriver(testApplication.WebDriverPath, testApplication.BrowserBinaryPath);
                        return firefoxBrowser;
                    case BrowserType.Edge:
                        var edgeBrowser = new EdgeBrowser();
                        if(testApplication.FindParamValue("UseUserProfile") != null && edgeBrowser is IChromiumBrowser) {
                            ((IChromiumBrowser)edgeBrowser).UseUserProfile = bool.Parse(testApplication.GetParamValue("UseUserProfile"));
                        }
                        edgeBrowser.CreateWebDriver(testApplication.WebDriverPath, testApplication.BrowserBinaryPath);
                        return edgeBrowser;
                }
                // Reached only for a parsed value that has no case above.
                return null;
            } catch(Exception e) {
                // Failures are traced, then rethrown with their original stack.
                DevExpress.EasyTest.Framework.EasyTestTracer.Tracer.LogError(e);
                throw;
            }
        }

    }
}
