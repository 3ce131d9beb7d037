/*
 * Enumerates known web browsers, numbered from zero in declaration order.
 */
namespace Common.Helpers.UninstallList;

public enum BrowserName
{
    InternetExplorer,
    Firefox,
    Chrome,
    Opera,
    Safari
}
