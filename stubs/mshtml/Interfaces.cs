// Stand-in for the mshtml COM interop assembly (not served here): the document, element and style
// interfaces Classes/BrowserFix reads, as plain interfaces (not COM-imported, so a live MSHTML
// document does not cast to them and BrowserFix leaves the page unchanged).
namespace mshtml
{
    public interface HTMLDocument
    {
        IHTMLElement body { get; }
    }

    public interface IHTMLElement
    {
        IHTMLStyle style { get; }
    }

    public interface IHTMLStyle
    {
        string width { get; set; }
    }
}
