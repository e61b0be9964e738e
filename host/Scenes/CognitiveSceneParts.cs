// Host part: small builders the matrix reasoning, Corsi and ambient-noise scenes share (objects, buttons, prefab holder).
using System;
using UnityEngine;
using UnityEngine.UI;

static class CognitiveSceneParts
{
    /// <summary>
    /// A child of parent (an inactive root when parent is null) with the given components; they wake
    /// only once the object is active in the hierarchy.
    /// </summary>
    public static GameObject Node(string name, Transform parent, params Type[] components)
    {
        GameObject go;
        if (parent == null)
        {
            go = new GameObject(name);
            go.SetActive(false);
        }
        else
        {
            go = HostBuilder.Child(parent, name);
        }
        foreach (Type type in components)
            go.AddComponent(type);
        return go;
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return Node(name, parent, typeof(T)).GetComponent<T>();
    }

    public static Button MakeButton(string name, Transform parent, string label = "")
    {
        Button button = Node(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
        Add<Text>("Text", button.transform).text = label;
        return button;
    }

    public static void Set(object target, string field, object value) => HostBuilder.SetField(target, field, value);

    /// <summary>
    /// An inactive holder for prefab templates; a template stays active itself, so its copies wake
    /// under an active parent.
    /// </summary>
    public static Transform Prefabs(Transform root)
    {
        GameObject holder = Node("Prefabs", root);
        holder.SetActive(false);
        return holder.transform;
    }
}
