/*
 * Builds AboutInfo records (product name, versions, image, legal text, version colour, offset,
 * font size) for a target class. Each value is read from the ApplicationVersion string resources
 * under a class-name prefix plus a suffix, with Default keys as fallbacks. Both GetAboutInfo
 * overloads create the shared ResourceManager on first use and then check a static Hashtable, so
 * each key's resources are read once per process. GetInternalVersion takes the internal version
 * from assembly metadata.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Resources;
using System.Drawing;
using AldeVex.Util;
using log4net;

namespace AldeVex.Util
{
	public class ApplicationVersion
	{
		/// <summary>
		/// Created on the first GetAboutInfo call; every private get helper dereferences it, so
		/// they can only run after one of the overloads has set it.
		/// </summary>
		private static ResourceManager mResources = null;
		/// <summary>
		/// AboutInfo cache keyed by class-name string and shared by both overloads, so whichever
		/// overload runs first for a given key fixes the entry the other one returns.
		/// </summary>
		private static Hashtable mVersions = new Hashtable();

		public ApplicationVersion()
		{
		}

		/// <summary>
		/// Uses the name as passed both as the cache key and, plus ".", as the resource prefix:
		/// "Console" reads "Console.Version", "Console.Legal" and so on. The internal version comes
		/// from the assembly holding ApplicationVersion, not the caller's. A cached entry is
		/// returned unchanged, so a later call with loadImage true adds no image.
		/// </summary>
		public static AboutInfo GetAboutInfo( string targetClassName, bool loadImage )
		{
			if( mResources == null )
			{
				Assembly assem = Assembly.GetExecutingAssembly();
				mResources = new ResourceManager( "AldeVex.Util.ApplicationVersion", assem );
			}

            AboutInfo info = (AboutInfo)mVersions[ targetClassName ];

			if( info == null )
			{
				string prefix = targetClassName + ".";
				string version = getVersion( prefix );
				Assembly ThisAssembly = Assembly.GetAssembly( typeof( ApplicationVersion ) );
				string internalVersion = GetInternalVersion(ThisAssembly);
                string publishedName = getPublishedName( prefix );
				Image productImage = getImage( prefix, loadImage );
                string legal = getLegal( prefix );
                Color versionColor = getColor( prefix );
                Size offset = getSize( prefix );
                float fontSize = getFontSize( prefix );
                info = new AboutInfo( publishedName, internalVersion, version, productImage, legal, versionColor, offset, fontSize );
				mVersions[ targetClassName ] = info;
			}

			return info;
		}

        /// <summary>
        /// Caches under the type's full name but takes the prefix from the text after the last dot,
        /// so "AldeVex.Tools.Console" gives prefix "Console.". The internal version comes from the
        /// type's own assembly. A cached entry lacking an image gets one here when loadImage is
        /// true.
        /// </summary>
        public static AboutInfo GetAboutInfo( Type targetClassType, bool loadImage )
        {
            if( mResources == null )
            {
                Assembly assem = Assembly.GetExecutingAssembly();
                mResources = new ResourceManager( "AldeVex.Util.ApplicationVersion", assem );
            }

            AboutInfo info = (AboutInfo)mVersions[ targetClassType.ToString() ];
            
            string hashEntry = targetClassType.ToString();
            string prefix = targetClassType.ToString();
            int lastDot = prefix.LastIndexOf( "." );
            prefix = prefix.Substring( lastDot + 1 );
            prefix = prefix + ".";

            if( info == null )
            {
                Assembly targetAssembly = Assembly.GetAssembly( targetClassType );
                string internalVersion = GetInternalVersion(targetAssembly);
                string version = getVersion( prefix );
                string publishedName = getPublishedName( prefix );
                Image productImage = getImage( prefix, loadImage );
                string legal = getLegal( prefix );
                Color versionColor = getColor( prefix );
                Size offset = getSize( prefix );
                float fontSize = getFontSize( prefix );
                info = new AboutInfo( publishedName, internalVersion, version, productImage, legal, versionColor, offset, fontSize );
                mVersions[ hashEntry ] = info;
            }
            else if( info.ProductImage == null )
            {
                if( loadImage )
                {
                    info.ProductImage = getImage( prefix, loadImage );
                }
            }

            return info;
        }

        private static string getPublishedName( string key )
        {
            // There is no Default key for the name; a missing name becomes an empty string.
            string publishedName = mResources.GetString( key + "PublishedName" );
            if( publishedName == null )
            {
                publishedName = "";
            }
            return( publishedName );
        }

        private static string getVersion( string key )
		{
			// If DefaultVersion is also absent, GetString returns null and the version stays null.
			string version = mResources.GetString( key + "Version" );
			if( version == null )
			{
				version = mResources.GetString( "DefaultVersion" );
			}
			return( version );
		}
        
        private static Image getImage( string key, bool loadImage )
        {
            Image image = null;
            if( loadImage )
            {
                // The image comes from the loader under prefix + "Image", not from mResources;
                // nothing is loaded when loadImage is false.
                global::Util.ResourceLoader loader = new global::Util.ResourceLoader( typeof( ApplicationVersion ) );
                image = loader.GetBitmap( key + "Image" );
            }
            return( image );
        }
        
        private static string getLegal( string key )
        {
            string legal = mResources.GetString( key + "Legal" );
            if( legal == null )
            {
                legal = mResources.GetString( "DefaultLegal" );
            }
            return( legal );
        }

        private static Color getColor( string key )
        {
            string colorString = mResources.GetString( key + "VersionColor" );
            if( colorString == null )
            {
                colorString = mResources.GetString( "DefaultVersionColor" );
            }

            ColorConverter cv = new ColorConverter();
            Color color = Color.Black;
            // Accepts names such as "Red" or forms such as "#FF0000"; any exception, including a
            // null string or a null result failing the unbox, leaves Black.
            try
            {
                color = (Color) cv.ConvertFromString( colorString );
            }
            catch( Exception )
            {
            }
            return color;
        }

        private static Size getSize( string key )
        {
            string xString = mResources.GetString( key + "VersionXOffset" );
            if( xString == null )
            {
                xString = mResources.GetString( "DefaultVersionXOffset" );
            }
            string yString = mResources.GetString( key + "VersionYOffset" );
            if( yString == null )
            {
                yString = mResources.GetString( "DefaultVersionYOffset" );
            }

            // Unlike colour and font size, parsing here is unguarded: missing keys pass null, and
            // a non-integer string fails, so GetAboutInfo throws and caches nothing. "12" and "-4"
            // give Size(12, -4).
            Size size = new Size( int.Parse( xString ), int.Parse( yString ) );

            return( size );
        }

        private static float getFontSize( string key )
        {
            string fontSizeString = mResources.GetString( key + "FontSize" );
            if( fontSizeString == null )
            {
                fontSizeString = mResources.GetString( "DefaultFontSize" );
            }
            // A null string or a failed parse both end at 20f; float.Parse follows the current
            // culture, so "12.5" gives 12.5f only where '.' is the decimal separator.
            float fontSize = 20f;
            try
            {
                fontSize = float.Parse( fontSizeString );
            }
            catch( Exception )
            {
                fontSize = 20f;	
            }
            return fontSize;
        }
        public static string GetInternalVersion( Assembly owner )
        {
            string result = string.Empty;

            if( owner != null )
            {
                AssemblyName info = owner.GetName();
                Version ver = info.Version;
                AssemblyCompanyAttribute att = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute( owner, typeof( AssemblyCompanyAttribute ) );

                if( att != null )
                {
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach( Assembly assem in assemblies )
                    {
                        AssemblyCompanyAttribute tmpAtt = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute( assem, typeof( AssemblyCompanyAttribute ) );
                        AssemblyName nextName = assem.GetName();

                        if( ( tmpAtt != null ) &&
                            ( nextName != null ) &&
                            att.Company.Equals( tmpAtt.Company ) &&
                            ( nextName.Version > ver ) )
                        {
                            ver = nextName.Version;
                        }
                    }
                }
                result = ver.ToString();
            }
            return result;
        }
    }

    /// <summary>
    /// Instances are shared through the cache, so setting PublishedName, ProductImage or Legal
    /// changes what every later caller for that key sees; only setting Legal marks it rebranded.
    /// </summary>
    public class AboutInfo
    {
        private string publishedName;
        private string internalVersion;
        private string externalVersion;
        private string legal;
        private Image productImage;
        private Color versionColor;
        private Size offset;
        private float fontSize;
        private bool rebranded = false;

        public AboutInfo( string publishedName, string internalVersion, string externalVersion, Image productImage, string legal, Color versionColor, Size offset, float fontSize )
        {
            this.publishedName     = publishedName;
            this.internalVersion   = internalVersion;
            this.externalVersion   = externalVersion;
            this.productImage      = productImage;
            this.legal             = legal;
            this.versionColor      = versionColor;
            this.offset            = offset;
            this.fontSize          = fontSize;
        }

        public Size Offset
        {
            get { return offset; }
        }

        public float FontSize
        {
            get{ return fontSize;}
        }

        public Color VersionColor
        {
            get{ return versionColor;}
        }

        public string PublishedName
        {
            get{ return publishedName;}
            set{ publishedName = value; }
        }

        public string InternalVersion
        {
            get{ return internalVersion;}
        }

        public string ExternalVersion
        {
            get{ return externalVersion;}
        }

        public Image ProductImage
        {
            get{ return productImage;}
            set{ productImage = value;}
        }

        public string Legal
        {
            get{ return legal;}
            set{ legal = value; rebranded = true;}
        }

        public bool Rebranded
        {
            get{ return rebranded;}
        }

        public override string ToString()
        {
            return publishedName + externalVersion + " (" + internalVersion + ")";
        }
    }
}
