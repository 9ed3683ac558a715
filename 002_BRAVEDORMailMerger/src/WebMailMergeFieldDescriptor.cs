/*
 * Describes one merge field and reads its value from a contact. The two composite names map to the
 * contact's company-name and full-name columns; any other name is looked up as it stands. When the
 * field type is Image, the stored text is treated as base64 and turned into a Bitmap. The display
 * name, type and precision are only stored here for callers to set and read.
 */
using System;
using Bravedor.Framework.MailMerge;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Field desciptor that handles the mail merge field name
    /// </summary>
    internal class WebMailMergeFieldDescriptor : IMailMergeFieldDescriptor
    {
        /// <summary>
        /// The type defaults to the enum's zero value until set, which GetValue treats like any
        /// non-Image type.
        /// </summary>
        private string field;
        private int precision;
        private string displayname;
        private FieldDataType type;

        /// <summary>
        /// Column read when the field name is ContactFullNameComposite.
        /// </summary>
        protected const string CONTACT_NAME_FIELD = "TBL_CONTACT.FULLNAME"; 

        // contact company name field
        protected const string CONTACT_COMPANYNAME_FIELD = "TBL_CONTACT.COMPANYNAME"; 

        public WebMailMergeFieldDescriptor(string fieldName)
        {
            this.field = fieldName;
        }

        /// <summary>
        /// Get field name
        /// </summary>
        public string FieldName
        {
            get
            {
                return this.field;
            }
        }

        /// <summary>
        /// Get BRAVEDOR field type
        /// </summary>
        public FieldDataType BRAVEDORFieldType
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }


        /// <summary>
        /// Get display name
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.displayname;
            }
            set
            {
                this.displayname = value;
            }
        }

        /// <summary>
        /// Get value of the field
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public object GetValue(IMergeContact contact)
        {
            // The composite names are matched exactly and case-sensitively.
            if (this.field == "ContactCompanyNameComposite")
            {
                return ((ContactData)contact).GetValue(CONTACT_COMPANYNAME_FIELD);
            }
            else if (this.field == "ContactFullNameComposite")
            {
                return ((ContactData)contact).GetValue(CONTACT_NAME_FIELD);
            }
            else
            {
                // For non-Image types the raw string from the contact is returned unchanged.
                string value = ((ContactData)contact).GetValue(this.field);
                object result = value;

                switch (type)
                {
                    case FieldDataType.Image:
                        {
                            try
                            {
                                // Empty text returns null, and so does text that fails to decode
                                // or load as an image.
                                if (value.Length > 0)
                                {
                                    try
                                    {
                                        byte[] buffer = Convert.FromBase64String(value);
                                        MemoryStream ms = new MemoryStream(buffer, 0, buffer.Length);

                                        // A Bitmap built from a stream needs that stream kept
                                        // open, so the pixels are copied into a new Bitmap and the
                                        // stream can be closed.
                                        Bitmap picture = new Bitmap(ms);
                                        BitmapData data = picture.LockBits(new System.Drawing.Rectangle(0, 0, picture.Width, picture.Height), ImageLockMode.ReadOnly, picture.PixelFormat);
                                        IntPtr oldPointer = data.Scan0;
                                        // Stride is the row width padded to a multiple of 4 bytes.
                                        // For example, a 10x4 image at 24 bits per pixel has a
                                        // stride of 32 bytes, giving 32 * 4 = 128 bytes.
                                        int length = data.Stride * picture.Height;
                                        byte[] byteValues = new byte[length];
                                        Marshal.Copy(oldPointer, byteValues, 0, length);

                                        Bitmap newBitMap = new Bitmap(picture.Width, picture.Height, picture.PixelFormat);
                                        // Indexed formats need the palette as well, or the copied
                                        // pixel indexes would point to the wrong colours.
                                        if ((picture.PixelFormat & PixelFormat.Indexed) != 0)
                                        {
                                            newBitMap.Palette = picture.Palette;
                                        }
                                        BitmapData newData = newBitMap.LockBits(new System.Drawing.Rectangle(0, 0, newBitMap.Width, newBitMap.Height), ImageLockMode.WriteOnly, newBitMap.PixelFormat);
                                        IntPtr newPointer = newData.Scan0;
                                        Marshal.Copy(byteValues, 0, newPointer, byteValues.Length);
                                        newBitMap.UnlockBits(newData);

                                        picture.Dispose();
                                        ms.Close();

                                        result = newBitMap;
                                    }
                                    catch (Exception)
                                    {
                                        result = null;
                                    }
                                }
                                else
                                {
                                    result = null;
                                }
                            }
                            catch(Exception e)
                            {
                                // An error here is shown in a dialog, and the method still returns
                                // whatever result holds at that point.
                                MessageBox.Show(e.Message);
                            }
                        }
                        break;
                    default:
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Decimal precision
        /// </summary>
        public int DecimalPrecision
        {
            get
            {
                return this.precision;
            }
            set
            {
                this.precision = value;
            }
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns null until DisplayName has been set.
            return DisplayName;
        }
    }
}
