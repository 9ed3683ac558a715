using System;
using System.Drawing;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Gives the provider's branded images, icons and icon text to the host.
    /// </summary>
    public interface IBrandedImagesService
    {
        /// <summary>
        /// Returns the branded image of the given name.
        /// </summary>
        Image GetBrandedImage(string image);

        /// <summary>
        /// Returns the branded icon of the given name.
        /// </summary>
        Icon GetBrandedIcon(string icon);

        /// <summary>
        /// Returns the text shown beside the branded icon.
        /// </summary>
        string GetBrandedIconText();
    }
}
