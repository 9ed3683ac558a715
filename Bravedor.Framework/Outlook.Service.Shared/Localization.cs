using System;
using System.Resources;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// The framework's localized texts (Localization.resx beside this file).
    /// </summary>
    public static class Localization
    {
        private static ResourceManager resourceManager = new ResourceManager(typeof(Localization));

        /// <summary>
        /// Returns the text of the key, or the key itself when there is none.
        /// </summary>
        public static string GetText(string key)
        {
            string text = resourceManager.GetString(key);
            return text != null ? text : key;
        }

        /// <summary>
        /// Returns the display text of an enum value (key "EnumType.Value"), or its name when there
        /// is none.
        /// </summary>
        public static string GetText(Enum value)
        {
            string text = resourceManager.GetString(value.GetType().Name + "." + value.ToString());
            return text != null ? text : value.ToString();
        }

        /// <summary>
        /// Returns the value of enumType whose display text (see GetText(Enum)) or name is text.
        /// </summary>
        public static object GetValue(Type enumType, string text)
        {
            foreach (Enum value in Enum.GetValues(enumType))
            {
                if (GetText(value).Equals(text))
                {
                    return value;
                }
            }
            return Enum.Parse(enumType, text);
        }
    }
}
