using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.CorsiBlocks
{
    /// <summary>
    /// Drives one Corsi block: its colour cue, the animal shown on it and the timed return after a
    /// cue.
    /// </summary>
    public class CorsiButtonController : MonoBehaviour
    {
        [SerializeField]
        Button corsiButton;
        [SerializeField]
        GameObject corsiAnimalsGroup;
        [SerializeField]
        GameObject anonymousBlock;

        [SerializeField]
        GameObject gopher, dog, monkey;
        [SerializeField]
        Animator gopherAnimator, dogAnimator, monkeyAnimator;

        // The different animal types that can be activated
        public enum StimulusType
        {
            Block,
            Gopher,
            Dog,
            Monkey,
            MAX
        }
        // The colors of the corsi Blocks that will be displayed to the participant
        Color shown = new Color32(0, 0, 255, 255);
        Color highlighted = new Color32(0, 255, 0, 255);
        /// <summary>
        /// Comes from a parent object, so this block must sit under a NeoCorsiBlocksEngine.
        /// </summary>
        NeoCorsiBlocksEngine engine;
        Animator currentAnimator;
        Timer timer;
        int buttonID;
        bool wholeBlockCueActive;
        bool goUpThenGoDownActive;

        //Hash the states of the animators for performance
        int upHash = Animator.StringToHash("Up");
        int resetHash = Animator.StringToHash("Reset");

        public StimulusType CurrentAnimalType { get; private set; }

        private void Awake()
        {
            engine = GetComponentInParent<NeoCorsiBlocksEngine>();
        }
        void Start()
        {
            // Created in Start, so Update and the cue methods must not run before Start has run.
            timer = new Timer();
        }
        /// <summary>
        /// Polled from Update rather than running on its own; reports time-up once, then stays
        /// false until restarted.
        /// </summary>
        internal class Timer // Turning off the Corsi Blocks and Animals after a delay
        {
            float endTime;
            bool timerRunning;
            public void StartTimer(float duration)
            {
                endTime = Time.time +duration;
                timerRunning = true;
            }

            public bool IsTimeUp()
            {
                if(timerRunning)
                {
                    // Strictly greater than, so the cue lasts at least the full duration before
                    // the check fires.
                    if (Time.time > endTime)
                    {
                        timerRunning = false;
                        return true;
                    }
                }
                return false;
            }
        }

        public void Update()
        {
            if(timer.IsTimeUp())
            {
                // The whole-block cue is checked first, so if both flags are set only the colour
                // is reset on that tick.
                if(wholeBlockCueActive)
                {
                    BlockBaseColor();
                    goUpThenGoDownActive = false;
                }
                else if(goUpThenGoDownActive)
                {
                    GoDown();
                    wholeBlockCueActive = false;
                }
            }
        }
        // Sets the button id
        public void SetButtonID(int id)
        {
            buttonID = id;
        }

        //This method sets the stimulus that will be used when the corsiButton is activated
        public void SetAnimalType(StimulusType stimulusType)
        {
            // Block leaves currentAnimator unchanged, so the animation methods still act on the
            // animal chosen before.
            switch (stimulusType)
            {
                case StimulusType.Block:
                    CurrentAnimalType = StimulusType.Block;
                    gopher.SetActive(false);
                    dog.SetActive(false);
                    monkey.SetActive(false);
                    break;
                case StimulusType.Gopher:
                    CurrentAnimalType = StimulusType.Gopher;
                    currentAnimator = gopherAnimator;
                    gopher.SetActive(true);
                    dog.SetActive(false);
                    monkey.SetActive(false);
                    break;
                case StimulusType.Dog:
                    CurrentAnimalType = StimulusType.Dog;
                    currentAnimator = dogAnimator;
                    gopher.SetActive(false);
                    dog.SetActive(true);
                    monkey.SetActive(false);
                    break;
                case StimulusType.Monkey:
                    CurrentAnimalType = StimulusType.Monkey;
                    currentAnimator = monkeyAnimator;
                    gopher.SetActive(false);
                    dog.SetActive(false);
                    monkey.SetActive(true);
                    break;
                default:
                    Debug.Log($"Unrecognized StimulusType {stimulusType}");
                    break;
            }
        }

        // Places this object on the given button, offset by the difference in their heights
        public void Initialize(Button button)
        {
            float buttonHeight = button.GetComponent<RectTransform>().rect.height;
            // Half the height difference between this object and the button, added to the button's
            // y. Example: heights 100 and 60 raise it by 20.
            float offset = gameObject.GetComponent<RectTransform>().rect.height/2 - buttonHeight/2;
            transform.position = new Vector3(button.transform.position.x, button.transform.position.y + offset, button.transform.position.z);
        }
        // Sets the color of the corsi block to the appropriate color
        public void BlockBaseColor()
        {
            corsiButton.image.color = shown;
            wholeBlockCueActive = false;
        }

        public void BlockHighlightColor()
        {
            corsiButton.image.color = highlighted;
        }

        // Simulates a cue "up" by setting the corsiButton.color to the appropriate color
        public void WholeBlockCue()
        {
            BlockHighlightColor();
            wholeBlockCueActive = true;
            // Restarting the shared timer replaces any pending cue end, so only the latest cue
            // gets its timed return.
            timer.StartTimer(engine.CueDisplayTime);
        }
        // The following three methods control the animation for the animals
        public void GoUp()
        {
            // These need an animal type set first; until then currentAnimator is null.
            currentAnimator.SetBool(upHash, true);
        }

        public void GoDown()
        {
            currentAnimator.SetBool(upHash, false);
        }
        // Goes up then after a delay goes down
        public void GoUpThenGoDown()
        {
            GoUp();
            goUpThenGoDownActive = true;
            timer.StartTimer(engine.CueDisplayTime);
        }

        public void ResetAnimals()
        {
            // After a reset the animal is left in the up state.
            currentAnimator.SetTrigger(resetHash);
            currentAnimator.SetBool(upHash, true);
        }
        // The next three methods deal with the different types of animal activations
        public void ActivateGopher()
        {
            gopher.SetActive(true);
            dog.SetActive(false);
            monkey.SetActive(false);
        }

        public void ActivateDogAndMonkey()
        {
            dog.SetActive(true);
            monkey.SetActive(true);
            gopher.SetActive(false);
        }

        public void ActivateDogAndGopher()
        {
            dog.SetActive(true);
            monkey.SetActive(false);
            gopher.SetActive(true);
        }

        public void HideCorsiAnimalGroup()
        {
            corsiAnimalsGroup.SetActive(false);
        }
        // Toggles the anonymous block display
        public void MakeAnonymous()
        {
            anonymousBlock.SetActive(true);
        }

        public void RevealAnonymous()
        {
            anonymousBlock.SetActive(false);
        }

    }
}
