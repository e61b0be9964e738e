// Host part: builds PodAmbientNoiseMonitoringScene - the monitor panel, its info and room-choice panels and the room entry prefab.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static CognitiveSceneParts;

public static class AmbientNoiseScene
{
    public static void Build()
    {
        // Built with no parent, so the scene root is a top-level object, and the monitor panel is
        // a component on it.
        GameObject root = Node("PodAmbientNoiseMonitoringScene", null);
        AmbientNoiseMonitorPanelUI panel = root.AddComponent<AmbientNoiseMonitorPanelUI>();
        Transform prefabs = Prefabs(root.transform);

        // The room entry lives under the prefabs node and is handed to the panel below as
        // roomChoiceEntryPrefab.
        GameObject entry = Node("RoomEntry", prefabs, typeof(AmbientNoiseMonitorRoomEntry));
        AmbientNoiseMonitorRoomEntry roomEntry = entry.GetComponent<AmbientNoiseMonitorRoomEntry>();
        Button button = Node("button", entry.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
        Set(roomEntry, "button", button);
        // The room name sits on the entry's button, while the choice text sits beside it on the
        // entry itself.
        Set(roomEntry, "roomNameText", Add<TextMeshProUGUI>("roomNameText", button.transform));
        Set(roomEntry, "choiceText", Add<TextMeshProUGUI>("choiceText", entry.transform));

        GameObject infoTextPanel = Node("infoTextPanel", root.transform);
        GameObject roomChoicePanel = Node("roomChoicePanel", root.transform);
        Set(panel, "infoTextPanel", infoTextPanel);
        Set(panel, "infoText", Add<TextMeshProUGUI>("infoText", infoTextPanel.transform));
        Set(panel, "roomChoicePanel", roomChoicePanel);
        Set(panel, "roomChoiceInfoText", Add<TextMeshProUGUI>("roomChoiceInfoText", roomChoicePanel.transform));
        Set(panel, "roomChoiceContent", Node("roomChoiceContent", roomChoicePanel.transform).GetComponent<RectTransform>());
        Set(panel, "roomChoiceEntryPrefab", entry);
        Set(panel, "continueButton", MakeButton("continueButton", root.transform, "Continue"));
    }
}
