/*
 * Stores the program's named settings in an XML file in the setup directory and reads them back.
 * CLSettingsSerialiser saves a CLSettings by first copying its internal list into the public
 * SettingsA array, which is the part the XmlSerializer writes. After loading, it copies that array
 * back into the list. Callers get a setting through CLSettings.GetSetting, which accepts only
 * names registered in CLSettingNames and creates a setting of the requested subtype the first time
 * it is asked for. A missing or unreadable file gives an empty CLSettings.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;

namespace NorsaVex.Compass.Setup.Controller
{
		/// <summary>
		///    XML vs Class Wrapper
		/// </summary>
		public class CLSettingsSerialiser
		{
				/// <summary>
				///    Writes the settings to the settings file.
				/// </summary>
				/// <remarks>Updated 25 May 2005</remarks>
				public static void SerializeObject( CLSettings settings )
				{
						// If the StreamWriter can't be created, the method returns without writing
						// and without raising an exception.
						XmlSerializer serializer = new XmlSerializer(typeof(CLSettings));
						TextWriter writer;

						try
						{ 
								writer = new StreamWriter( GetFileName() );				
						}
						catch ( Exception e )
						{
								return;
						}
						
						// preparing
						settings.ListToArray();
						// ListToArray has to run first, because SettingsA is what gets written.
						// Without the copy, SettingsA would still hold the array from the last
						// load or save.
						serializer.Serialize(writer, settings);			    
						writer.Close();

				}
				public static CLSettings DeSerializeObject()
				{
						string fileName = GetFileName();
						// When there is no file yet, the method returns empty settings instead of
						// an error.
						if( File.Exists( fileName ) == false )
								 return new CLSettings();						

						TextReader	reader;	
						try
						{
								XmlSerializer serializer = new XmlSerializer(typeof(CLSettings));
								reader = new StreamReader( fileName );
								// Any failure from here on, from opening the file to a malformed
								// document, is caught below and gives empty settings, so a damaged
								// file is treated like a missing one. ArrayToList then moves the
								// loaded array into the list that GetSetting searches.
								CLSettings settings = serializer.Deserialize(reader) as CLSettings;
								// finalizing
								settings.ArrayToList();
								reader.Close();
								return settings;
						}
						catch ( Exception e )
						{
								return new CLSettings();
						}
				}

				public static string GetFileName()
				{
						// Load and save both use this one path: settings.xml in the setup
						// directory.
						return Path.Combine( GlobalSettings.GetSetupPath, "settings.xml" );
				}

		}

		/// <summary>
		/// Container of all the settings.
		/// </summary>
		/// <remarks>
		/// Updated 25 May 2005
		/// </remarks>
		/// 
		[Serializable]
		public class CLSettings
		{
				public CLSettings()
				{
						// The XmlSerializer also runs this constructor, so a loaded object starts
						// with an empty list that ArrayToList then fills.
						Settings = new CLSettingList();
				}

				// We choose to serialize the elements of the list individually (array) into 
				////////////////
				// we have build the settings
				[XmlArrayItem(typeof (CLBaseSetting))]
				[XmlArrayItem(typeof (CLSettingBounds))]
				[XmlArrayItem(typeof (CLSettingSize))]
				[XmlArrayItem(typeof (CLSettingColor))]
				[XmlArrayItem(typeof (CLSettingPrint))]
				public CLBaseSetting[] SettingsA;
				//////////////
				[NonSerialized]
				protected CLSettingList Settings;

				protected CLSettingNames SettingNames = new CLSettingNames();
				//====================================
				public CLBaseSetting GetSetting( string name, Type type )
				{
						// An unregistered name throws, so a new setting needs both a constant and
						// an Add call in CLSettingNames.
						if( SettingNames.NameExists( name ) == false )
								throw new Exception( "The setting name doesn't exist!" );

						CLBaseSetting bs = null;
						// If the name is already stored, that setting is returned whatever type is
						// passed. The type only decides what gets created, and it needs a
						// parameterless constructor for Activator.
						bs = Settings.GetSetting(name);
						if( bs == null )
						{
								// doesn't yet exists, so create one!
								bs = Activator.CreateInstance(type) as CLBaseSetting;
								bs.Name = name;
								Settings.Add(bs);
						}

						return bs;
				}

				public void ListToArray()
				{
						// The array is rebuilt in list order on every save, so it includes
						// settings that GetSetting created since the last load.
						CLBaseSetting[] settingsA = new CLBaseSetting[ Settings.Count ];
						for( int i = 0; i < Settings.Count; ++i )
								settingsA[ i ] = Settings[ i ];
						SettingsA = settingsA;
				}

				public void ArrayToList()
				{
						// This appends rather than replaces. On an object whose list already holds
						// its settings, each setting would appear twice, and GetSetting would
						// return the first copy.
						Settings.AddRange( SettingsA );
				}
		}

		/// <summary>
		/// Contains all the setting names
		/// </summary>
		public class CLSettingNames : StringCollection
		{
				public const string Designer_GridSize	= "Designer.GridSize";
				public const string Designer_SMM_Color	= "Designer.SMM.Color";
				public const string Designer_Print_SMM	= "Designer.Print.SMM";
				public const string Designer_Print_VC6000	= "Designer.Print.VC6000";

				public CLSettingNames()
				{
						Add( Designer_GridSize );
						Add( Designer_SMM_Color );
						Add( Designer_Print_SMM );
						Add( Designer_Print_VC6000 );
				}

				public bool NameExists( string name ) 
				{
						// The name must match a registered name exactly, including case.
						return IndexOf( name ) >= 0;
				}
		}

		public class CLSettingList : CollectionBase
		{
				public virtual CLBaseSetting this[int index]
				{
						// The cast fails for anything that isn't a CLBaseSetting, because Add
						// accepts any object.
						get{ return (CLBaseSetting)List[index]; }
				}

				public int Add(object obj)
				{
						return List.Add(obj);
				}

				public void AddRange( object[] obj)
				{
						for(int ii = 0; ii < obj.Length; ++ii )
								List.Add(obj[ii]);
				}

				public CLBaseSetting GetSetting( string name )
				{
						// A linear search that returns the first setting with exactly this name,
						// or null if there is none.
						foreach (CLBaseSetting bs in List)
						{
								if( bs.Name == name )
										return bs;
						}

						return null;
				}

		}
		/// <summary>
		/// Base class for settings
		/// </summary>
		public class CLBaseSetting
		{
				//============= SERIALIZE THIS =============
				public string Name;
				//============= SERIALIZE THIS =============
		}

		/// <summary>
		/// Window bounds
		/// </summary>
		public class CLSettingBounds : CLBaseSetting
		{
				public System.Drawing.Point Location;
				public System.Drawing.Size Size;
		}

		/// <summary>
		/// Simple size class
		/// </summary>
		public class CLSettingSize : CLBaseSetting
		{
				public System.Drawing.Size Size = new Size(0,0);
		}

		public class CLSettingColor : CLBaseSetting
		{
				//============= SERIALIZE THIS (public variables) =============
				public int R = -1, G = -1, B = -1;
				//=============================================================

				public Color GetColor()
				{
						// Call this only when Valid is true. The -1 defaults mean no color has
						// been stored, and Color.FromArgb rejects components outside 0 to 255.
						return Color.FromArgb(R, G, B);
				}

				public void SetColor( Color value )
				{
						// Alpha is not stored, so GetColor always returns an opaque color.
						R = value.R;
						G = value.G;
						B = value.B;
				}

				public bool Valid
				{
						get{ return R >= 0 && G >= 0 && B >= 0; }
				}

		}

		/// <summary>
		/// Settings for a printer
		/// </summary>
		public class CLSettingPrint : CLBaseSetting
		{
				public bool Landscape;
				public string PrinterName = "";
				public string PaperSizeName = "";
				public Margins Margins = new Margins(50,50,50,50);
				public int Scalingfactor = 100;

		}
}
