using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Base of a history queue provider: builds the provider's services when it is created and
    /// hands them out by their interface types.
    /// </summary>
    public abstract class HistoryQueueProvider : IServiceProvider, ILoggingService
    {
        /// <summary>
        /// The registered services by the type they are asked for under.
        /// </summary>
        protected Dictionary<Type, object> services;

        /// <summary>
        /// Registers the services (see InitializeServices) on the creating thread, which is the
        /// thread that the synchronizing object then runs calls on.
        /// </summary>
        protected HistoryQueueProvider()
        {
            InitializeServices();
        }

        #region IServiceProvider Members

        /// <summary>
        /// Returns the service registered under serviceType, or null. The options page
        /// (IUserInterface) is built on request and not kept here, since building it reads the
        /// configuration.
        /// </summary>
        public object GetService(Type serviceType)
        {
            object service;
            if (services != null && services.TryGetValue(serviceType, out service))
            {
                return service;
            }
            if (serviceType == typeof(IUserInterface))
            {
                return OptionsControl;
            }
            return null;
        }

        #endregion

        #region ILoggingService Members

        /// <summary>
        /// Writes the entry to the trace listeners, under its source.
        /// </summary>
        public void LogMessage(LogInfo logInfo)
        {
            Trace.WriteLine(string.Format("{0}: {1}", logInfo.EntryType, logInfo.Message), logInfo.Source);
        }

        #endregion

        /// <summary>
        /// Registers a service, replacing one already registered under the same type.
        /// </summary>
        protected void AddService(Type serviceType, object service)
        {
            services[serviceType] = service;
        }

        /// <summary>
        /// Registers the logging service, the synchronizing object when one is required, and the
        /// services the properties below give, under their interface types. The database info
        /// service comes first, since the others may resolve it.
        /// </summary>
        protected virtual void InitializeServices()
        {
            if (services == null)
            {
                services = new Dictionary<Type, object>();
            }
            AddService(typeof(ILoggingService), this);
            if (RequiresSynchronizingObject)
            {
                // A control made on this thread runs Invoke calls on it; its handle must exist.
                Control synchronizingObject = new Control();
                IntPtr handle = synchronizingObject.Handle;
                AddService(typeof(ISynchronizeInvoke), synchronizingObject);
            }
            AddService(typeof(IDatabaseInfoService), DatabaseInfoService);
            AddService(typeof(IConfigurationService), ConfigurationService);
            AddService(typeof(IOutlookAddressBookService), OutlookAddressBookService);
            AddService(typeof(IHistoryXMLWriterService), HistoryXMLWriterService);
            AddService(typeof(IHistoryXMLReaderService), HistoryXMLReaderService);
            AddService(typeof(IErrorMessageHandlerService), ErrorMessageHandlerService);
            AddService(typeof(IRecordToDatabaseService), RecordToDatabaseService);
            AddService(typeof(ISuccessLogHandlerService), SuccessLogHandlerService);
            AddService(typeof(IErrorLogHandlerService), ErrorLogHandlerService);
            AddService(typeof(IBrandedImagesService), BrandedImagesService);
            AddService(typeof(IQuickAttachDlgService), QuickAttachDlgService);
        }

        #region provider services

        protected abstract IDatabaseInfoService DatabaseInfoService { get; }
        protected abstract IOutlookAddressBookService OutlookAddressBookService { get; }
        protected abstract IConfigurationService ConfigurationService { get; }
        protected abstract IHistoryXMLWriterService HistoryXMLWriterService { get; }
        protected abstract IHistoryXMLReaderService HistoryXMLReaderService { get; }
        protected abstract IErrorMessageHandlerService ErrorMessageHandlerService { get; }
        protected abstract IRecordToDatabaseService RecordToDatabaseService { get; }
        protected abstract ISuccessLogHandlerService SuccessLogHandlerService { get; }
        protected abstract IErrorLogHandlerService ErrorLogHandlerService { get; }
        protected abstract IUserInterface OptionsControl { get; }
        protected abstract IBrandedImagesService BrandedImagesService { get; }
        public abstract IQuickAttachDlgService QuickAttachDlgService { get; }

        #endregion

        /// <summary>
        /// The folder the queued histories are kept in.
        /// </summary>
        public abstract string QueuePath { get; }

        /// <summary>
        /// The provider's name.
        /// </summary>
        public abstract string ProviderName { get; }

        /// <summary>
        /// True when the services need calls run on the thread that created the provider.
        /// </summary>
        protected virtual bool RequiresSynchronizingObject
        {
            get { return false; }
        }
    }
}
