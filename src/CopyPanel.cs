using System.Linq;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stands in for the outgoing screen during a swipe: a copy of its text, taken by TakeSnapshot,
/// shown while the panel has focus.
/// </summary>
public class CopyPanel : ModePanel
{
    [SerializeField]
    private Text snapshotText = null;

    public void TakeSnapshot()
    {
        snapshotText.text = string.Join("\n", FindObjectsOfType<Text>()
            .Where(text => text.gameObject.scene != gameObject.scene && !string.IsNullOrEmpty(text.text))
            .Select(text => text.text));
    }

    public override void FocusAcquired()
    {
        gameObject.SetActive(true);
    }

    public override void FocusLost()
    {
        gameObject.SetActive(false);
    }
}
