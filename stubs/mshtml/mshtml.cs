// Stand-in for the mshtml interop types, which are not served: the HTML document and element of the
// WebBrowser control, declared as the COM dispatch interfaces MSHTML implements, so that a cast of
// WebBrowser.Document and the calls go to the live document through IDispatch.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument
    {
        [DispId(1088)]
        IHTMLElement getElementById(string v);
    }

    [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        [DispId(-2147417085)]
        string innerText { get; set; }
    }
}
