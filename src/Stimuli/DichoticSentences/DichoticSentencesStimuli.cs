/*
 * Supplies and plays dichotic sentence stimuli in English or Spanish. DichoticSentencesLibrary
 * downloads a zip for each language from the ModuleServerURL server and unpacks it into that
 * language's own folder. It later loads single sentence files as streams that are
 * level-standardized, windowed and padded. DichoticSentencesRenderer draws pairs of sentence
 * indices from a random bag and avoids repeating the previous pair's sentences. It builds one
 * stereo stream per included track with that track's transforms, mixes them, and remembers the
 * last pair so that GetTargets and VerifyTargets can score a response. DichoticSentencesStimulus
 * holds the Track A, Track B and language settings, creates the renderer, and checks that the
 * selected language has been downloaded.
 */
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.DataStructures.Generic;
using BGC.IO;
using BGC.IO.Compression;
using BGC.Parameters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Stimuli.DichoticSentences
{
    public static class DichoticSentencesLibrary
    {
        private static string BASE_ADDRESS => BGC.Settings.BaseSettingsMenu.GetSettingString("ModuleServerURL");
        /// <summary>
        /// Passed as both arguments of Center at the end of GetPreparedData. The count is in
        /// samples, so its length in time depends on the file's sampling rate.
        /// </summary>
        private const int MONO_SILENT_SAMPLES = 1024;
        /// <summary>
        /// Window length in seconds. GetPreparedData turns it into samples, so 0.02 × 44100 Hz
        /// gives 882 samples after the int cast truncates.
        /// </summary>
        private const float WINDOW_DURATION = 0.02f;

        private static string dsiModuleDirectory;
        private static string DSIModuleDirectory
        {
            // Resolved once and cached; both language folders sit under it.
            get { return dsiModuleDirectory ?? (dsiModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "DSI")); }
        }

        private const string DSIEnglishDirectory = "DSI English Audio";
        private const string DSISpanishDirectory = "DSI Spanish Audio";

        public static IBGCStream GetSentenceTrack(int sentenceIndex, SentenceLanguage language)
        {
            return GetPreparedData(sentenceIndex, language);
        }

        public static async Task DownloadDichoticSentences(SentenceLanguage language)
        {
            // Only English and Spanish set these. The archive title names both the zip on the
            // server and its local copy, so English fetches DSI.zip and unpacks it into the "DSI
            // English Audio" folder.
            string archiveTitle = "";
            string directoryTitle = "";
            switch (language)
            {
                case SentenceLanguage.English:
                    archiveTitle = "DSI";
                    directoryTitle = DSIEnglishDirectory;
                    break;
                case SentenceLanguage.Spanish:
                    archiveTitle = "DSI_SP";
                    directoryTitle = DSISpanishDirectory;
                    break;
            }

            string archiveName = Path.Combine(DSIModuleDirectory, archiveTitle + ".zip");
            string sentenceDirectory = Path.Combine(DSIModuleDirectory, directoryTitle);

            // A leftover archive is removed because FileMode.CreateNew below throws if the file
            // already exists.
            if (File.Exists(archiveName))
                File.Delete(archiveName);

            // The language folder is created, or deleted and recreated when it has files at its
            // top level, so newly unpacked sentences do not mix with an older set.
            if (!Directory.Exists(sentenceDirectory))
                Directory.CreateDirectory(sentenceDirectory);
            else if (Directory.GetFiles(sentenceDirectory).Length > 0)
            {
                Directory.Delete(sentenceDirectory, true);
                Directory.CreateDirectory(sentenceDirectory);
            }

            Uri dsiResource = new Uri(BASE_ADDRESS + "/" + archiveTitle + ".zip");

            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(dsiResource))
                {
                    // A failed status throws into the catch below, which then runs the cleanup.
                    if (!response.IsSuccessStatusCode)
                        throw new WebException("Failed to retrieve DichoticSentences resource: " + response);

                    using (FileStream fileStream = new FileStream(archiveName, FileMode.CreateNew))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }

                if (!File.Exists(archiveName))
                    throw new FileNotFoundException("Downloaded DichoticSentences archive appears to not exist."); // should be caught in try-catch around this whole block

                // DecompressFile reports failure by returning false. That is turned into an
                // exception so the same cleanup runs.
                if (!Zip.DecompressFile(archiveName, sentenceDirectory))
                    throw new Exception("Unable to unarchive asset: " + archiveName);

                // After a successful unpack, only the extracted files stay on disk.
                File.Delete(archiveName);
            }
            catch (Exception ex)
            {
                // Both the archive and the language folder are removed, so a partly unpacked set
                // that still contains the first sentence file is not reported as available.
                // Cleanup errors are only logged, so the original error is still rethrown as the
                // inner exception.
                if (File.Exists(archiveName))
                {
                    try { File.Delete(archiveName); }
                    catch (Exception e) { Debug.LogException(e); }
                }

                if (Directory.Exists(sentenceDirectory))
                {
                    try { Directory.Delete(sentenceDirectory, true); }
                    catch (Exception e) { Debug.LogException(e); }
                }

                throw new Exception("Failed to acquire DichoticSentences stimuli", ex);
            }
        }

        /// <summary>
        /// Only the first sentence file of the language is checked, and any other language value
        /// gives false.
        /// </summary>
        public static bool GetDichoticSentencesAvailable(SentenceLanguage language)
        {
            switch (language)
            {
                case SentenceLanguage.English: return File.Exists(Path.Combine(DSIModuleDirectory, DSIEnglishDirectory, "DSI_1.wav"));
                case SentenceLanguage.Spanish: return File.Exists(Path.Combine(DSIModuleDirectory, DSISpanishDirectory, "DSI_SP1.wav"));
                default: return false;
            }
        }

        /// <summary>
        /// sentenceIndex is zero-based while the file names are one-based: index 0 loads DSI_1.wav
        /// in English or DSI_SP1.wav in Spanish. Any language other than English is read from the
        /// Spanish folder.
        /// </summary>
        private static IBGCStream GetPreparedData(int sentenceIndex, SentenceLanguage language)
        {
            WaveEncoding.LoadBGCStream(
                                Path.Combine(DSIModuleDirectory, language == SentenceLanguage.English ? DSIEnglishDirectory : DSISpanishDirectory,
                                             language == SentenceLanguage.English ? $"DSI_{sentenceIndex + 1}.wav" : $"DSI_SP{sentenceIndex + 1}.wav"),
                                out IBGCStream inStream
                              );

            // The steps run in this order: the level is standardized by RMS, a Hann window
            // WINDOW_DURATION long is applied, and Center is given MONO_SILENT_SAMPLES twice.
            return inStream.StandardizeRMS().Window(Windowing.Function.Hann, (int)(WINDOW_DURATION * inStream.SamplingRate)).Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }
    }

    public class DichoticSentencesRenderer : SoundBase
    {
        /// <summary>
        /// Pairs of sentence indices for Track A and Track B. A value of -1 marks a track that is
        /// not included, and GetTargets skips it.
        /// </summary>
        private readonly DepletableBag<(int trackATrialIndex, int trackBTrialIndex)> trialCollection;
        private readonly bool includeTrackA;
        private readonly bool includeTrackB;

        private DichoticSentencesStimulus Stimulus { get { return stimBase as DichoticSentencesStimulus; } }

        public DichoticSentencesRenderer(DichoticSentencesStimulus stimulus) : base(stimulus)
        {
            trialCollection = new DepletableBag<(int trackATrialIndex, int trackBTrialIndex)>(Randomizer);

            includeTrackA = Stimulus.TrackAProperties.IncludeTrack;
            includeTrackB = Stimulus.TrackBProperties.IncludeTrack;

            // At least one track must be included, or construction fails.
            if (!includeTrackA && !includeTrackB)
                throw new Exception("No tracks selected");
            if (includeTrackA && includeTrackB)
            {
                // With both tracks the bag holds every ordered pair of sentences 0 to 5 whose
                // indices differ, which is 6 × 6 − 6 = 30 pairs. So the two tracks never play the
                // same sentence in one trial.
                for (int i = 0; i < 6; ++i)
                    for (int j = 0; j < 6; ++j)
                    {
                        if (i != j)
                            trialCollection.Add((i, j));
                    }
            }
            else if (includeTrackA)
            {
                // With only Track A the bag holds six entries, (0, -1) to (5, -1); the Track B
                // case below mirrors this.
                for (int i = 0; i < 6; ++i)
                    trialCollection.Add((i, -1));
            }
            else
            {
                for (int i = 0; i < 6; ++i)
                    trialCollection.Add((-1, i));
            }

            trialCollection.AutoRefill = true;
        }

        /// <summary>
        /// Starts at (-1, -1), so before the first BuildBuffer GetTargets yields nothing and
        /// VerifyTargets returns true for any response.
        /// </summary>
        private (int, int) lastTrial = (-1, -1);

        private readonly List<(int, int)> rejects = new List<(int, int)>();

        /// <summary>
        /// True when every target of the last trial appears among the responses; extra responses do
        /// not make it false. For example, targets 2 and 4 with responses 4, 2 and 5 give true.
        /// </summary>
        public bool VerifyTargets(IEnumerable<int> responses)
        {
            return GetTargets().All(target => responses.Contains(target));
        }

        public IEnumerable<int> GetTargets()
        {
            if (lastTrial.Item1 != -1)
                yield return lastTrial.Item1;
            if (lastTrial.Item2 != -1)
                yield return lastTrial.Item2;
        }

        public SentenceLanguage GetSelectedLanguage()
        {
            return Stimulus.SelectedLanguage.LanguageSelected();
        }

        /// <summary>
        /// Each call uses up one pair from the bag and sets lastTrial, which GetTargets then
        /// reports until the next call.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            rejects.Clear();
            (int trackATrialIndex, int trackBTrialIndex) thisTrial = trialCollection.PopNext();

            if (includeTrackA && includeTrackB)
            {
                // With both tracks, a pair is set aside when either index matches the last trial's
                // index on the same track. For example, after (2, 4), drawing (2, 5) and then (3,
                // 4) rejects both, and (1, 0) is used. If the bag runs empty, the last popped pair
                // is used even if it repeats.
                while (trialCollection.Count > 0 && (thisTrial.trackATrialIndex == lastTrial.Item1 || thisTrial.trackBTrialIndex == lastTrial.Item2))
                {
                    rejects.Add(thisTrial);
                    thisTrial = trialCollection.PopNext();
                }
            }
            else
            {
                // With one track the absent side is -1 in every pair, so this rejects only a
                // repeat of the same sentence, such as (3, -1) right after (3, -1).
                while (trialCollection.Count > 0 && thisTrial.trackATrialIndex == lastTrial.Item1 && thisTrial.trackBTrialIndex == lastTrial.Item2)
                {
                    rejects.Add(thisTrial);
                    thisTrial = trialCollection.PopNext();
                }
            }

            lastTrial = thisTrial;

            // Rejected pairs go back into the bag so later trials can still draw them. This
            // happens only after the choice is made, so they cannot be redrawn in the same call.
            if (rejects.Count > 0)
            {
                foreach ((int trackATrialIndex, int trackBTrialIndex) trial in rejects)
                    trialCollection.ReplenishValue(trial);
                rejects.Clear();
            }

            // Each included track loads its sentence in the currently selected language and
            // applies its own transforms with the target flag. It is then raised to stereo so the
            // two tracks can be summed.
            IBGCStream bufferA = includeTrackA ? Stimulus.TrackAProperties.ApplyTransforms(DichoticSentencesLibrary.GetSentenceTrack(thisTrial.trackATrialIndex, Stimulus.SelectedLanguage.LanguageSelected()), target).SafeStereoUpChannel() : null;
            IBGCStream bufferB = includeTrackB ? Stimulus.TrackBProperties.ApplyTransforms(DichoticSentencesLibrary.GetSentenceTrack(thisTrial.trackBTrialIndex, Stimulus.SelectedLanguage.LanguageSelected()), target).SafeStereoUpChannel() : null;

            // With exactly one track, that track's stream is returned alone; with both, the
            // streams are added together. The case with neither track was already refused in the
            // constructor.
            if (includeTrackA ^ includeTrackB)
                return includeTrackA ? bufferA : bufferB;
            else
            {
                return new StreamAdder(
                                                        bufferA,
                                                        bufferB
                                                   );
            }
        }
    }

    [PropertyChoiceTitle("Dichotic Sentences", "DichoticSentences")]
    public class DichoticSentencesStimulus : StimulusBase, IDichoticLanguageUser
    {
        [PropertyGroupTitle("Track A")]
        [AppendSelection(typeof(DichoticTrack))]
        public IDichoticTrack TrackAProperties { get; set; }

        [PropertyGroupTitle("Track B")]
        [AppendSelection(typeof(DichoticTrack))]
        public IDichoticTrack TrackBProperties { get; set; }

        [PropertyGroupTitle("Language")]
        [AppendSelection(typeof(DichoticLanguageSelector))]
        public IDichoticLanguageSelection SelectedLanguage { get; set; }

        public override SoundBase ConstructSound()
        {
            return new DichoticSentencesRenderer(this);
        }

        /// <summary>
        /// Checks every language from English up to MAX, but GetUsesLanguage counts only the
        /// selected one, so only its download is required.
        /// </summary>
        public override bool GetHasRequiredModules()
        {
            for (SentenceLanguage language = SentenceLanguage.English; language < SentenceLanguage.MAX; ++language)
            {
                if (GetUsesLanguage(language) && !DichoticSentencesLibrary.GetDichoticSentencesAvailable(language))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Track-level regulation counts only when both the Track A and Track B transforms report
        /// it, whether or not each track is included.
        /// </summary>
        public override bool HasLevelRegulation()
        {
            return base.HasLevelRegulation() || (TrackAProperties.HasLevelRegulation() && TrackBProperties.HasLevelRegulation());
        }

        public bool GetUsesLanguage(SentenceLanguage language)
        {
            return SelectedLanguage.LanguageSelected() == language;
        }
    }
}
