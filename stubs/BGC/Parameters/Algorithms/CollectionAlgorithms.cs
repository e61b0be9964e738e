// Replaces the maker's response-collection algorithm choices of the dial task (named in its attributes only).
namespace BGC.Parameters.Algorithms.FixedCollection
{
    [PropertyChoiceTitle("Fixed Collection", "FixedCollection")]
    public class FixedCollectionAlgorithm : CommonPropertyGroup, IResponseCollectionAlgorithm
    {
    }
}

namespace BGC.Parameters.Algorithms
{
    [PropertyChoiceTitle("Expanding Collection", "ExpandingCollection")]
    public class ExpandingCollectionAlgorithm : CommonPropertyGroup, IResponseCollectionAlgorithm
    {
    }

    [PropertyChoiceTitle("Scripted Collection", "ScriptedCollection")]
    public class ScriptedCollectionAlgorithm : CommonPropertyGroup, IResponseCollectionAlgorithm
    {
    }
}
