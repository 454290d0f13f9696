using System;
using System.Resources;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup
{
    /// <summary>
    /// Singleton to access the text resources of the setup (controller, data model, report and
    /// setup plug-in). Joined from 011's SetupTextRepository: same resources, same fallback.
    /// </summary>
    public class CLTextRepository
    {
        private const string resourceBaseName = "NorsaVex.Compass.Setup.TextRepository.Strings";

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly CLTextRepository Instance = new CLTextRepository();

        private ResourceManager resManage;

        private CLTextRepository()
        {
            this.resManage = new ResourceManager(resourceBaseName, this.GetType().Assembly);
        }

        public string GetText(string textID)
        {
            string text = this.resManage.GetString(textID);
            // Unknown IDs come back unchanged, so a missing resource shows the ID instead of null.
            if (text == null) text = textID;
            return text;
        }

        /// <summary>
        /// The text, for callers that run outside the setup's own thread (commands, wait dialogs).
        /// </summary>
        public string GetTextDelegated(string textID)
        {
            return GetText(textID);
        }

        public string GetTextFormatString(string textID, params object[] args)
        {
            return string.Format(GetText(textID), args);
        }

        /// <summary>
        /// The text "EnumType.Member" when the resources hold it, else the member's CLEnumText.
        /// </summary>
        public string GetEnumText(object value)
        {
            if (value == null)
                return string.Empty;
            string text = this.resManage.GetString(value.GetType().Name + "." + value);
            return text ?? CLEnumTextAttribute.GetText(value);
        }
    }
}
