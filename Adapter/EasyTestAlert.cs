/*
 * Adapts a Selenium IAlert to IEasyTestAlert by forwarding the text, accept and dismiss calls
 * unchanged to the alert given to the constructor.
 */
using DevExpress.ExpressApp.EasyTest.WebAdapter;
using OpenQA.Selenium;
using System.Runtime.ExceptionServices;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter
{
    internal sealed class EasyTestAlert : IEasyTestAlert {
        private readonly IAlert alert;

        public EasyTestAlert(IAlert alert) {
            this.alert = alert;
        }

        string IEasyTestAlert.Text 
        { 
            get { return alert.Text; } 
        }

        void IEasyTestAlert.Accept() 
        {
            alert.Accept();
        }

        void IEasyTestAlert.Dismiss() 
        {
            alert.Dismiss();
        }
    }
}
