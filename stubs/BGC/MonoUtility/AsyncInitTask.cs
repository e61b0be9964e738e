// Replacement for BGC.MonoUtility.AsyncInitTask: a start-up task that prepares on the main thread, runs off it, then finishes.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace BGC.MonoUtility
{
    public abstract class AsyncInitTask : MonoBehaviour
    {
        /// <summary>Returns false when there is nothing to do.</summary>
        protected abstract bool PrepareRun();

        protected abstract Task<bool> ExecuteTask();

        protected abstract void FinishedRunning(bool runSuccessful);

        private async void Start()
        {
            if (!PrepareRun())
            {
                return;
            }

            bool runSuccessful;
            try
            {
                runSuccessful = await ExecuteTask();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                runSuccessful = false;
            }

            FinishedRunning(runSuccessful);
        }
    }
}
