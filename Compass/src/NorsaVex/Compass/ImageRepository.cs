/*
 * Loads images and icons embedded as manifest resources in the executing assembly, naming each as
 * a fixed namespace prefix plus the requested name and an extension. GetImage tries .gif, then
 * .png, then the default image's .gif, and throws only when that fallback is missing too.
 * GetImageList calls GetImage for each name to build a 32-bit ImageList. GetIcon first maps "App"
 * to one of two icon names by installation mode, then runs the same lookup with a default-icon
 * fallback.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace NorsaVex.Compass
{
    public sealed class ImageRepository
    {
        /// <summary>
        /// Single shared instance; the private constructor stops callers from creating others.
        /// </summary>
        public static readonly ImageRepository Instance = new ImageRepository();
        private static readonly ILog log = LogManager.GetLogger(typeof (ImageRepository));
        /// <summary>
        /// For example, the name "x" is looked up as this prefix followed by "x.gif".
        /// </summary>
        private const string resourceNameSpacePrefix = "NorsaVex.Compass.ImageRepository.Images.";
        public const string DefaultImageName = "image_not_found";
        public const string DefaultIconName = "icon_not_found";

        private ImageRepository()
        {
        }

        public ImageList GetImageList(string[] imageFileNames)
        {
            var imageList = new ImageList();
            // 32-bit depth keeps the alpha channel of the loaded images.
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            foreach (string imageFileName in imageFileNames)
            {
                // Images are added in array order, so index i matches imageFileNames[i]; a missing
                // file still adds the default image, which keeps later indexes aligned.
                imageList.Images.Add(GetImage(imageFileName));
            }
            return (imageList);
        }

        public Image GetImage(string imageFileName)
        {
            log.Debug("Loading " + imageFileName);
            Stream bitmapStream = Assembly.GetExecutingAssembly().
                GetManifestResourceStream(resourceNameSpacePrefix + imageFileName + ".gif");
            if (bitmapStream == null)
            {
                bitmapStream = Assembly.GetExecutingAssembly().
                GetManifestResourceStream(resourceNameSpacePrefix + imageFileName + ".png");
            }
            // Neither a .gif nor a .png was found, so the error is logged and the default image is
            // used.
            if (bitmapStream == null)
            {
                log.Error("Unable to load image: " + imageFileName);
                bitmapStream = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream(resourceNameSpacePrefix + DefaultImageName + ".gif");
            }
            if (bitmapStream == null)
            {
                throw new Exception("Missing fall-back image: " + DefaultImageName + ".gif");
            }

            return (new Bitmap(bitmapStream));
        }

        public Icon GetIcon(string iconFileName)
        {
            // Exact, case-sensitive match; any other name is looked up as given.
            if(iconFileName == "App")
            {
                if(GlobalSettings.Installation == GlobalSettings.ProductMode.Machine)
                {
                    iconFileName = "compass6000-7126";
                }else
                {
                    iconFileName = "compass6000-7123";
                }
            }

            Stream bitmapStream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(resourceNameSpacePrefix + iconFileName + ".ico");
            if (bitmapStream == null)
            {
                log.Error("Unable to load icon: " + iconFileName);
                bitmapStream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(resourceNameSpacePrefix + DefaultIconName + ".ico");
            }
            // Icons have no .png alternative, so this checks only the default icon.
            if (bitmapStream == null)
            {
                throw new Exception("Missing fall-back icon: " + DefaultIconName + ".ico");
            }

            return (new Icon(bitmapStream));
        }
    }
}
