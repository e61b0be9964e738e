// Replacement for the BGC SubFrame (global namespace: its users import no frames namespace): a page inside a screen.
using UnityEngine;

/// <summary>A page inside a screen, such as a settings tab; it has focus while shown.</summary>
public abstract class SubFrame : MonoBehaviour
{
    public virtual void FocusAcquired() { }

    public virtual void FocusLost() { }
}
