// Replacement for BGC.UI.Dialogs.ModalDialog: a dialog shown over the screen, answered by clicking one of its buttons.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BGC.UI.Dialogs
{
    public class ModalDialog : MonoBehaviour
    {
        public enum Mode
        {
            OK,
            Ok = OK,
            OKCancel,
            OkCancel = OKCancel,
            Alert,
            YesBackground,
            YesNoBackground
        }

        public enum Response
        {
            OK,
            Ok = OK,
            Cancel,
            YES,
            NO
        }

        [SerializeField]
        private Text titleText = null;
        [SerializeField]
        private Text bodyText = null;
        [SerializeField]
        private Button buttonA = null;
        [SerializeField]
        private Button buttonB = null;
        [SerializeField]
        private Button buttonC = null;

        private static ModalDialog instance;

        private readonly Response[] buttonResponses = new Response[3];
        private Action<Response> callback;

        /// <summary>Makes this the dialog the static Show methods use, and hides it.</summary>
        public void Initialize()
        {
            instance = this;
            buttonA.onClick.AddListener(() => Answer(0));
            buttonB.onClick.AddListener(() => Answer(1));
            buttonC.onClick.AddListener(() => Answer(2));
            gameObject.SetActive(false);
        }

        /// <summary>The icon is not shown: no caller passes one.</summary>
        public static void ShowSimpleModal(Mode mode, string headerText, string bodyText,
            Action<Response> callback = null, Sprite icon = null, bool leftAlignBody = false)
        {
            switch (mode)
            {
                case Mode.OKCancel:
                    instance.Show(headerText, bodyText, callback, leftAlignBody,
                        ("OK", Response.OK), ("Cancel", Response.Cancel));
                    break;
                case Mode.YesBackground:
                    instance.Show(headerText, bodyText, callback, leftAlignBody, ("Yes", Response.YES));
                    break;
                case Mode.YesNoBackground:
                    instance.Show(headerText, bodyText, callback, leftAlignBody,
                        ("Yes", Response.YES), ("No", Response.NO));
                    break;
                default:
                    instance.Show(headerText, bodyText, callback, leftAlignBody, ("OK", Response.OK));
                    break;
            }
        }

        /// <summary>
        /// Buttons A, B and C answer OK, Cancel and NO; a button with an empty label is hidden.
        /// </summary>
        public static void ShowCustomSimpleModal(string headerText, string bodyText,
            string buttonAText, string buttonBText, string buttonCText, Action<Response> callback = null)
        {
            instance.Show(headerText, bodyText, callback, false,
                (buttonAText, Response.OK), (buttonBText, Response.Cancel), (buttonCText, Response.NO));
        }

        private void Show(string header, string body, Action<Response> callback, bool leftAlignBody,
            params (string label, Response response)[] buttons)
        {
            titleText.text = header;
            bodyText.text = body;
            bodyText.alignment = leftAlignBody ? TextAnchor.UpperLeft : TextAnchor.MiddleCenter;
            this.callback = callback;

            Button[] buttonObjects = { buttonA, buttonB, buttonC };
            for (int i = 0; i < buttonObjects.Length; i++)
            {
                bool shown = i < buttons.Length && !string.IsNullOrEmpty(buttons[i].label);
                buttonObjects[i].gameObject.SetActive(shown);
                if (shown)
                {
                    buttonObjects[i].GetComponentInChildren<Text>(true).text = buttons[i].label;
                    buttonResponses[i] = buttons[i].response;
                }
            }

            gameObject.SetActive(true);
        }

        private void Answer(int button)
        {
            Action<Response> answered = callback;
            callback = null;
            gameObject.SetActive(false);
            answered?.Invoke(buttonResponses[button]);
        }
    }
}
