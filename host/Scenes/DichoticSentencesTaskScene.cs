// Host: the dichotic sentences task scene, with one response button per sentence (six).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class DichoticSentencesTaskScene
{
    public static void Build()
    {
        GameObject root = HostBuilder.Build(typeof(DichoticSentencesTaskEngine), "DichoticSentencesTaskScene");
        // Six buttons, indices 0 to 5. A button already found at taskButtons{i}Row/taskButtons{i}
        // is reused; otherwise the row, the button, its Image and a Text child are added.
        Button[] buttons = Enumerable.Range(0, 6).Select(i =>
        {
            Transform existing = root.transform.Find($"taskButtons{i}Row/taskButtons{i}");
            if (existing != null)
            {
                return existing.GetComponent<Button>();
            }

            GameObject element = HostBuilder.Child(HostBuilder.Child(root.transform, $"taskButtons{i}Row").transform, $"taskButtons{i}");
            element.AddComponent<Image>();
            HostBuilder.Child(element.transform, "Text").AddComponent<Text>();
            return element.AddComponent<Button>();
        }).ToArray();
        // Array order is index order, so taskButtons[i] is always the button at taskButtons{i}.
        HostBuilder.SetField(root.GetComponent<DichoticSentencesTaskEngine>(), "taskButtons", buttons);
        // Activated only after the field is set.
        root.SetActive(true);
    }
}
