using UnityEngine;

/// <summary>The main scene's download cache, handed to the screens that fetch files.</summary>
public class DownloadCache : MonoBehaviour
{
}
