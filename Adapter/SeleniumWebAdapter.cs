/*
 * Extends the EasyTest web adapter with Selenium-driven Chrome, Firefox and Edge browsers and
 * three extra commands. CreateWebBrowser maps the test application's Browser setting to a
 * BrowserType, falling back to the static default when it does not parse. It then builds the
 * matching browser object, applies the UseUserProfile parameter and starts the driver; IE is
 * handed to the base adapter instead.
 */
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter.Commands;
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using DevExpress.ExpressApp.EasyTest.WebAdapter.Utils;
using OpenQA.Selenium;
using System;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter
{
    public class SeleniumWebAdapter : WebAdapter.WebAdapter
    {

        /// <summary>
        /// Used when the Browser setting does not parse as a BrowserType; as a public static field,
        /// it applies to every adapter instance.
        /// </summary>
        public static BrowserType DefaultBrowserType = BrowserType.Edge;

        /// <summary>
        /// Null when the current browser does not expose a WebDriver.
        /// </summary>
        public IWebDriver Driver { get { return WebBrowser is IWebDriverProvider ? ((IWebDriverProvider)WebBrowser).WebDriver : null; } }

        public override void RegisterCommands(IRegisterCommand registrator)
        {
            using (new LogMethodCall("SeleniumWebAdapter.RegisterCommands"))
            {
                // The base commands are registered first, then the three Selenium commands.
                base.RegisterCommands(registrator);
                registrator.RegisterCommand("SendKeys", typeof(SendKeysCommand));
                registrator.RegisterCommand("BrowserActionEx", typeof(BrowserActionCommandEx));
                registrator.RegisterCommand("RestartWebServer", typeof(RestartWebServer));
            }
        }
        protected override IEasyTestWebBrowser CreateWebBrowser(TestApplication testApplication)
        {
            BrowserType currentBrowserType;
            // TryParse is case-sensitive here and also accepts numeric strings; for example,
            // 'Chrome' parses, while 'chrome' falls back to DefaultBrowserType.
            if(Enum.TryParse(testApplication.Browser, out currentBrowserType)) {
                return CreateWebBrowser(testApplication, currentBrowserType);
            }
            return CreateWebBrowser(testApplication, DefaultBrowserType);
        }

        IEasyTestWebBrowser CreateWebBrowser(TestApplication testApplication, BrowserType browserType) {
            try {
                WebBrowserBase result;
                switch(browserType) {
                    case BrowserType.IE: {
                        return base.CreateWebBrowser(testApplication);
                    }
                    case BrowserType.Chrome: {
                        result = new ChromeBrowser();
                        break;
                    }
                    case BrowserType.Firefox: {
                        result = new FirefoxBrowser();
                        break;
                    }
                    case BrowserType.Edge: {
                        result = new EdgeBrowser();
                        break;
                    }
                // Returns null for a BrowserType value that has no case.
                default:
                return null;
                }
                // Applies only to browsers implementing IChromiumBrowser, here Chrome and Edge. It
                // must run before CreateWebDriver, because their options read the value.
                // bool.Parse throws on anything other than true or false in any letter case; the
                // catch logs that error and rethrows it.
                if (testApplication.FindParamValue("UseUserProfile") != null && result is IChromiumBrowser)
                {
                    ((IChromiumBrowser)result).UseUserProfile = bool.Parse(testApplication.GetParamValue("UseUserProfile"));
                }
                result.CreateWebDriver(testApplication.WebDriverPath, testApplication.BrowserBinaryPath);
                return result;


            } catch(Exception e) {
                // The error is logged, then rethrown with its original stack trace.
                EasyTestTracer.Tracer.LogError(e);
                throw;
            }
        }
    }
}
