// Replacement for the BGC library's BGC.Study.Logging namespace: files import it, nothing in it is used.
namespace BGC.Study.Logging { }
