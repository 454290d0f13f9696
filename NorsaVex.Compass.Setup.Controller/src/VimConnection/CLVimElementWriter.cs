using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using NorsaVex.Compass.Setup.DataModel;
using System.Xml;
using log4net;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
	/// <summary>
	/// A Writer for writing a vim-setup for a CLObject
	/// </summary>
	public class CLVimElementWriter
	{
		protected CLVim Element;

        /// <summary>
        /// A logger utility for this class
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger( "VimConnection" );

        /// <summary>
		/// Constructor
		/// </summary>
		public CLVimElementWriter( CLElementBase element )
		{
            // Element is null when the given element is no CLVim, and both CreateVimDocument
            // overloads then produce nothing.
            Element = element as CLVim;
		}

        /// <summary>
        /// Create the document
        /// </summary>
        public MemoryStream CreateVimDocument()
        {
            if ( Element == null )
                return null;

            try
            {
                // The handler factory picks the handler type for the element, and the whole setup
                // tree is filled from it before anything is serialized.
                CLVimElementHandler handler = CLVimBaseHandler.CreateHandler( Element ) as CLVimElementHandler;

                // Create our serialized class
                Setup xVimSetup = new Setup();
                handler.WriteXmlElement( xVimSetup );

                // Set the Xml-Decalaration for the file
                MemoryStream returnValue = new MemoryStream();
                // The XmlTextWriter is never flushed or closed here, and the returned stream is
                // left positioned at its end, so callers must account for both.
                XmlTextWriter xmlTextWriter = new XmlTextWriter( returnValue, Encoding.UTF8 );
                xmlTextWriter.Formatting = Formatting.Indented;

                // Set the namespaces for the the generated file
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // These prefixes make the document use xsi and vim instead of generated prefixes;
                // the xsi prefix matches the schemaLocation attribute on Setup.
                ns.Add( "xsi", "http://www.w3.org/2001/XMLSchema-instance" );
                ns.Add( "vim", "http://www.norsavex.com/vim/setup" );

                // serialize obj s to the file\..
                XmlSerializer ser = new XmlSerializer( typeof( Setup ) );
                ser.Serialize( xmlTextWriter, xVimSetup, ns );
                return returnValue;

            }
            catch ( Exception ex )
            {
                // Format index 0 is filled with an empty string so the message can share its
                // layout with the file variant.
                Logger.Fatal( string.Format( "VI-6080 Setup couldn't be written. Exception {1}, inner Exception {2}",
                    string.Empty,
                    ex.Message,
                    ex.InnerException != null ? ex.InnerException.Message : "<none>" ) );
            }
            // Null means either no CLVim element or a failure that has already been logged.
            return null;
        }

		/// <summary>
		/// Create the document
		/// </summary>
		public void CreateVimDocument( string fileName )
		{
            // A null or empty file name writes nothing and logs nothing.
            if ( string.IsNullOrEmpty( fileName ) )
                return;

			try
			{
                MemoryStream stream = CreateVimDocument();
                if ( stream != null )
                {
                    // Open the file
                    using ( FileStream wrtr = new FileStream( fileName, FileMode.Create, FileAccess.Write, FileShare.None ) )
                    {
                        // Write the Vim setup
                        stream.WriteTo( wrtr );
                        stream.Close();
                        // That's it
                    }
                }
            }
            catch ( Exception ex )
            {
                Logger.Fatal( string.Format( "VI-6080 Setup {0} couldn't be written. Exception {1}, inner Exception {2}",
                    fileName,
                    ex.Message,
                    ex.InnerException != null ? ex.InnerException.Message : "<none>" ) );
            }
        }
	}
}
