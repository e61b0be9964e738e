// Host part: builds CorsiTaskScene - the engine, nine block positions, the block prefab (with its animals) and the distractor.
using Cognitive.CorsiBlocks;
using UnityEngine;
using UnityEngine.UI;
using static CognitiveSceneParts;

public static class CorsiScene
{
    /// <summary>
    /// One anchored position per block. The engine makes one block per position, so this length
    /// sets the block count and caps the longest span (9 here).
    /// </summary>
    static readonly Vector2[] layout =
    {
        new Vector2(-300, 250), new Vector2(50, 300), new Vector2(320, 180),
        new Vector2(-180, 60), new Vector2(150, 20), new Vector2(-350, -120),
        new Vector2(0, -160), new Vector2(300, -100), new Vector2(-120, -300)
    };

    public static void Build()
    {
        GameObject root = Node("CorsiTaskScene", null);
        NeoCorsiBlocksEngine engine = root.AddComponent<NeoCorsiBlocksEngine>();
        Transform prefabs = Prefabs(root.transform);

        // The block prefab, which the engine instantiates once per position. The fields set below
        // name the controller's serialized fields.
        GameObject block = Node("CorsiBlock", prefabs, typeof(Image), typeof(Button), typeof(CorsiButtonController));
        CorsiButtonController controller = block.GetComponent<CorsiButtonController>();
        GameObject animals = Node("Animals", block.transform);
        Set(controller, "corsiButton", block.GetComponent<Button>());
        Set(controller, "corsiAnimalsGroup", animals);
        GameObject anonymous = Node("Anonymous", block.transform, typeof(Image));
        // Hidden when built; the controller decides what shows.
        anonymous.SetActive(false);
        Set(controller, "anonymousBlock", anonymous);
        // Each name is both a child name and a controller field, and the animator field is that
        // name plus "Animator", e.g. "dogAnimator". Renaming one side needs the other.
        foreach (string animal in new[] { "gopher", "dog", "monkey" })
        {
            GameObject go = Node(animal, animals.transform, typeof(Image), typeof(Animator));
            go.SetActive(false);
            Set(controller, animal, go);
            Set(controller, animal + "Animator", go.GetComponent<Animator>());
        }

        // Where the blocks go; the blocks themselves are made from the prefab.
        Transform positions = Node("BlockPositions", root.transform).transform;
        // Kept inactive; the engine's blocks are separate copies of the prefab.
        positions.gameObject.SetActive(false);
        Button[] blockPositions = new Button[layout.Length];
        for (int i = 0; i < layout.Length; ++i)
        {
            blockPositions[i] = Add<Button>("Position" + (i + 1), positions);
            blockPositions[i].GetComponent<RectTransform>().anchoredPosition = layout[i];
        }

        GameObject panel = Node("distractorPanel", root.transform);
        panel.SetActive(false);
        Transform slot = Node("StimulusSlot", panel.transform).transform;
        GameObject stimulusObject = Node("Stimulus", slot, typeof(Image), typeof(CanvasGroup), typeof(DraggableStimulus));
        DraggableStimulus stimulus = stimulusObject.GetComponent<DraggableStimulus>();
        Set(stimulus, "stimulusImage", stimulusObject.GetComponent<Image>());
        Set(stimulus, "parentToReturnTo", slot);
        DragToDropSpot dogHouse = null;
        // The dog house comes first, so dogHouse below keeps that spot and the monkey house is
        // never kept.
        foreach (bool isDogHouse in new[] { true, false })
        {
            DragToDropSpot spot = Node(isDogHouse ? "DogHouse" : "MonkeyHouse", panel.transform, typeof(Image), typeof(DragToDropSpot)).GetComponent<DragToDropSpot>();
            spot.GetComponent<Image>().sprite = NamedSprite(spot.name);
            Set(spot, "stimulus", stimulus);
            Set(spot, "isDogHouse", isDogHouse);
            dogHouse = dogHouse ?? spot;
        }
        // Both food buttons report to the dog house's handlers.
        MakeButton("Bone", panel.transform, "Bone").onClick.AddListener(dogHouse.ClickedBone);
        MakeButton("Banana", panel.transform, "Banana").onClick.AddListener(dogHouse.ClickedBanana);

        Set(engine, "blockPositions", blockPositions);
        Set(engine, "corsiBlockPrefab", block);
        Set(engine, "instructionText", Add<Text>("instructionText", root.transform));
        Set(engine, "startButton", MakeButton("startButton", root.transform));
        Set(engine, "doneButton", MakeButton("doneButton", root.transform, "Done"));
        Set(engine, "distractorPanel", panel);
        Set(engine, "distractorStimulus", stimulus);
        Set(engine, "dogSprite", NamedSprite("Dog"));
        Set(engine, "monkeySprite", NamedSprite("Monkey"));
    }

    /// <summary>
    /// A 1x1 sprite pivoted at its centre. Only the texture name differs between the sprites made
    /// here.
    /// </summary>
    static Sprite NamedSprite(string name)
    {
        Texture2D texture = new Texture2D(1, 1) { name = name };
        return Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    }
}
