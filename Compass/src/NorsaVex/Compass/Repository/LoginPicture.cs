/*
 * Returns the login picture's resource name: "safetyLoginPicture" in Machine installation mode,
 * and "serverLoginPicture" in any other mode.
 */
namespace NorsaVex.Compass.Repository
{
    public class LoginPicture
    {
        private const string ImageName7123 = "serverLoginPicture";
        private const string ImageName7126 = "safetyLoginPicture";

        public static string GetLoginPictureName
        {
            get
            {
                if (GlobalSettings.Installation == GlobalSettings.ProductMode.Machine)
                {
                    return ImageName7126;
                }

                return ImageName7123;
            }
        }
    }
}
