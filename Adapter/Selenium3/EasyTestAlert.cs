/*
 * Adapts a Selenium IAlert to IEasyTestAlert by forwarding the text, accept and dismiss calls
 * directly to the wrapped alert, with no state of its own.
 */
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using OpenQA.Selenium;
namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    sealed class EasyTestAlert : IEasyTestAlert {
        private readonly IAlert alert;

        public EasyTestAlert(IAlert alert) {
            this.alert = alert;
        }

        string IEasyTestAlert.Text {
            get { return alert.Text; }
        }

        void IEasyTestAlert.Accept() {
            alert.Accept();
        }

        void IEasyTestAlert.Dismiss() {
            alert.Dismiss();
        }
    }
}
