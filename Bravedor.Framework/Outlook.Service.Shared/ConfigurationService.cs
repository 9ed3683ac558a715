using System;
using Microsoft.Win32;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Base of a provider's configuration service. The history options are kept as registry
    /// values under the subclass's key (RegistryKey) below HKEY_CURRENT_USER.
    /// </summary>
    public abstract class ConfigurationService : IConfigurationService
    {
        protected RegistryKey rootKey = Registry.CurrentUser;
        protected IServiceProvider serviceProvider;

        private const string FORMAT_SEND_OPTION_VALUE_KEY = "HistoryFormatOption";
        private const string DEFAULT_RECORD_HISTORY_VALUE_KEY = "DefaultRecordHistoryType";
        private const string HISTORY_SEND_PRIVATE_VALUE_KEY = "HistorySendPrivate";
        private const string HISTORY_ATTACH_PRIVATE_VALUE_KEY = "HistoryAttachPrivate";

        protected ConfigurationService(IServiceProvider services)
        {
            serviceProvider = services;
        }

        /// <summary>
        /// The path of the provider's key below rootKey.
        /// </summary>
        protected abstract string RegistryKey { get; }

        #region IConfigurationService Members

        public abstract IDatabaseInfo Database { get; set; }

        /// <summary>
        /// Stored by name; subject and message when not stored.
        /// </summary>
        public HistoryFormatOptions FormatSendOption
        {
            get
            {
                object value = ReadOption(FORMAT_SEND_OPTION_VALUE_KEY);
                return value == null ? HistoryFormatOptions.SubjectAndMessage : (HistoryFormatOptions)Enum.Parse(typeof(HistoryFormatOptions), value.ToString());
            }
            set { WriteOption(FORMAT_SEND_OPTION_VALUE_KEY, value.ToString()); }
        }

        /// <summary>
        /// Stored by name; recording to the recipients when not stored.
        /// </summary>
        public RecordHistoryOption DefaultSendRecordHistoryOption
        {
            get
            {
                object value = ReadOption(DEFAULT_RECORD_HISTORY_VALUE_KEY);
                return value == null ? RecordHistoryOption.RecordToRecipients : (RecordHistoryOption)Enum.Parse(typeof(RecordHistoryOption), value.ToString());
            }
            set { WriteOption(DEFAULT_RECORD_HISTORY_VALUE_KEY, value.ToString()); }
        }

        /// <summary>
        /// Stored as 1 or 0; false when not stored.
        /// </summary>
        public bool HistorySendPrivateOption
        {
            get
            {
                object value = ReadOption(HISTORY_SEND_PRIVATE_VALUE_KEY);
                return value != null && Convert.ToBoolean(value);
            }
            set { WriteOption(HISTORY_SEND_PRIVATE_VALUE_KEY, value ? 1 : 0); }
        }

        /// <summary>
        /// Its own value when stored, else the same as HistorySendPrivateOption (the options page
        /// has one private setting).
        /// </summary>
        public bool HistoryAttachPrivateOption
        {
            get
            {
                object value = ReadOption(HISTORY_ATTACH_PRIVATE_VALUE_KEY);
                return value == null ? HistorySendPrivateOption : Convert.ToBoolean(value);
            }
        }

        #endregion

        /// <summary>
        /// Opens the key read-only; null when it does not exist.
        /// </summary>
        protected RegistryKey OpenCreateKey(RegistryKey root, string path)
        {
            return OpenCreateKey(root, path, false);
        }

        /// <summary>
        /// Opens the key; a writable key is created when it does not exist, a read-only one is
        /// null then.
        /// </summary>
        protected RegistryKey OpenCreateKey(RegistryKey root, string path, bool writable)
        {
            RegistryKey key = root.OpenSubKey(path, writable);
            if (key == null && writable)
            {
                key = root.CreateSubKey(path);
            }
            return key;
        }

        /// <summary>
        /// Hands the entry to the provider's logging service.
        /// </summary>
        protected void LogMessage(LogInfo logInfo)
        {
            ILoggingService loggingService = (ILoggingService)serviceProvider.GetService(typeof(ILoggingService));
            if (loggingService != null)
            {
                loggingService.LogMessage(logInfo);
            }
        }

        private object ReadOption(string name)
        {
            using (RegistryKey configKey = OpenCreateKey(rootKey, RegistryKey))
            {
                return configKey == null ? null : configKey.GetValue(name);
            }
        }

        private void WriteOption(string name, object value)
        {
            using (RegistryKey configKey = OpenCreateKey(rootKey, RegistryKey, true))
            {
                if (configKey == null)
                {
                    throw new ConfigurationServiceException(string.Format(Localization.GetText("NullRegistryKeyExceptionMessage"), rootKey, RegistryKey));
                }
                configKey.SetValue(name, value);
            }
        }
    }
}
