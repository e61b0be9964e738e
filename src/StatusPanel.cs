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
        get => titleText.text;
        set => titleText.text = value;
    }

    public string Status
    {
        get => statusText.text;
        set => statusText.text = value;
    }
}
