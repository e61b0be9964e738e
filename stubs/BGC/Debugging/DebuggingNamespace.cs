// Replacement for the BGC library's BGC.Debugging namespace: files import it, nothing in it is used.
namespace BGC.Debugging { }
