// Stand-in for Microsoft Office interop: filled by the Office stand-in work.
namespace Microsoft.Office.Core { }
