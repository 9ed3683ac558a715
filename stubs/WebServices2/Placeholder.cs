// Stand-in for Web Services Enhancements 2.0: filled by the WSE stand-in work.
namespace Microsoft.Web.Services2 { }
