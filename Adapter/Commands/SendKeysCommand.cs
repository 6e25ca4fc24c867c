/*
 * Test command that types the main parameter into the focused window through SendKeys, pausing one
 * second before and after, then waits for the browser to respond.
 */
using System.Threading;
using System.Windows.Forms;
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.WebAdapter;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter.Commands {
	public class SendKeysCommand : Command {
		protected override void InternalExecute(ICommandAdapter adapter) {
			Thread.Sleep(1000);
			SendKeys.SendWait(Parameters.MainParameter.Value);
			Thread.Sleep(1000);
			((IWebCommandAdapter)adapter).WaitForBrowserResponse();
		}
	}
}
