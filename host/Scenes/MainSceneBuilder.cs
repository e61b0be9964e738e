// Host: the main scene - MenuManager with its dialogs, status and copy panels, download cache, and the start-up tasks.
using System;
using System.IO;
using Cognitive.MatrixReasoning;
using UnityEngine;

public static class MainSceneBuilder
{
    /// <summary>The matrix reasoning picture archive, copied beside the host.</summary>
    private static string MatrixReasoningArchive => Path.Combine(AppContext.BaseDirectory, "Assets", "MatrixReasoning.bytes");

    public static void Build()
    {
        GameObject root = HostBuilder.Build(typeof(MenuManager), "MenuManager");
        // Both panels stay hidden until MenuManager shows them.
        root.transform.Find("statusPanel").gameObject.SetActive(false);
        root.transform.Find("copyPanel").gameObject.SetActive(false);

        MRExtraction extraction = HostBuilder.Child(root.transform, "StartupTasks").AddComponent<MRExtraction>();
        HostBuilder.SetField(extraction, "mrImageZip", new TextAsset(File.ReadAllBytes(MatrixReasoningArchive)));

        root.SetActive(true);
    }
}
