using BGC.Parameters;

namespace Stimuli.Pod
{
    /// <summary>
    /// Connects the pod before the pod stages; passed over when it is already connected.
    /// </summary>
    [PropertyChoiceTitle("Pod Initialization", "PodInitialization")]
    public class PodInitializationStageInfo : BatteryStageInfo
    {
    }
}
