/*
 * Starts Chrome through ChromeDriver for EasyTest and records the browser's main window handle so
 * UI Automation can reach the page area. CreateWebDriverCore builds the options, starts the driver
 * service, then searches the service's descendant processes for the chrome process and caches its
 * window handle. PagePane and PagePaneHandle later search inside that cached window.
 * UseUserProfile must be set before the driver is created, because the options are built from it
 * at that moment.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using System.Diagnostics;
using OpenQA.Selenium.Remote;
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using System.Windows.Automation;
using System;
namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    public class ChromeBrowser : WebBrowserBase, IPagePaneHolder, IChromiumBrowser {
        /// <summary>
        /// Unexpected prompts are left open rather than answered automatically, so tests can read
        /// and handle them. The binary path is used only when it names an existing file, so a null
        /// or empty path keeps the driver's default browser.
        /// </summary>
        private ChromeOptions GetChromeOptions(String browserBinaryPath) {
            ChromeOptions chrome = new ChromeOptions();
            chrome.UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore;
            chrome.AddArguments("chrome.switches", "--disable-extensions");
            if(((IChromiumBrowser)this).UseUserProfile) {
                chrome.AddArguments(@"--user-data-dir=c:\chrome-dev-profile");
            }
            chrome.AddUserProfilePreference("download.prompt_for_download", true);
            chrome.AddUserProfilePreference("profile.default_content_setting_values.automatic_downloads", 1);
            if(System.IO.File.Exists(browserBinaryPath))
                chrome.BinaryLocation = browserBinaryPath;
            return chrome;
        }
        private Process GetChromeProcess(int serviceProcessId) {
            Process result = ProcessInfo.FindProcessInDescendants(serviceProcessId, "chrome");
            if(result == null) {
                throw new AdapterOperationException("Chrome process is not found.");
            }
            return result;
        }
        protected override RemoteWebDriver CreateWebDriverCore(String webDriverPath, String browserBinaryPath) {
            ChromeDriverService service = String.IsNullOrWhiteSpace(webDriverPath)
                ? ChromeDriverService.CreateDefaultService()
                : ChromeDriverService.CreateDefaultService(webDriverPath);
            var options = GetChromeOptions(browserBinaryPath);
            ChromeDriver chromeDriver = new ChromeDriver(service, options);
            EasyTestTracer.Tracer.LogText("service.ProcessId: {0}", service.ProcessId);
            // The driver service starts Chrome, so its process id is the root of the descendant
            // search. If no chrome process is found, creation fails with
            // AdapterOperationException.
            Process chromeProcess = GetChromeProcess(service.ProcessId);
            EasyTestTracer.Tracer.LogText("chromeProcess.MainWindowHandle: {0}", chromeProcess.MainWindowHandle);
            browserWindowHandle = chromeProcess.MainWindowHandle;
            return chromeDriver;
        }
        protected override void DisposeWebDriver(RemoteWebDriver webDriver) {
            // Close shuts the current window, then Quit ends the session and the driver service.
            webDriver.Close();
            webDriver.Quit();
        }
        private IntPtr browserWindowHandle;
        protected override IntPtr BrowserWindowHandle {
            get { return browserWindowHandle; }
        }
        private AutomationElement PagePane {
            get {
                var root = AutomationElement.FromHandle(BrowserWindowHandle);
                // Searches the whole subtree of the cached browser window and returns the first
                // element with this window class.
                Condition matchCondition = new PropertyCondition(AutomationElement.ClassNameProperty, "Chrome_RenderWidgetHostHWND");
                return root.FindFirst(TreeScope.Descendants, matchCondition);
            }
        }
        IntPtr IPagePaneHolder.PagePaneHandle {
            get {
                return new IntPtr(PagePane.Current.NativeWindowHandle);
            }
        }
        bool IChromiumBrowser.UseUserProfile { get; set; }
    }
}
