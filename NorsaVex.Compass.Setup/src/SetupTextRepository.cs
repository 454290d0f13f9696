/*
 * Returns localized setup texts from the assembly's embedded string resources through one shared
 * ResourceManager, and falls back to the text ID when no entry is found.
 */
using System.Resources;
using System.Reflection;

namespace NorsaVex.Compass.Setup
{
    /// <summary>
    /// Singleton to access the text resources.
    /// </summary>
    public class SetupTextRepository
    {
        private const string resourceBaseName = "NorsaVex.Compass.Setup.TextRepository.Strings";

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly SetupTextRepository Instance = new SetupTextRepository();

        private ResourceManager resManage;

        private SetupTextRepository()
        {
            this.resManage = new ResourceManager(resourceBaseName, this.GetType().Assembly);
        }

        public string GetText(string textID)
        {
            // The lookup uses the current UI culture of the calling thread.
            string text = this.resManage.GetString(textID);
            // If an entry is missing, the ID itself is returned; for example, a missing
            // "Setup.IncompatibleInterface.text" displays that key string, so callers never
            // receive null.
            if (text == null) text = textID;
            return text;
        }


    }
}
