/*
 * Callback signature that passes the size of a picture.
 */
using System.Drawing;

namespace NorsaVex.Compass
{
    public delegate void PictureHandler(Size pictureSize);
}
