using UnityEngine;
using UnityEngine.UI;

/// <summary>The main scene's status box: a title and a status line.</summary>
public class StatusPanel : MonoBehaviour
{
    [SerializeField]
    private Text titleText = null;
    [SerializeField]
    private Text statusText = null;

    public string Title
    {
        set => titleText.text = value;
    }

    public string Status
    {
        set => statusText.text = value;
    }
}
