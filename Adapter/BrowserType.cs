/*
 * Enumerates four browser kinds: IE, Chrome, Firefox and Edge, numbered from zero.
 */
namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    public enum BrowserType {
        IE,
        Chrome,
        Firefox,
        Edge
    }
}
