/*
 * Stand-in for Internet Explorer's mshtml COM type library, which exists only on Windows. It holds
 * the one member the program reads, the document title as nameProp, so the code builds here.
 */
namespace mshtml
{
    public class HTMLDocument
    {
        public string nameProp { get; set; }
    }
}
