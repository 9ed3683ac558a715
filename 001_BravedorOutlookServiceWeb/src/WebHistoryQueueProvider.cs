/*
 * Specializes the shared history queue provider for web-service address books by supplying a web
 * implementation of each service the base class asks for. Most service properties build a new
 * instance on every read and pass the provider itself in as the service provider.
 * InitializeServices registers the database info service before the base registrations, then
 * exposes the registered configuration service as IConfigDebug. The options control is cached
 * until it is disposed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Web.Services2;
using Microsoft.Win32;
using System.Xml.Schema;
using System.Web.Services.Protocols;
using System.IO;
using System.Security.Permissions;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;
using Bravedor.Shared.Localization;
using System.Resources;

namespace Bravedor.Outlook.Service.Web
{
    public class WebHistoryQueueProvider : HistoryQueueProvider
    {
        //external calls aren't instantiated with the service provider so a local one is used to mainting
        //the behaviour of not reloading configuration settings etc 
    public WebHistoryQueueProvider()
        : base()
        {

        }

    #region IConfigure Members

    WebOptionsControl optionsControl = null;


    #endregion

    //we seem to call in here again from WebLocalSearchService registry settings e.g. host database etc
    protected override IDatabaseInfoService DatabaseInfoService
    {
        // This is resolved from the service registry rather than created, so callers share the
        // instance registered in InitializeServices.
        get { return(IDatabaseInfoService)GetService(typeof(WebDatabaseInfoService)); }
    }

    protected override IOutlookAddressBookService OutlookAddressBookService
    {
        get { return new WebOutlookAddressBookService(this); }
    }


        protected override IConfigurationService ConfigurationService
    {
        get { return new WebConfigurationService(this); }
    }

    protected override IHistoryXMLWriterService HistoryXMLWriterService
    {
        get { return new HistoryXMLReaderWriterService(this); }
    }

    protected override IHistoryXMLReaderService HistoryXMLReaderService
    {
        // The reader is looked up under the writer's interface type, so the object registered
        // there must also implement IHistoryXMLReaderService or this cast fails.
        get { return (IHistoryXMLReaderService)GetService(typeof(IHistoryXMLWriterService)); }
    }

    protected override IErrorMessageHandlerService ErrorMessageHandlerService
    {
        get { return new WebErrorMessageHandlerService(this); }
    }

    protected override IRecordToDatabaseService RecordToDatabaseService
    {
        get { return new WebHistoryRecorder(this); }
    }

    protected override void InitializeServices()
    {
        // The services dictionary is created here if the base has not yet made it, so the
        // registration below has a place to go.
        if (services == null)
        {
            services = new Dictionary<Type, object>();
        }
        // IConfigDebug is added only after base.InitializeServices, because it reuses whatever was
        // registered for IConfigurationService. WebErrorMessageHandlerService reads debug mode
        // through that entry.
        AddService(typeof(WebDatabaseInfoService), new WebDatabaseInfoService(this));
        base.InitializeServices();
        AddService(typeof(IConfigDebug), GetService(typeof(IConfigurationService)));
    }

    protected override ISuccessLogHandlerService SuccessLogHandlerService
    {
        get { return new SuccessLogHandlerService(this); }
    }

    protected override IErrorLogHandlerService ErrorLogHandlerService
    {
        get { return new ErrorLogHandlerService(this); }
    }

    protected override IUserInterface OptionsControl
    {
        get
        {
            // One control is kept and reused; the Disposed handler clears it, so the next read
            // after disposal builds a new one.
            if (optionsControl == null)
            {
                optionsControl = new WebOptionsControl(this);
                optionsControl.Disposed += new EventHandler(optionsControl_Disposed);
            }
            return optionsControl;
        }

    }

    void optionsControl_Disposed(object sender, EventArgs e)
    {
        optionsControl = null;
    }

    public override string QueuePath
    {
        get
        {
            // The folder name is read from localized resources on each access and placed under the
            // current user's application data folder.
            string queuefolder = new BravedorResourceManager(this.GetType()).GetString("QueueFolder");
            string queuePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), queuefolder);
            return queuePath;
        }
    }

    public override string ProviderName
    {
        get
        {
            return "Web History Queue Provider";
        }
    }

    internal static string LoggerName()
    {
        // This is the localized form of the provider name; WebErrorMessageHandlerService uses it
        // as the source of the errors it logs.
        return Localization.GetText("Web History Queue Provider");
    }

    protected override bool RequiresSynchronizingObject
    {

        get { return true; }
    }

    protected override IBrandedImagesService BrandedImagesService
    {

        get { return new WebBrandedImagesService(); }
    }
    #region IUserInterface Members

    public override IQuickAttachDlgService QuickAttachDlgService
    {
        get { return new QuickAttachDlgService(); }
    }

    #endregion
}
}
