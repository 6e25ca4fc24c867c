/*
 * Starts Chrome through ChromeDriver for EasyTest and finds the native windows the base class
 * works with. CreateWebDriverCore builds the options, starts the driver, then searches the driver
 * service's process tree for the chrome process and stores its main window handle.
 * BrowserWindowHandle returns that handle, and PagePane uses it to find the page render widget
 * through UI Automation. UseUserProfile must be set before the driver is created, because option
 * building reads it.
 */
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using DevExpress.ExpressApp.EasyTest.WebAdapter.Utils;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Forms;
using Point = System.Windows.Point;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter
{
    public class ChromeBrowser : WebBrowserBase, IPagePaneHolder, IChromiumBrowser {
        /// <summary>
        /// Set only in CreateWebDriverCore; stays IntPtr.Zero until a driver has been created.
        /// </summary>
        IntPtr browserWindowHandle;

        ChromeOptions GetChromeOptions(string browserBinaryPath) {
            ChromeOptions option = new ChromeOptions();
            // Ignore leaves alerts and prompts open instead of closing them automatically, so test
            // commands can read and answer them.
            option.UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore;
            option.AddArguments("chrome.switches","--disable-extensions");
            // When this is on, every run shares one fixed profile directory, so settings and
            // history persist between runs.
            if(((IChromiumBrowser)this).UseUserProfile) {
                option.AddArguments(@"--user-data-dir=c:\chrome-dev-profile");
            }
            option.AddUserProfilePreference("safebrowsing.enabled", "true");
            // Download settings: ask where to save, hide the partial download bubble, and allow
            // several automatic downloads from one site.
            option.AddUserProfilePreference("download.prompt_for_download", true);
            option.AddUserProfilePreference("download_bubble.partial_view_enabled", false);
            option.AddUserProfilePreference("profile.default_content_setting_values.automatic_downloads", 1);
            // A path that does not point to an existing file is ignored, and the driver falls back
            // to its default browser lookup.
            if(File.Exists(browserBinaryPath)) {
                option.BinaryLocation = browserBinaryPath;
            }
            return option;
        }

        Process GetChromeProcess(int serviceProcessId) {
            Process result = ProcessInfo.FindProcessInDescendants(serviceProcessId, "chrome");

            if(result == null) {
                throw new AdapterOperationException("Chrome process is not found.");
            }
            return result;
        }

        protected override WebDriver CreateWebDriverCore(string webDriverPath, string browserBinaryPath) {
            
            ChromeDriverService service = string.IsNullOrWhiteSpace(webDriverPath) ? ChromeDriverService.CreateDefaultService() : ChromeDriverService.CreateDefaultService(webDriverPath);
            ChromeOptions options = GetChromeOptions(browserBinaryPath);
            ChromeDriver driver = new ChromeDriver(service, options, DefaultCommandTimeout);
            EasyTestTracer.Tracer.LogText("service.ProcessId: {0}", service.ProcessId);
            // The driver service launches Chrome, so Chrome is found among that process's
            // descendants; this throws if none is found.
            Process chromeProcess = GetChromeProcess(service.ProcessId);
            EasyTestTracer.Tracer.LogText("chromeProcess.MainWindowHandle: {0}", chromeProcess.MainWindowHandle);
            browserWindowHandle = chromeProcess.MainWindowHandle;
            return driver;
        }

        protected override void DisposeWebDriver(WebDriver webDriver) {
            // Close ends the current window before Quit shuts down the session and the driver
            // process.
            webDriver.Close();
            webDriver.Quit();
        }

        protected override IntPtr BrowserWindowHandle {
            get { return browserWindowHandle; }
        }

        AutomationElement PagePane {
            get {
                AutomationElement parent = AutomationElement.FromHandle(BrowserWindowHandle);
                // FindFirst searches every descendant for a window of this class and returns null
                // when none exists.
                Condition condition = new PropertyCondition(AutomationElement.ClassNameProperty, "Chrome_RenderWidgetHostHWND");
                return parent.FindFirst(TreeScope.Descendants, condition);
            }
        }

        #region IPagePaneHolder Members

        IntPtr IPagePaneHolder.PagePaneHandle {
            get { return new IntPtr(PagePane.Current.NativeWindowHandle); } 
        }

        #endregion

        bool IChromiumBrowser.UseUserProfile { get; set; }
    }
}
