/*
 * Fetches one wave file from the server named by the ModuleServerURL setting into a module data
 * folder, reports whether it is present, and loads it as a Unity AudioClip.
 * DownloadAudioAssessmentStimuli has to finish before GetAudioAssessmentStimuli can return a clip,
 * and until then the loader returns null. Loading goes from GetAudioAssessmentStimuli to
 * GetPreparedData, LoadAudio and ConvertByteToFloat. The bytes after the wave "data" chunk header
 * are read as 32-bit integer samples and scaled to floats for a mono clip at 48000 Hz.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using BGC.IO;
using BGC.Audio;
using BGC.Audio.Filters;

namespace Stimuli.DichoticSentences
{
    public static class AudioAssessmentLibrary
    {
        /// <summary>
        /// The URL is read from the settings on every access, so a changed server URL applies to
        /// the next download.
        /// </summary>
        private static string BASE_ADDRESS => BGC.Settings.BaseSettingsMenu.GetSettingString("ModuleServerURL");
        private const int MAX_STIMULI_INDEX = 9092;

        private static string audioAssessmentModuleDirectory;
        private static string AudioAssessmentModuleDirectory
        {
            // The folder path is resolved on first use and then cached for the rest of the
            // process.
            get { return audioAssessmentModuleDirectory ?? (audioAssessmentModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "AudioAssessment")); }
        }

        /// <summary>
        /// Returns null when the wave file has not been downloaded, because LoadAudio creates a
        /// clip only for a file that exists.
        /// </summary>
        public static AudioClip GetAudioAssessmentStimuli()
        {
            return GetPreparedData();
        }


        public static async Task DownloadAudioAssessmentStimuli()
        {
            string archiveName = Path.Combine(AudioAssessmentModuleDirectory, "SSN_babble_s.wav");

            // An old copy is removed first because the FileStream below uses FileMode.CreateNew,
            // which throws if the file already exists.
            if (File.Exists(archiveName))
                File.Delete(archiveName);

            // The folder is created if it is missing. If it holds any files at its top level it is
            // deleted and recreated; a folder holding only subfolders is left as it is.
            if (!Directory.Exists(AudioAssessmentModuleDirectory))
                Directory.CreateDirectory(AudioAssessmentModuleDirectory);
            else if (Directory.GetFiles(AudioAssessmentModuleDirectory).Length > 0)
            {
                Directory.Delete(AudioAssessmentModuleDirectory, true);
                Directory.CreateDirectory(AudioAssessmentModuleDirectory);
            }

            Uri audioAssessmentResource = new Uri(BASE_ADDRESS + "/SSN_babble_s.wav");
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(audioAssessmentResource))
                {
                    // A non-success status is turned into an exception, so the catch block below
                    // cleans up just as it does for network or disk errors.
                    if (!response.IsSuccessStatusCode)
                        throw new WebException("Failed to retrieve Knowledge Builder resource: " + response);

                    using (FileStream fileStream = new FileStream(archiveName, FileMode.CreateNew))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }

                if (!File.Exists(archiveName))
                    throw new FileNotFoundException("Downloaded Audio Assessment archive appears to not exist.");
            }

            catch (Exception ex)
            {
                // On any failure the partial file and the whole module folder are removed, so
                // GetStimuliAvailable reports false instead of finding a truncated file. Each
                // delete has its own catch, so a cleanup error is only logged and the original
                // error still reaches the caller.
                if (File.Exists(archiveName))
                {
                    try { File.Delete(archiveName); }
                    catch (Exception e) { Debug.LogException(e); }
                }

                if (Directory.Exists(AudioAssessmentModuleDirectory))
                {
                    try { Directory.Delete(AudioAssessmentModuleDirectory, true); }
                    catch (Exception e) { Debug.LogException(e); }
                }

                // The original exception is kept as the inner exception.
                throw new Exception("Failed to acquire Knowledge Builder stimuli", ex);
            }
        }

        /// <summary>
        /// Availability means only that the file exists; its size and content are not checked.
        /// </summary>
        public static bool GetStimuliAvailable()
        { return File.Exists(Path.Combine(AudioAssessmentModuleDirectory, "SSN_babble_s.wav")); }

        public static AudioClip LoadAudio(string filePath)
        {
            byte[] fileBytes;
            AudioClip audioClip = null;

            if (File.Exists(filePath))
            {
                fileBytes = File.ReadAllBytes(filePath);
                // The samples follow the id and size of the "data" chunk; the header is skipped,
                // and each sample takes four bytes.
                fileBytes = fileBytes[(fileBytes.AsSpan().IndexOf("data"u8) + 8)..];
                // The clip is always mono at 48000 Hz, with one sample for every four bytes. For
                // example, 192000 bytes of data give 48000 samples, which is one second.
                audioClip = AudioClip.Create(filePath, fileBytes.Length / 4, 1, 48000, false);
                float[] floatArr = ConvertByteToFloat(fileBytes);
                audioClip.SetData(floatArr, 0);
            }
            // Null when the path does not exist.
            return audioClip;
        }

        //Convert byte array to float array
        private static float[] ConvertByteToFloat(byte[] bytes)
        {
            // Four bytes make one 32-bit sample, so 4000 bytes give 1000 floats. Any leftover
            // bytes are ignored.
            float[] floatArr = new float[bytes.Length / 4];
            // On a big-endian system Array.Reverse changes the caller's byte array in place.
            for (int i = 0; i < floatArr.Length; i++)
            {
                // Wave data is little-endian, so only a big-endian system reverses the bytes.
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(bytes, i * 4, 4);
                // The integer sample is scaled by 2^31 into [-1, 1).
                floatArr[i] = BitConverter.ToInt32(bytes, i * 4) / (float)0x80000000;
            }
            return floatArr;
        }

        public static int ImageCount() { return MAX_STIMULI_INDEX; }

        private static AudioClip GetPreparedData()
        {
            return LoadAudio(Path.Combine(AudioAssessmentModuleDirectory, "SSN_babble_s.wav")); //Load stimuli
        }
    }
}
