/*
 * Reads a setup XML document from a file or stream into the element given at construction. The
 * file overload opens the file and passes its stream to the stream overload, which rewinds it,
 * deserializes a Setup and hands that to the element's handler. Failures are logged as fatal and
 * not rethrown, so callers get no error signal.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using NorsaVex.Compass.Setup.DataModel;
using log4net;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
	/// <summary>
	/// A reader for reading a vim-setup for a CL Element
	/// </summary>
	public class CLVimElementReader
	{
        private readonly CLElementBase Element;

        /// <summary>
        /// A logger utility for this class
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger( "VimConnection" );

		/// <summary>
		/// Constructor
		/// </summary>
        public CLVimElementReader( CLElementBase element )
		{
            Element = element;
		}

		/// <summary>
        /// Read the document from a stream.
		/// </summary>
        public void ReadVimDocument( Stream stream )
        {
            // Created outside the try; if the cast yields null, ReadXmlElement fails inside the
            // try and is logged.
            CLVimElementHandler handler = CLVimBaseHandler.CreateHandler( Element ) as CLVimElementHandler;

            Setup xVimSetup = null;

            try
			{
                // Rewinding lets a stream just written, such as the writer's MemoryStream, be read
                // from its start; a non-seekable stream throws here.
                stream.Seek( 0, SeekOrigin.Begin );

                XmlSerializer ser = new XmlSerializer( typeof( Setup ) );

                // Read the setup
                xVimSetup = ser.Deserialize( stream ) as Setup;
                // A null result leaves the element unchanged.
                if ( xVimSetup != null )
                    handler.ReadXmlElement( xVimSetup );
            }
            catch ( Exception ex )
            {
                Logger.Fatal( string.Format( "VI-6080 Setup couldn't be read. Exception {1}, inner Exception {2}",
                    string.Empty,
                    ex.Message,
                    ex.InnerException != null ? ex.InnerException.Message : "<none>" ) );
            }
        }

        /// <summary>
        /// Read the document from a file
        /// </summary>
        public void ReadVimDocument( string fileName )
        {
            try
            {
                // The using block closes the file even when reading fails.
                using ( FileStream stream = new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.Read ) )
                {
                    ReadVimDocument( stream );
                }
            }
            catch ( Exception ex )
            {
                // Only errors from opening the file reach here, since the stream overload catches
                // its own.
                Logger.Fatal( string.Format( "VI-6080 Setup {0} couldn't be read. Exception {1}, inner Exception {2}",
                    fileName,
                    ex.Message,
                    ex.InnerException != null ? ex.InnerException.Message : "<none>" ) );
            }

        }
	}
}
