// Replacement for the BGC library's BGC.LogUtility.CSV namespace: files import it, nothing in it is used.
namespace BGC.LogUtility.CSV { }
