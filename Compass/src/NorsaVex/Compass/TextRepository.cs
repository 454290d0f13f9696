/*
 * Looks up UI strings in the assembly's Strings resources through one shared ResourceManager,
 * returning the ID itself when no entry exists.
 */
using System.Resources;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Loads all of the Strings for the Compass UI
    /// </summary>
    public class TextRepository
    {
        public static readonly TextRepository Instance = new TextRepository();

        private const string resourceBaseName = "NorsaVex.Compass.TextRepository.Strings";

        private ResourceManager resManage;

        private TextRepository()
        {
            resManage = new ResourceManager(resourceBaseName, GetType().Assembly);
        }

        public string GetText(string textID)
        {
            // GetString without a culture argument uses the current UI culture.
            string outString = resManage.GetString(textID);
            if (outString == null)
            {
                // A missing key returns its ID, so the UI shows the key instead of null.
                outString = textID;
            }

            return (outString);
        }
    }
}
