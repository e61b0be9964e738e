// Replacement for the BGC library's BGC.Extensions namespace: files import it, nothing in it is used.
namespace BGC.Extensions { }
