using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// Loads a problem set and serves its pictures. A set file (embedded from ProblemSets/) holds one
    /// problem a line: the picture file in Modules/MatrixReasoning and the answer's choice index 0..7.
    /// A picture is a sheet of 4x5 equal cells read from the top: rows 0-2 hold the 3x3 matrix in
    /// columns 0-2, rows 3-4 hold choices 0-3 and 4-7.
    /// </summary>
    public class MatrixReasoningAssets : MonoBehaviour
    {
        private readonly List<string> pictureNames = new List<string>();
        private readonly List<int> answers = new List<int>();
        private readonly List<int> trialList = new List<int>();
        private readonly Dictionary<int, Texture2D> textures = new Dictionary<int, Texture2D>();

        /// <summary>
        /// trials: empty for every problem in order, else comma-separated problem numbers from 1,
        /// ranges allowed, e.g. "1-4,7".
        /// </summary>
        public void PrepareTestData(string problemSet, string trials)
        {
            pictureNames.Clear();
            answers.Clear();
            trialList.Clear();
            textures.Clear();

            var assembly = typeof(MatrixReasoningAssets).Assembly;
            string resource = assembly.GetManifestResourceNames().First(n => n.EndsWith("." + problemSet));
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ');
                    pictureNames.Add(parts[0]);
                    answers.Add(int.Parse(parts[1]));
                }
            }

            if (string.IsNullOrWhiteSpace(trials))
            {
                trialList.AddRange(Enumerable.Range(0, pictureNames.Count));
                return;
            }

            foreach (string item in trials.Split(','))
            {
                string[] range = item.Split('-');
                int first = int.Parse(range[0].Trim());
                int last = int.Parse(range[range.Length - 1].Trim());
                for (int number = first; number <= last; ++number)
                    trialList.Add(number - 1);
            }
        }

        public int GetTrialCount()
        {
            return trialList.Count;
        }

        /// <summary>
        /// The problem id shown at each position.
        /// </summary>
        public List<int> GetCustomTrialList()
        {
            return new List<int>(trialList);
        }

        public int GetAnswerIndex(int problem)
        {
            return answers[problem];
        }

        /// <summary>
        /// The engine passes the panel's column first, then its row.
        /// </summary>
        public Sprite GetSprite(int problem, int column, int row)
        {
            return GetCell(problem, row, column);
        }

        public Sprite GetChoiceSprite(int problem, int choice)
        {
            return GetCell(problem, 3 + choice / 4, choice % 4);
        }

        private Sprite GetCell(int problem, int row, int column)
        {
            if (!textures.TryGetValue(problem, out Texture2D texture))
            {
                texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = pictureNames[problem] };
                texture.LoadImage(File.ReadAllBytes(DataManagement.PathForDataFile("Modules/MatrixReasoning", pictureNames[problem], true)));
                textures[problem] = texture;
            }

            // Texture rows count from the bottom.
            float cell = texture.width / 4f;
            return Sprite.Create(texture, new Rect(column * cell, texture.height - (row + 1) * cell, cell, cell), new Vector2(0.5f, 0.5f));
        }
    }
}
