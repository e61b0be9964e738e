using UnityEngine;
using System.IO.Ports;
using System.Text;
using UnityEngine.UI;
using Integrations.SLM;
using System.Threading;

namespace Stimuli.Pod
{
    public class PodStateVisualizer : MonoBehaviour
    {
        [SerializeField]
        private Text titleA, titleB, outputWindowA, outputWindowB;
        [SerializeField]
        private InputField inputWindowA, inputWindowB;
        [SerializeField]
        private Button getLevelButton;

        private SerialPort portA, portB;

        private SoundLevelMeter slm;

        void Awake()
        {
            getLevelButton.onClick.AddListener(GetLevel);
        }

        void Start()
        {
            // Only the first two reported ports are used, as A and B; any others are ignored.
            string[] ports = SerialPort.GetPortNames();

            try
            {
                if (ports.Length == 0)
                {
                    titleA.text = "Disabled";
                    inputWindowA.interactable = false;
                }
                else
                {
                    titleA.text = ports[0];
                    // Both test ports are opened at 19200 baud.
                    portA = new SerialPort(ports[0], 19200);
                    portA.Open();
                }
            }
            catch
            {
                portA = null;
                titleA.text = "Disabled";
                inputWindowA.interactable = false;
            }

            try
            {
                if (ports.Length <= 1)
                {
                    titleB.text = "Disabled";
                    inputWindowB.interactable = false;
                }
                else
                {
                    titleB.text = ports[1];
                    portB = new SerialPort(ports[1], 19200);
                    portB.Open();
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                portB = null;
                titleB.text = "Disabled";
                inputWindowB.interactable = false;
            }
        }

        void OnDestroy()
        {
            // Releases the ports, so they are not left locked once the page is gone.
            portA?.Close();
            portB?.Close();
        }

        void Update()
        {
            // A single Return press sends any non-empty field, so both windows can send on the
            // same frame.
            if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrWhiteSpace(inputWindowA.text))
            {
                SendCOMMessageA(inputWindowA.text);
                inputWindowA.text = "";
                inputWindowA.Select();
                inputWindowA.ActivateInputField();
            }

            if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrWhiteSpace(inputWindowB.text))
            {
                SendCOMMessageB(inputWindowB.text);
                inputWindowB.text = "";
                inputWindowB.Select();
                inputWindowB.ActivateInputField();
            }

            if (portA != null)
            {
                if (portA.BytesToRead > 0)
                {
                    // Reads only what is buffered now; a UTF-8 character split across frames can
                    // decode as replacement characters.
                    byte[] bytes = new byte[portA.BytesToRead];
                    portA.Read(bytes, 0, bytes.Length);
                    string str = Encoding.UTF8.GetString(bytes);

                    //Replace carriage returns with a newline, that way newline code is easier to read.
                    str = str.Replace('\r', '\n');

                    outputWindowA.text += str;
                    // Setting this to 0,0 scrolls the view to the bottom after new text is added.
                    outputWindowA.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 0);
                }
            }

            if (portB != null)
            {
                if (portB.BytesToRead > 0)
                {
                    byte[] bytes = new byte[portB.BytesToRead];
                    portB.Read(bytes, 0, bytes.Length);
                    string str = Encoding.UTF8.GetString(bytes);

                    //Replace carriage returns with a newline, that way newline code is easier to read.
                    str = str.Replace('\r', '\n');

                    outputWindowB.text += str;
                    outputWindowB.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 0);
                }
            }
        }

        /// <summary>
        /// Sends an event to the pod to change its volume, sine freq, etc.
        /// </summary>
        private void SendCOMMessageA(string message)
        {
            message = message + "\r\n"; // By default, the pod needs us to send a newline character.
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            // Reaching here with portA null throws, because Update checks only the text, not the
            // port.
            portA.Write(bytes, 0, bytes.Length);
        }

        private void SendCOMMessageB(string message)
        {
            message = message + "\r\n"; // By default, the pod needs us to send a newline character.
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            portB.Write(bytes, 0, bytes.Length);
        }

        private async void GetLevel()
        {
            // The token is never cancelled, so a connect that never finishes leaves this call
            // waiting.
            CancellationTokenSource cts = new CancellationTokenSource();

            // Connects until a connect succeeds; after that the meter is reused. A failed connect
            // gives NaN, and the next click connects again. If Connect throws, the exception
            // escapes this async void handler.
            if (slm == null)
            {
                SoundLevelMeter meter = new SoundLevelMeter(new System.Uri(BGC.Settings.BaseSettingsMenu.GetSettingString("SoundLevelMeterURL")).Authority, "admin", "PASSWORD_PLACEHOLDER", true);
                if (await meter.Connect("Channel1", cts.Token))
                {
                    slm = meter;
                }
            }

            // Always measures at 250 Hz; the second argument is passed through unchanged.
            double result = slm == null ? double.NaN : await slm.GetToneLevelSPL(250, 5, cts.Token);
            outputWindowB.text += $"Freq {250} level: {result}\n";
            outputWindowB.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 0);
        }
    }
}
