/*
 * Test command that creates the "Dialog" test control with an empty name, then calls its
 * extendable act with the main parameter as the action and the extra parameter as its only
 * argument.
 */
using DevExpress.EasyTest.Framework;
using DevExpress.ExpressApp.EasyTest.WebAdapter.Commands;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter.Commands {
    public class BrowserActionCommandEx : Command {
        protected override void InternalExecute(ICommandAdapter adapter) {
            var dialog = adapter.CreateTestControl("Dialog", string.Empty);
            dialog.GetInterface<IControlExtendableAct>().ActEx(Parameters.MainParameter.Value, new string[] { Parameters.ExtraParameter.Value });
        }
    }
}
