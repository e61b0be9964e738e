/*
 * Unpacks the bundled matrix-reasoning image archive into the Modules data directory when the
 * stored version is below MRVersion, the directory is missing, or the sample image A.001.png is
 * absent. PrepareRun makes that decision and, when it extracts, fills rawData and outputPath and
 * deletes earlier extraction folders. ExecuteTask decompresses those bytes on a thread-pool task,
 * and FinishedRunning records the version only when the run succeeded.
 */
using System.Threading.Tasks;
using UnityEngine;
using BGC.MonoUtility;
using BGC.Users;
using BGC.IO;
using BGC.IO.Compression;
using System.IO;

namespace Cognitive.MatrixReasoning
{
    public class MRExtraction : AsyncInitTask
    {
        [SerializeField]
        TextAsset mrImageZip = null;

        private const string ModulesDirectory = "Modules";
        private const string MRVersionKey = "MRVersion";
        /// <summary>
        /// Compared with the stored MRVersion value; raising it makes every install with a lower
        /// stored value extract again.
        /// </summary>
        private const int MRVersion = 9;

        private byte[] rawData;
        private string outputPath;

        protected override bool PrepareRun()
        {
            if (PlayerData.GlobalData.GetInt(MRVersionKey, 0) < MRVersion ||
                !DataManagement.DataDirectoryExists(ModulesDirectory) ||
                !File.Exists(DataManagement.PathForDataFile(Path.Combine(ModulesDirectory, "MatrixReasoning"), "A.001.png", true)))
            {
                // Copied from the serialized asset so the background task in ExecuteTask works on
                // its own array.
                rawData = (byte[])mrImageZip.bytes.Clone();
                outputPath = DataManagement.PathForDataDirectory(ModulesDirectory, true);

                //delete old MR extractions
                if (DataManagement.DataDirectoryExists(Path.Combine(ModulesDirectory, "MatrixReasoning")))
                    Directory.Delete(DataManagement.PathForDataDirectory(Path.Combine(ModulesDirectory, "MatrixReasoning"), true), true);
                if (DataManagement.DataDirectoryExists(Path.Combine(ModulesDirectory, "MRTutorial")))
                    Directory.Delete(DataManagement.PathForDataDirectory(Path.Combine(ModulesDirectory, "MRTutorial"), true), true);

                return true;
            }
            return false;
        }

        protected override void FinishedRunning(bool runSuccessful)
        {
            if (runSuccessful)
            {
                // Left unset on failure, so the version check in PrepareRun still triggers
                // extraction the next time it runs.
                PlayerData.GlobalData.SetInt(MRVersionKey, MRVersion);
            }
        }

        protected override Task<bool> ExecuteTask()
        {
            return Task.Run(() => Zip.DecompressMemory(rawData, outputPath));
        }
    }
}
