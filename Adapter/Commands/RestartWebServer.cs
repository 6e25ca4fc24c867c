/*
 * Test command that casts the adapter to the web command adapter and asks it to restart the web
 * server.
 */
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using DevExpress.EasyTest.Framework;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter.Commands {
	public class RestartWebServer : Command {
		protected override void InternalExecute(ICommandAdapter adapter) {
			((WebCommandAdapter)adapter).RestartWebServer();
		}
	}
}
