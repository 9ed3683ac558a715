namespace Bravedor.Outlook.Service.Web {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Bravedor.Outlook.Service.Web.strings", typeof(strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BRAVEDORShortName {
            get {
                return ResourceManager.GetString("BRAVEDORShortName", resourceCulture);
            }
        }
        
        internal static string BrowseUserLogon {
            get {
                return ResourceManager.GetString("BrowseUserLogon", resourceCulture);
            }
        }
        
        internal static string ContactsCacheString {
            get {
                return ResourceManager.GetString("ContactsCacheString", resourceCulture);
            }
        }
        
        internal static string DatabaseInfoDisplayString {
            get {
                return ResourceManager.GetString("DatabaseInfoDisplayString", resourceCulture);
            }
        }
        
        internal static string DefaultDatabaseInfoDisplayString {
            get {
                return ResourceManager.GetString("DefaultDatabaseInfoDisplayString", resourceCulture);
            }
        }
        
        internal static string ErrorHandlersFileFolder {
            get {
                return ResourceManager.GetString("ErrorHandlersFileFolder", resourceCulture);
            }
        }
        
        internal static string ErrorHandlersFileName {
            get {
                return ResourceManager.GetString("ErrorHandlersFileName", resourceCulture);
            }
        }
        
        internal static string HistoryErrorLogDialogTitle {
            get {
                return ResourceManager.GetString("HistoryErrorLogDialogTitle", resourceCulture);
            }
        }
        
        internal static string HistorySuccessLogDialogTitle {
            get {
                return ResourceManager.GetString("HistorySuccessLogDialogTitle", resourceCulture);
            }
        }
        
        internal static string InvalidIconFile {
            get {
                return ResourceManager.GetString("InvalidIconFile", resourceCulture);
            }
        }
        
        internal static string InvalidImageNameNameNotSpecified {
            get {
                return ResourceManager.GetString("InvalidImageNameNameNotSpecified", resourceCulture);
            }
        }
        
        internal static string NoContactsSelectedMessage {
            get {
                return ResourceManager.GetString("NoContactsSelectedMessage", resourceCulture);
            }
        }
        
        internal static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        internal static string ReadHistoryXmlError {
            get {
                return ResourceManager.GetString("ReadHistoryXmlError", resourceCulture);
            }
        }
        
        internal static string Resume {
            get {
                return ResourceManager.GetString("Resume", resourceCulture);
            }
        }
        
        internal static string WebDBInfoFormat {
            get {
                return ResourceManager.GetString("WebDBInfoFormat", resourceCulture);
            }
        }
        
        internal static string WebDBInfoFormatDefault {
            get {
                return ResourceManager.GetString("WebDBInfoFormatDefault", resourceCulture);
            }
        }

        internal static string WebServiceCanNotBeReachedError
        {
            get
            {
                return ResourceManager.GetString("WebServiceCanNotBeReachedError", resourceCulture);
            }
        }
    }
}
