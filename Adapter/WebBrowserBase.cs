/*
 * Gives the Selenium web adapter its shared browser control; subclasses create and dispose the
 * driver and supply the native browser window handle. CreateWebDriver must run first: it stores
 * the driver and measures the gap between the outer window and the page viewport, which
 * SetWindowSize later adds back. Navigation, scripts, alerts, screenshots and page source go
 * straight through the Selenium driver, while dialogs and tabs also use Win32 helpers and UI
 * Automation on the browser window. Tab support keeps a list of TabInfo records, each pairing a
 * name, a driver window handle and the tab's automation element. That list is checked against the
 * live driver and automation tree before tab actions.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Remote;
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using DevExpress.ExpressApp.EasyTest.WebAdapter.Utils;
using System.Windows.Automation;
using DevExpress.EasyTest.Framework;
using System.Windows.Forms;
using System.Linq;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
	public abstract class WebBrowserBase : IEasyTestWebBrowser, IHtmlProvider, IMultipleTabsSupport, IBrowserScreenshot, IWebDriverProvider {
		private WebDriver webDriver;
		/// <summary>
		/// Width and height that the browser frame adds around the page viewport; CreateWebDriver
		/// measures it once and SetWindowSize adds it to requested sizes.
		/// </summary>
		private Size windowIndentSize;
		protected static readonly TimeSpan DefaultCommandTimeout = TimeSpan.FromSeconds(60);
		protected abstract WebDriver CreateWebDriverCore(string webDriverPath, string browserBinaryPath);
		protected abstract void DisposeWebDriver(WebDriver webDriver);
		protected abstract IntPtr BrowserWindowHandle { get; }
		public IWebDriver WebDriver { get { return webDriver; } }

		/// <summary>
		/// Fixed one-second pause used after refresh and history navigation.
		/// </summary>
		void Wait() {
			Thread.Sleep(1000);
		}
		/// <summary>
		/// Process id of the browser's main window, read through UI Automation from the subclass's
		/// window handle.
		/// </summary>
		protected int BrowserWindowProcessId {
			get {
				AutomationElement mainWindow = AutomationElement.FromHandle(BrowserWindowHandle);
				return (int)mainWindow.GetCurrentPropertyValue(AutomationElement.ProcessIdProperty);
			}
		}
		
		public void CreateWebDriver(string webDriverPath, string browserBinaryPath) {
			try {
				this.webDriver = CreateWebDriverCore(webDriverPath, browserBinaryPath);
				Size windowSize = this.webDriver.Manage().Window.Size;
				IList scriptResult = (IList)webDriver.ExecuteScript("return [window.innerWidth, window.innerHeight];");
				// Selenium returns script numbers as long, hence the double cast. Example: a
				// 1280x800 window with a 1264x705 viewport gives an indent of 16x95.
				this.windowIndentSize = new Size(windowSize.Width - (int)(long)scriptResult[0], windowSize.Height - (int)(long)scriptResult[1]);
			}
			catch (DriverServiceNotFoundException e) {
				// The driver-not-found case is caught ahead of the general handler so it gets its
				// own message; both handlers log the error and rethrow it as
				// AdapterOperationException with the original message appended.
				EasyTestTracer.Tracer.LogError(e);
				throw new AdapterOperationException("Browser driver is not found. Register it or specify WebDriverPath in the config file: <Application ... WebDriverPath=\"[WebDriverPath]\" />. Initial exception message: " + e.Message);
			}
			catch (Exception e) {
				// Any other failure while starting the driver or measuring the window is reported
				// as a browser that is missing or has no binary path set.
				EasyTestTracer.Tracer.LogError(e);
				throw new AdapterOperationException("It seems that the requested browser is not installed or the BrowserBinaryPath parameter is not set in the config file. Specify the path to the portable version of the browser as follows or install a regular version. <Application ... BrowserBinaryPath=\"c:\\\\path_to_browser\\\\browser.exe\" />. Initial exception message: " + e.Message);
			}
		}
		/// <summary>
		/// Prefers the main window's last active popup; when that popup is the main window itself,
		/// it searches the browser process for a dialog box instead.
		/// </summary>
		protected virtual IntPtr DialogWindowHandle {
			get {
				IntPtr mainWindowHandle = BrowserWindowHandle;
				IntPtr lastWindowHandle = Win32Helper.GetLastActivePopup(mainWindowHandle);
				if (lastWindowHandle != mainWindowHandle) {
					return lastWindowHandle;
				}
				return Win32Helper.FindDialogBoxHandle(BrowserWindowProcessId, TreeScope.Element);
			}
		}
		/// <summary>
		/// Unlike refresh and the history calls, navigation adds no fixed pause.
		/// </summary>
		void IEasyTestWebBrowser.Navigate(string url) {
			this.webDriver.Navigate().GoToUrl(url);
		}
		void IEasyTestWebBrowser.Refresh() {
			this.webDriver.Navigate().Refresh();
			Wait();
		}
		void IEasyTestWebBrowser.GoBack() {
			this.webDriver.Navigate().Back();
			Wait();
		}
		void IEasyTestWebBrowser.GoForward() {
			this.webDriver.Navigate().Forward();
			Wait();
		}
		void IEasyTestWebBrowser.SetWindowSize(int width, int height) {
			// Adding the stored indent makes the given width and height apply to the page viewport
			// rather than to the outer window.
			this.webDriver.Manage().Window.Size = new Size(width, height) + windowIndentSize;
		}
		object IEasyTestWebBrowser.ExecuteScript(string script) {
			object result = null;
			// An open alert gives a null result, and so does an InvalidOperationException with
			// exactly the message checked below. Other InvalidOperationExceptions are rethrown
			// unchanged. Any other exception is logged and rewrapped with the script text.
			try {
				result = this.webDriver.ExecuteScript(script);
			}
			catch (UnhandledAlertException) {
			}
			catch (System.InvalidOperationException ex) {
				if (ex.Message != "Failed to find value field") {
					throw;
				}
			}
			catch (Exception ex) {
				string message = string.Format("Error occurs while executing the following script:{0}{1}. Exception details: {2}{0}See log for call stack.", Environment.NewLine, script, ex.Message);
				EasyTestTracer.Tracer.LogText(message);
				throw new AdapterOperationException(message);
			}
			// A result whose text is "undefined" is treated like no result and becomes null.
			if (result != null && result.ToString() == "undefined") {
				result = null;
			}
			return result;
		}
		void IEasyTestWebBrowser.Close() {
			// After the subclass disposes the driver the field is cleared, so later Close calls do
			// nothing.
			if (webDriver != null) {
				DisposeWebDriver(webDriver);
				webDriver = null;
			}
		}
		IntPtr IEasyTestWebBrowser.BrowserWindowHandle {
			get {
				return BrowserWindowHandle;
			}
		}
		IntPtr IEasyTestWebBrowser.DialogWindowHandle {
			get {
				return DialogWindowHandle;
			}
		}
		IEasyTestAlert IEasyTestWebBrowser.Alert {
			get {
				// Switching to an alert throws when none is open; that case becomes a null result.
				try {
					var alert = webDriver.SwitchTo().Alert();
					return new EasyTestAlert(alert);
				}
				catch (NoAlertPresentException) {
					return null;
				}
			}
		}
		Image IBrowserScreenshot.GetImage() {
			Screenshot screenshot = ((ITakesScreenshot)webDriver).GetScreenshot();
			// Decodes the screenshot bytes into an Image through a memory stream.
			return Image.FromStream(new MemoryStream(screenshot.AsByteArray));
		}
		string IHtmlProvider.GetHtml() {
			return webDriver.PageSource;
		}
		#region IMultipleTabsSupport
		public void CheckTabsCount(string tabsCount) {
			// The main tab is recorded first, the cache is checked, and then the parsed count is
			// compared with the driver's window count. A string that is not a number throws from
			// Int32.Parse.
			CreateMainTabInfoIfNeed();
			CheckTabsCache();
			int expectedTabsCount = Int32.Parse(tabsCount);
			if (expectedTabsCount != webDriver.WindowHandles.Count) {
				throw new AdapterOperationException(string.Format("The driver.WindowHandles.Count = '{0}' does not equal to the tabsCount = '{1}'", webDriver.WindowHandles.Count, expectedTabsCount));
			}
		}
		public void OpenNewEmptyTab(string newTabName) {
			const string url = "about:blank";
			OpenNewTab(newTabName, url);
		}
		public void ProcessUrlAsynchronously(string url) {
			// Finds the address bar by its accessible name and uses only the first match. It
			// clicks that point on screen, sets the URL through the value pattern and presses
			// Enter, and it does not wait for the page to load.
			AutomationElement mainWindow = AutomationElement.FromHandle(BrowserWindowHandle);
			Condition conditionFindAddressBar = new PropertyCondition(AutomationElement.NameProperty, "Address and search bar", PropertyConditionFlags.IgnoreCase);
			AutomationElementCollection elements = mainWindow.FindAll(TreeScope.Descendants, conditionFindAddressBar);
			ValuePattern addressBarValuePattern = elements[0].GetCurrentPattern(ValuePattern.Pattern) as ValuePattern;
			System.Windows.Point p = elements[0].GetClickablePoint();
			Win32Helper.MouseClick(IntPtr.Zero, new System.Drawing.Point((int)p.X, (int)p.Y));
			addressBarValuePattern.SetValue(url);
			SendKeys.SendWait("{ENTER}");
		}
		public void OpenNewTab(string newTabName) {
			// Opens the current page's URL again in the new tab.
			string url = webDriver.Url;
			OpenNewTab(newTabName, url);
		}

		void OpenNewTab(string newTabName, string url) {
			// Tab names must be unique among recorded tabs. The steps run in this order: record
			// the main tab, invoke the browser's "New Tab" control, find the single unrecorded
			// driver handle and switch to it, wait three seconds, navigate, then find the single
			// unrecorded tab item and store the record.
			foreach (TabInfo iterTabInfo in tabsInfo) {
				if (iterTabInfo.Name == newTabName) {
					throw new AdapterOperationException(string.Format("Another tab with name '{0}' already exists.", newTabName));
				}
			}
			CreateMainTabInfoIfNeed();
			AutomationElement mainWindow = AutomationElement.FromHandle(BrowserWindowHandle);
			Condition openNewTabCondition = new PropertyCondition(AutomationElement.NameProperty, "New Tab", PropertyConditionFlags.IgnoreCase);
			AutomationElementCollection elements = mainWindow.FindAll(TreeScope.Descendants, openNewTabCondition);
			InvokePattern invokePattern = elements[0].GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
			invokePattern.Invoke();
			TabInfo tabInfo = new TabInfo();
			tabInfo.Name = newTabName;
			// This must run before tabsInfo.Add, because it looks for the handle that no record
			// holds yet; the same applies to the automation element lookup below.
			tabInfo.WebDriverWindowHandle = GetNewTabWindowHandle();
			webDriver.SwitchTo().Window(tabInfo.WebDriverWindowHandle);
			System.Threading.Thread.Sleep(3000);
			((IEasyTestWebBrowser)this).Navigate(url);
			tabInfo.TabAutomationElement = GetAutomationElementForNewTab();
			tabsInfo.Add(tabInfo);
		}
		public void ActivateTab(string tabName) {
			// A name such as "#2" selects the driver window at index 2; CreateTabInfo returns that
			// window's recorded name, or records it as "T2" and returns that.
			if (tabName.StartsWith("#")) {
				int tabIndex = Convert.ToInt32(tabName.Substring(1));
				tabName = CreateTabInfo(tabIndex);
			}
			CheckTabsCache();
			TabInfo tabInfo = null;
			foreach (TabInfo iterTabInfo in tabsInfo) {
				if (iterTabInfo.Name == tabName) {
					tabInfo = iterTabInfo;
					break;
				}
			}
			// Each live tab item is compared with the recorded element. More than one match, a
			// disabled match, or no match throws; one enabled match switches the driver to that
			// tab's handle.
			bool tabFound = false;
			AutomationElementCollection elements = GetTabsAutomationElements();
			foreach (AutomationElement iterElement in elements) {
				if (iterElement == tabInfo.TabAutomationElement) {
					if (tabFound) {
						throw new AdapterOperationException(string.Format("There are multiple AutomationElements for the '{0}' tab", tabName));
					}
					tabFound = true;
					if (!iterElement.Current.IsEnabled) {
						throw new AdapterOperationException("The AutomationElement for this tab is disabled");
					}
					webDriver.SwitchTo().Window(tabInfo.WebDriverWindowHandle);
				}
			}
			if (!tabFound) {
				throw new AdapterOperationException(string.Format("ActivateTab: cannot find the AutomationElement for the '{0}' tab", tabName));
			}
		}
		public void CloseTab(string tabName) {
			CheckTabsCache();
			TabInfo tabInfo = null;
			// With a name, the tab is activated and its window closed; with a null or empty name,
			// the driver's current window is closed and its record is found by handle.
			if (!string.IsNullOrEmpty(tabName)) {
				foreach (TabInfo iterTabInfo in tabsInfo) {
					if (iterTabInfo.Name == tabName) {
						tabInfo = iterTabInfo;
						break;
					}
				}
				if (tabInfo == null) {
					throw new AdapterOperationException(string.Format("Cannot find the '{0}' tab", tabName));
				}
				ActivateTab(tabInfo.Name);
				webDriver.SwitchTo().Window(tabInfo.WebDriverWindowHandle).Close();
			}
			else {
				string currentWindowHandle = webDriver.CurrentWindowHandle;
				foreach (TabInfo iterTabInfo in tabsInfo) {
					if (iterTabInfo.WebDriverWindowHandle == currentWindowHandle) {
						tabInfo = iterTabInfo;
						break;
					}
				}
				webDriver.Close();
			}
			// Shifts automation elements one slot toward the end, starting at the closed tab, so
			// each later record takes its predecessor's element. Example: records holding A, B and
			// C with the second closed leaves the other two holding A and B.
			AutomationElement previousTabAE = tabInfo.TabAutomationElement;
			int tabIndex = tabsInfo.IndexOf(tabInfo);
			for (int i = tabIndex; i < tabsInfo.Count; i++) {
				AutomationElement tmp = tabsInfo[i].TabAutomationElement;
				tabsInfo[i].TabAutomationElement = previousTabAE;
				previousTabAE = tmp;
			}
			tabsInfo.Remove(tabInfo);
			TabInfo infoToActivate = null;
			// Activates the record now at the closed tab's index, or the last record when the
			// closed tab was at the end.
			if (tabIndex < tabsInfo.Count) {
				infoToActivate = tabsInfo[tabIndex];
			}
			else {
				infoToActivate = tabsInfo[tabsInfo.Count - 1];
			}
			webDriver.SwitchTo().Window(infoToActivate.WebDriverWindowHandle);
		}
		void CheckTabsCache() {
			// Throws unless the record count equals the driver's window count and every record's
			// automation element is still among the live tab items.
			if (tabsInfo.Count != webDriver.WindowHandles.Count) {
				throw new AdapterOperationException(string.Format("The driver.WindowHandles.Count = '{0}' does not equal to the tabsInfo.Count = '{1}'", webDriver.WindowHandles.Count, tabsInfo.Count));
			}
			AutomationElementCollection elements = GetTabsAutomationElements();
			foreach (TabInfo iterTabInfo in tabsInfo) {
				bool aeExists = false;
				foreach (AutomationElement iterElement in elements) {
					if (iterTabInfo.TabAutomationElement == iterElement) {
						aeExists = true;
						break;
					}
				}
				if (!aeExists) {
					throw new AdapterOperationException(string.Format("ChechTabsCache: cannot find the AutomationElement for the '{0}' tab", iterTabInfo.Name));
				}
			}
		}
		AutomationElementCollection GetTabsAutomationElements() {
			AutomationElement mainWindow = AutomationElement.FromHandle(BrowserWindowHandle);
			// Tabs are matched on the localized control type "tab item", ignoring case, anywhere
			// under the browser window.
			Condition conditionFindTabs = new PropertyCondition(AutomationElement.LocalizedControlTypeProperty, "tab item", PropertyConditionFlags.IgnoreCase);
			return mainWindow.FindAll(TreeScope.Descendants, conditionFindTabs);
		}
		/// <summary>
		/// Returns the one live tab item that no record holds, or null if there is none; several
		/// such items throw.
		/// </summary>
		AutomationElement GetAutomationElementForNewTab() {
			AutomationElementCollection tabsAutomationElements = GetTabsAutomationElements();
			AutomationElement newTabAutomationElement = null;
			foreach (AutomationElement iterElement in tabsAutomationElements) {
				bool aeExists = false;
				foreach (TabInfo iterTabInfo in tabsInfo) {
					if (iterTabInfo.TabAutomationElement == iterElement) {
						aeExists = true;
						break;
					}
				}
				if (!aeExists) {
					if (newTabAutomationElement == null) {
						newTabAutomationElement = iterElement;
					}
					else {
						throw new AdapterOperationException("There are multiple AutomationElements for a new tab");
					}
				}
			}
			return newTabAutomationElement;
		}
		/// <summary>
		/// Returns the one driver window handle that no record holds; having none or several
		/// throws.
		/// </summary>
		string GetNewTabWindowHandle() {
			string newWindowHandle = null;
			List<string> currentWindowHandles = new List<string>();
			foreach (TabInfo iterTabInfo in tabsInfo) {
				currentWindowHandles.Add(iterTabInfo.WebDriverWindowHandle);
			}
			foreach (string iterHandle in webDriver.WindowHandles) {
				if (!currentWindowHandles.Contains(iterHandle)) {
					if (string.IsNullOrEmpty(newWindowHandle)) {
						newWindowHandle = iterHandle;
					}
					else {
						throw new AdapterOperationException("There are multiple window handles for a new tab");
					}
				}
			}
			if (string.IsNullOrEmpty(newWindowHandle)) {
				throw new AdapterOperationException("Cannot find the window handle for a new tab");
			}
			return newWindowHandle;
		}
		/// <summary>
		/// Pairs a tab's name with its driver window handle and its UI Automation tab item.
		/// </summary>
		class TabInfo {
			public string Name;
			public string WebDriverWindowHandle;
			public AutomationElement TabAutomationElement;
		}
		/// <summary>
		/// Recorded tabs in the order they were added; the list stays empty until a tab operation
		/// records the main tab.
		/// </summary>
		List<TabInfo> tabsInfo = new List<TabInfo>();
		/// <summary>
		/// Only when nothing is recorded: the single driver window is recorded as "Main". More than
		/// one window, no tab item, or several tab items throw.
		/// </summary>
		void CreateMainTabInfoIfNeed() {
			if (tabsInfo.Count == 0) {
				if (webDriver.WindowHandles.Count > 1) {
					throw new AdapterOperationException("There are multiple windows already opened");
				}
				TabInfo tabInfo = new TabInfo();
				tabInfo.Name = "Main";
				tabInfo.WebDriverWindowHandle = webDriver.WindowHandles[0];
				AutomationElementCollection elements = GetTabsAutomationElements();
				if (elements.Count == 0) {
					throw new AdapterOperationException(string.Format("CreateMainTabInfo: cannot find the AutomationElement for the '{0}' tab", tabInfo.Name));
				}
				if (elements.Count > 1) {
					throw new AdapterOperationException("There are multiple windows already opened");
				}
				tabInfo.TabAutomationElement = elements[0];
				tabsInfo.Add(tabInfo);
			}
		}
		/// <summary>
		/// The same index selects both the driver window handle and the live tab item.
		/// </summary>
		string CreateTabInfo(int tabIndex) {
			if (webDriver.WindowHandles.Count < tabIndex) {
				throw new AdapterOperationException("There are multiple windows already opened");
			}
			string windowHandle = webDriver.WindowHandles[tabIndex];
			// A handle that is already recorded returns its existing name, so repeated "#n"
			// requests add no duplicate records.
			TabInfo recordedTabInfo = tabsInfo.Find(iterTabInfo => iterTabInfo.WebDriverWindowHandle == windowHandle);
			if (recordedTabInfo != null) {
				return recordedTabInfo.Name;
			}
			TabInfo tabInfo = new TabInfo();
			tabInfo.Name = "T" + tabIndex;
			tabInfo.WebDriverWindowHandle = windowHandle;
			AutomationElementCollection elements = GetTabsAutomationElements();
			tabInfo.TabAutomationElement = elements[tabIndex];
			tabsInfo.Add(tabInfo);
			return tabInfo.Name;
		}
		#endregion

	}
}
