/*
 * Loads .ico files embedded as manifest resources in this assembly and hands them out either as
 * Icons or as bitmaps. GetBrandedIcon passes the name to GetIcon, while GetBrandedImage goes
 * through GetImageFromIco at the 16-pixel size, which draws the chosen icon onto a new bitmap. The
 * two paths fail differently: GetIcon throws for a name without the .ico ending and returns null
 * for a missing resource or a Win32Exception. GetImageFromIco catches every exception and returns
 * its image variable, which stays null until the bitmap is created.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Web
{
	/// <summary>
	/// Summary description for BrandedImagesService.
	/// </summary>
	public sealed class WebBrandedImagesService : IBrandedImagesService
    {
        /// <summary>
        /// Selects the square size read from the icon file: 16, 24, 32 or 100 pixels.
        /// </summary>
        private enum ImageSize
        {
            small,
            medium,
            large,
            max
        }

        const string ICON_FILE_EXTENSION = ".ico"; 
        const string GIF_FILE_EXTENSION = ".gif";
        /// <summary>
        /// Prefix for resource lookups; the lower-cased file name is appended, so "App.ICO" is
        /// looked up as this prefix plus "app.ico".
        /// </summary>
        const string THIS_NAMESPACE = "Bravedor.Outlook.Service.Web.Resources.";

        public static Icon GetIcon(string iconName)
        {
            Icon icon = null;

            // The extension test is case-insensitive because of ToLower, and any other ending
            // throws instead of returning null.
            if(iconName.ToLower().EndsWith(WebBrandedImagesService.ICON_FILE_EXTENSION))
            {
                try
                {        
                    Stream iconStream = typeof(WebBrandedImagesService).Module.Assembly.GetManifestResourceStream(THIS_NAMESPACE + iconName.ToLower());
                    // A resource that is not embedded gives null rather than an exception.
                    if (iconStream == null)
                    {
                        return null;
                    }
                    icon = new Icon(iconStream);
                    iconStream.Close();
                }
                catch(Win32Exception)
                {
                    //This is done because some things need a 
                    //null if it fails instead of the default
                    icon = null;
                }
            }
            else
            {
                throw new Exception(String.Format(strings.InvalidIconFile, iconName));
            }

            return icon;
        }

        private static Image GetImageFromIco(string imageName,ImageSize imageSize)
        { 
            Image image = null;
            try
            {
                if (imageName == null)
                {
                    throw new ArgumentNullException(imageName);
                }
                if (imageName.Length ==0)
                {
                    throw new ArgumentException(strings.InvalidImageNameNameNotSpecified);
                }
            
                Icon icon = null;
                int size = 0;

                if (imageName.ToLower().EndsWith(WebBrandedImagesService.ICON_FILE_EXTENSION))          
                {
                    Stream iconStream = typeof(WebBrandedImagesService).Module.Assembly.GetManifestResourceStream(THIS_NAMESPACE + imageName.ToLower());
                    if (iconStream == null)
                    {
                        throw new Exception(String.Format(strings.InvalidIconFile, imageName));
                    }
                    // Icon(stream, width, height) takes the image in the file closest to the
                    // requested size, and size keeps the same number for the bitmap below.
                    switch(imageSize)
                    {                        
                        case ImageSize.small:
                            icon = new Icon(iconStream,16,16);
                            size = 16;
                            break;
                        case ImageSize.medium:
                            icon = new Icon(iconStream,24,24);
                            size = 24;
                            break;
                        case ImageSize.large:
                            icon = new Icon(iconStream,32,32);
                            size = 32;
                            break;
                        case ImageSize.max:
                            icon = new Icon(iconStream,100,100);
                            size = 100;
                            break;
                    }                                             
                    iconStream.Close();
                }
                else
                {
                    throw new Exception(String.Format(strings.InvalidIconFile, imageName));            
                }
                // The bitmap is size by size, for example 16 by 16 for small, and the icon is
                // drawn into it at the top-left corner.
                Bitmap bmp = new Bitmap(size,size,System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
                bmp.MakeTransparent();
                image = bmp;
                 
                Graphics g = Graphics.FromImage(image);
                g.DrawIcon(icon, 0,0);
                g.Dispose();
                icon.Dispose();
            }
            catch(Exception )
            {                
            }
            
            return image;
        }
        #region IBrandedImagesService Members

        public System.Drawing.Image GetBrandedImage(string image)
        {
            // Branded images always use the small, 16-pixel rendering.
            return WebBrandedImagesService.GetImageFromIco(image,WebBrandedImagesService.ImageSize.small);            
        }

        public System.Drawing.Icon GetBrandedIcon(string icon)
        {
            return WebBrandedImagesService.GetIcon(icon);
        }

        public string GetBrandedIconText()
        {
            return "Web Outlook History Service";
        }

        #endregion
    }
}
