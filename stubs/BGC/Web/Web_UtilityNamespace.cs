// Replacement for the BGC library's BGC.Web.Utility namespace: files import it, nothing in it is used.
namespace BGC.Web.Utility { }
