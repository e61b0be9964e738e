// Replacement for the BGC.UI namespaces that files import without using a type from them.
namespace BGC.UI.Elements { }
namespace BGC.UI.Frames { }
namespace BGC.UI.Avatar.DrHear { }
