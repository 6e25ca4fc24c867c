// Stand-in for DevExpress EasyTest's web adapter (DevExpress.ExpressApp.EasyTest.WebAdapter), part of the EasyTest host.
// EasyTest is DevExpress's and no registry serves it: only the members the adapter calls, written from their callers.
// The host's Internet Explorer browser, test controls, commands and Windows desktop calls are not rebuilt.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Automation;
using DevExpress.EasyTest.Framework;

namespace DevExpress.ExpressApp.EasyTest.WebAdapter {
	public interface IEasyTestWebBrowser {
		void Navigate(string url);
		void Refresh();
		void GoBack();
		void GoForward();
		void SetWindowSize(int width, int height);
		object ExecuteScript(string script);
		void Close();
		IntPtr BrowserWindowHandle { get; }
		IntPtr DialogWindowHandle { get; }
		IEasyTestAlert Alert { get; }
	}
	public interface IEasyTestAlert {
		string Text { get; }
		void Accept();
		void Dismiss();
	}
	public interface IHtmlProvider {
		string GetHtml();
	}
	public interface IBrowserScreenshot {
		Image GetImage();
	}
	public interface IPagePaneHolder {
		IntPtr PagePaneHandle { get; }
	}
	public interface IBrowserAction {
		void DoAction();
	}
	public interface IMultipleTabsSupport {
		void CheckTabsCount(string tabsCount);
		void OpenNewEmptyTab(string newTabName);
		void ProcessUrlAsynchronously(string url);
		void OpenNewTab(string newTabName);
		void ActivateTab(string tabName);
		void CloseTab(string tabName);
	}
	public interface IWebCommandAdapter {
		void WaitForBrowserResponse();
	}
	public class WebAdapter : IApplicationAdapter {
		public IEasyTestWebBrowser WebBrowser { get; private set; }
		/// <summary>
		/// Registers nothing in this stub, while the host's web adapter registers its own web
		/// commands here.
		/// </summary>
		public virtual void RegisterCommands(IRegisterCommand registrator) {
		}
		protected virtual IEasyTestWebBrowser CreateWebBrowser(TestApplication testApplication) {
			throw new AdapterOperationException(string.Format("The '{0}' browser is the EasyTest host's Internet Explorer browser, which is not part of this stand-in.", testApplication.Browser));
		}
		public void RunApplication(TestApplication testApplication) {
			WebBrowser = CreateWebBrowser(testApplication);
			string url = testApplication.FindParamValue("Url");
			if(!string.IsNullOrEmpty(url)) {
				WebBrowser.Navigate(url);
			}
		}
		public ICommandAdapter CreateCommandAdapter() {
			return new WebCommandAdapter(this);
		}
	}
	public class WebCommandAdapter : ICommandAdapter, IWebCommandAdapter {
		readonly WebAdapter adapter;
		public WebCommandAdapter(WebAdapter adapter) {
			this.adapter = adapter;
		}
		public virtual void RestartWebServer() {
			EasyTestTracer.Tracer.LogText("RestartWebServer: the EasyTest host restarts the tested web site.");
		}
		public void WaitForBrowserResponse() {
			(adapter.WebBrowser as IBrowserAction)?.DoAction();
		}
		public ITestControl CreateTestControl(string controlType, string name) {
			throw new AdapterOperationException(string.Format("Cannot create the '{0}' {1} control: the EasyTest host's test controls are not part of this stand-in.", name, controlType));
		}
	}
}

namespace DevExpress.ExpressApp.EasyTest.WebAdapter.Utils {
	public static class Win32Helper {
		public static IntPtr GetLastActivePopup(IntPtr windowHandle) {
			return windowHandle;
		}
		/// <summary>
		/// Always returns IntPtr.Zero here, as though no dialog box were found; the host's helper
		/// looks up the dialog window of the given process.
		/// </summary>
		public static IntPtr FindDialogBoxHandle(int processId, TreeScope scope) {
			return IntPtr.Zero;
		}
		public static void MouseClick(IntPtr windowHandle, Point point) {
		}
	}
	public static class WebServerHelper {
		public static void KillProcess(string processName) {
			foreach(Process process in Process.GetProcessesByName(processName)) {
				process.Kill();
			}
		}
	}
}

namespace DevExpress.ExpressApp.EasyTest.WebAdapter.Commands {
	public class WebCheckValidationResultCommand {
		public static string GetFieldValue(ICommandAdapter adapter, string fieldName) {
			return adapter.CreateTestControl("Field", fieldName).GetInterface<IControlText>().Text;
		}
		public static string SafeGetFieldValue(ICommandAdapter adapter, string fieldName) {
			try {
				return GetFieldValue(adapter, fieldName);
			}
			catch(AdapterOperationException) {
				return string.Empty;
			}
		}
	}
}
