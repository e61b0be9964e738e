/*
 * Two runners that pick a battery's next stage: one walks the list in order, the other lets the
 * user choose each stage on a hub scene. Each supplies stages only through AdvanceToNextStage and
 * returns null once the battery is over. Running, aborting and configuration lookup are inherited
 * from BaseBatteryStageRunner.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BGC.Scripting;

namespace Stimuli
{
    public interface IBatteryStageRunner
    {
        Task<bool> RunNextStage();
        Task<bool> Abort(bool fromParent);
        bool PopSubBattery();
        bool HasConfiguration<T>() where T : class, IBatteryStageConfiguration;
        T GetConfiguration<T>() where T : class, IBatteryStageConfiguration;
        void Cleanup();
    }

    /// <summary>
    /// Runs the stages in their order.
    /// </summary>
    public class StandardBatteryStageRunner : BaseBatteryStageRunner
    {
        private readonly List<BatteryStageInfo> stages;
        private int nextStage;

        public StandardBatteryStageRunner(List<BatteryStageInfo> stages, GlobalRuntimeContext scriptContext, MenuManager menuManager)
            : base(scriptContext, menuManager)
        {
            this.stages = stages;
        }

        protected override Task<BatteryStageInfo> AdvanceToNextStage()
        {
            // nextStage only grows, so each stage is handed out once. With three stages the calls
            // return stages[0], stages[1] and stages[2], and every later call returns null.
            return Task.FromResult(nextStage < stages.Count ? stages[nextStage++] : null);
        }
    }

    /// <summary>
    /// Shows the hub scene before each stage and runs the stage chosen there; the battery ends when
    /// every stage has run or the hub is left.
    /// </summary>
    public class HubBatteryStageRunner : BaseBatteryStageRunner
    {
        private readonly HubBatteryStageInfo hubInfo;
        private readonly List<BatteryStageInfo> stages;
        /// <summary>
        /// Indices of the stages already picked on the hub. It is passed to ChooseStage and used to
        /// end the battery once every stage has been picked.
        /// </summary>
        private readonly HashSet<int> completed = new HashSet<int>();

        public HubBatteryStageRunner(HubBatteryStageInfo hubInfo, List<BatteryStageInfo> stages, GlobalRuntimeContext scriptContext, MenuManager menuManager)
            : base(scriptContext, menuManager)
        {
            this.hubInfo = hubInfo;
            this.stages = stages;
        }

        protected override async Task<BatteryStageInfo> AdvanceToNextStage()
        {
            // Ends without showing the hub once the number of distinct picked indices equals the
            // stage count. An empty stage list ends the battery at once.
            if (completed.Count == stages.Count)
            {
                return null;
            }

            var scene = await menuManager.InitiateHub(hubInfo.HubScene);
            int index = await scene.GetMonoBehaviour<HubPanelUI>().ChooseStage(hubInfo.BatteryName, stages, completed);
            // A negative index means the hub was left, which ends the battery even with stages
            // still unpicked.
            if (index < 0)
            {
                return null;
            }

            // The index is recorded when the stage is picked, before that stage runs.
            completed.Add(index);
            return stages[index];
        }
    }
}
