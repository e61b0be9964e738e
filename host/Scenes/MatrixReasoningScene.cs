// Host part: builds MatrixReasoningTaskScene - the engine, its panels, stats screen, timer and the answer button prefab.
using Cognitive.MatrixReasoning;
using UnityEngine;
using UnityEngine.UI;
using static CognitiveSceneParts;

public static class MatrixReasoningScene
{
    public static void Build()
    {
        GameObject root = Node("MatrixReasoningTaskScene", null);
        MatrixReasoningEngine engine = root.AddComponent<MatrixReasoningEngine>();
        Transform prefabs = Prefabs(root.transform);

        // One prefab carries both the image and the button. Its own Image is the background, and
        // the child "Picture" holds the picture.
        GameObject matrixButton = Node("MatrixButton", prefabs, typeof(Image), typeof(Button), typeof(MatrixImage), typeof(MatrixReasoningButton));
        MatrixImage matrixImage = matrixButton.GetComponent<MatrixImage>();
        matrixImage.background = matrixButton.GetComponent<Image>();
        matrixImage.image = Add<Image>("Picture", matrixButton.transform);

        MatrixPanel matrixPanel = Add<MatrixPanel>("matrixPanel", root.transform);
        // The matrix panel is 600x600; the response panel is half as wide, at 300x600.
        matrixPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 600);
        MatrixPanel responsePanel = Add<MatrixPanel>("responsePanel", root.transform);
        responsePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 600);

        AssessmentTimer timer = Add<AssessmentTimer>("assessmentTimer", root.transform);
        Set(timer, "timerText", Add<Text>("timerText", timer.transform));

        Text countText = Add<Text>("countText", root.transform);
        Text explanationText = Add<Text>("explanationText", root.transform);
        // The explanation text starts hidden.
        explanationText.gameObject.SetActive(false);

        Set(engine, "assessmentTimer", timer);
        Set(engine, "matrixPanel", matrixPanel);
        Set(engine, "responsePanel", responsePanel);
        Set(engine, "matrixAssets", Add<MatrixReasoningAssets>("matrixAssets", root.transform));
        Set(engine, "previousButton", MakeButton("previousButton", root.transform));
        Set(engine, "nextButton", MakeButton("nextButton", root.transform));
        Set(engine, "countText", countText);
        Set(engine, "explanationText", explanationText);
        Set(engine, "matrixButtonPrefab", matrixButton);

        // The stats screen covers the task and is built last so it lists after it.
        MatrixReasoningStats stats = Add<MatrixReasoningStats>("statsPanel", root.transform);
        Set(stats, "engine", engine);
        Set(stats, "statsTitleField", Add<Text>("statsTitleField", stats.transform));
        Set(stats, "statsTextArea", Node("statsTextArea", stats.transform));
        Image image = Add<Image>("image", stats.transform);
        // The stats image starts hidden.
        image.gameObject.SetActive(false);
        Set(stats, "image", image);
        Set(stats, "continueButton", MakeButton("continueButton", stats.transform));
        Set(stats, "textFont", new Font("Arial"));
        // A two-way link: the stats panel holds the engine, and the engine holds the stats panel.
        Set(engine, "statsPanel", stats);
    }
}
