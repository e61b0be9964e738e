// Replacement for the BGC library's BGC.MainMenu.Stimuli namespace: files import it, nothing in it is used.
namespace BGC.MainMenu.Stimuli { }
