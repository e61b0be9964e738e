// Replacement for the BGC library's BGC.Core namespace: files import it, nothing in it is used.
namespace BGC.Core { }
