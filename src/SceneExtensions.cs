using UnityEngine;
using UnityEngine.SceneManagement;

public static class SceneExtensions
{
    /// <summary>The first T in the scene's root objects and their children, active or not.</summary>
    public static T GetMonoBehaviour<T>(this Scene scene) where T : MonoBehaviour
    {
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            T component = root.GetComponentInChildren<T>(true);
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }

    public static void SetActive(this Scene scene, bool active)
    {
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            root.SetActive(active);
        }
    }
}
