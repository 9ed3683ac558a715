/*
 * Turns an exception raised while a queued item is processed into a message for the log, and
 * decides whether that item should keep being retried. The decision first comes from an XML rules
 * file in the user's application data folder. That file is validated against an embedded schema
 * and rebuilt from an embedded copy when it is missing or invalid, and it gives per-error-type
 * limits on days and attempts. Several exception types then apply their own stop rules, which can
 * only switch processing off. The text comes from localized resources through the nested
 * ErrorMessages class, falling back to the exception's own message or type name. When debug mode
 * is on, the full exception text is returned instead.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;
using System.Xml.Schema;
using System.Security.Permissions;
using System.Collections.Generic;
using Bravedor.Shared.Localization;
using System.Diagnostics;
using System.Resources;

namespace Bravedor.Outlook.Service.Web
{
    /// <summary>
    /// A class used to create logs to record erros that have occurred during processing within the Database Queue.
    /// </summary>.
    [StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "0024000004800000940000000602000000240000525341310004000001000100ffb588687dd34846298e42099d07915675600a07ef5c22070f3b717fb351f2e10ab7d7abb106d8be29d98242ff09199169869810123a3cb36df58ae1ce3155d2b6bb9dc1c0fe2997112af235b4011a160ede8d81cd0b886b00a123958657821edb5decf42c1128a5f4c5441d7d76f32691dfdd9dbfba1ae36f0f05ae82b2b8ed")]
    public class WebErrorMessageHandlerService : IErrorMessageHandlerService
    {
        /// <summary>
        /// The provider supplies IConfigDebug and ILoggingService on demand; neither is resolved
        /// here.
        /// </summary>
        internal WebErrorMessageHandlerService(IServiceProvider services)
        {
            serviceProvider = services;
        }

        private IServiceProvider serviceProvider;

        private const int FILE_NOT_FOUND_FAILURE_MAX_ATTEMPTS = 5;
        private const int SCHEMA_VALIDATION_FAILURE_MAX_ATTEMPTS = 5;

        #region IErrorMessageHandlerService Members

        /// <summary>
        /// This method uses the reported erroneous condition and returns a client friendly string message and a bool to indicate if processing should continue
        /// </summary>
        /// <param name="e"></param>
        /// <param name="currentFailureCount"></param>
        /// <param name="firstDateTimeForError"></param>
        /// <param name="continueToProccess"></param>
        /// <returns></returns>
        public string ProcessErrorEvent(Exception e, int currentFailureCount, DateTime firstDateTimeForError, out bool continueToProccess)
        {
            // The defaults are an empty message and continued processing; each branch below only
            // overwrites them.
            string messageToBeWrittenToLog = string.Empty;
            continueToProccess = true;
            try
            {
                //determine if processing shold continue
                string findErrorType = e.GetType().ToString();
                // For a HistoryException the rule lookup uses its ErrorType string rather than the
                // CLR type name, so the rules file must list those error-type names.
                if (e is HistoryException)
                {
                    findErrorType = ((HistoryException)e).ErrorType;
                }
                // The rules are applied before the type-specific branches. Those branches only
                // ever set the flag to false, so a stop decided by the rules file always stands.
                GetContinueForError(findErrorType, currentFailureCount, firstDateTimeForError, ref continueToProccess);

                //build client friendly message
                if (e is FileNotFoundException)
                {//file not found
                    FileNotFoundException fnf = e as FileNotFoundException;
                    // A missing or blank FileName falls back to the exception message as the {0}
                    // argument of the localized format.
                    string path = (fnf.FileName == null || fnf.FileName.Trim().Equals(string.Empty) ? fnf.Message : fnf.FileName);
                    messageToBeWrittenToLog = string.Format(ErrorMessages.GetMessage(e.GetType().ToString()), path);
                }
                else if (e is XmlSchemaValidationException)
                {
                    messageToBeWrittenToLog = string.Format(ErrorMessages.GetMessage(e.GetType().ToString()), e.Message);
                }
                else if (e is AddressBookEntryNotFoundException)
                {
                    AddressBookEntryNotFoundException abee = (AddressBookEntryNotFoundException)e;
                    messageToBeWrittenToLog = string.Format(ErrorMessages.GetMessage(e.GetType().ToString()),
                                                            abee.AdrressBook.Host,
                                                            abee.AdrressBook.Database,
                                                            abee.AdrressBook.UserName);
                    // This is a fixed limit on top of the rules file. With a count of 11 or more
                    // processing stops, while a count of 10 continues unless the rules already
                    // stopped it.
                    if (currentFailureCount > 10)
                    {
                        continueToProccess = false;
                    }
                }
                else if (e is NoContactsFoundException || e is UserRemovedFromQueueException)
                {
                    // These exceptions carry their own text, used as is, and they always end
                    // processing.
                    messageToBeWrittenToLog = e.Message;
                    continueToProccess = false;
                }
                else if (e is HistoryException)
                {
                    //Use the friendly message for the error type exception name
                    messageToBeWrittenToLog = ErrorMessages.GetMessage(((HistoryException)e).ErrorType);
                    if (((HistoryException)e).ErrorType == "Bravedor.Framework.InvalidLogonException")
                    {
                        continueToProccess = false;
                    }
                }
                else
                {
                    // The exception message itself is used as the resource key. When no resource
                    // matches, the empty result falls through to the fallback below.
                    messageToBeWrittenToLog = ErrorMessages.GetMessage(e.Message);
                }
                // When a lookup gives an empty message, the exception message is used instead, or
                // the type name when that message is blank too.
                if (messageToBeWrittenToLog.Trim().Length.Equals(0))
                {//no message for this error - use record of what error type we have actually got
                    if (e.Message.Trim().Equals(string.Empty))
                    {//no informative error - stop now
                        messageToBeWrittenToLog = e.GetType().ToString();
                    }
                    else
                        messageToBeWrittenToLog = e.Message;
                }
            }
            catch (Exception ex)
            {
                // Logging is wrapped so that its own failure cannot escape. The finally still
                // applies the fallback message, and the continue flag keeps whatever value had
                // been set before the failure.
                try
                {
                    try
                    {
                        LogError(ex);
                    }
                    catch { }
                }
                finally
                {
                    if (e.Message.Trim().Equals(string.Empty))
                    {//no informative error - stop now
                        messageToBeWrittenToLog = e.GetType().ToString();
                    }
                    else
                        messageToBeWrittenToLog = e.Message;
                }
            }


            // Debug lookup failures are swallowed and treated as debug being off. When debug is
            // on, the whole exception text, with its stack trace, replaces the friendly message,
            // but the continue decision is left as it was.
            IConfigDebug cd = null;
            try
            {
                cd = (IConfigDebug)serviceProvider.GetService(typeof(IConfigDebug));
            }
            catch { }
            if (cd != null)
            {
                if (cd.IsDebug.Equals(true))
                {
                    return e.ToString();
                }
            }
            

            return messageToBeWrittenToLog;
        }

        /// <summary>
        /// Logs under the web provider's logger name with Error severity. Any failure, including a
        /// missing logging service, is swallowed.
        /// </summary>
        private void LogError(Exception se)
        {
            try
            {
                ILoggingService ls = (ILoggingService)serviceProvider.GetService(typeof(ILoggingService));
                LogInfo li = new LogInfo(se.Message, WebHistoryQueueProvider.LoggerName(), EventLogEntryType.Error);
                ls.LogMessage(li);
            }
            catch { }

        }
        #region error handlers config file usage

        /// <summary>
        /// A zero or missing attribute disables that limit, and days are checked before attempts.
        /// For example, with removeafterdays 3 and a first failure 4 days ago processing stops;
        /// with removeafterattempts 5, a count of 5 stops and a count of 4 continues. When no rule
        /// matches the type, the flag is left untouched.
        /// </summary>
        private void GetContinueForError(string findErrorType, int currentFailureCount, DateTime firstDateTimeForError, ref bool continueToProcess)
        {
            XmlDocument doc = new XmlDocument();
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string errorHandlersPath = Path.Combine(appDataPath, strings.ErrorHandlersFileFolder);
            string errorHandlersFileName = Path.Combine(errorHandlersPath, strings.ErrorHandlersFileName);

            // When the file is missing, the embedded copy is loaded and written out so later calls
            // read it from disk. A failed save, for instance when the folder does not exist, is
            // ignored and the in-memory copy is used.
            if (File.Exists(errorHandlersFileName).Equals(false))
            {//create a new doc from manifest resourse
                LoadDocFromManifest(doc);
                try
                {//in case the manifest has erros save it for possible fix
                    doc.Save(errorHandlersFileName);
                }
                catch (Exception)
                {
                    //don't care as the fix is for faster new deployment
                }
            }
            else
            {//create a document from file
                LoadDocFromFile(doc, errorHandlersFileName);
            }

            //now we have a doc which is validated to our xsd - let's find out what we have to do for this error
            XmlNode errorNode = doc.SelectSingleNode(string.Format("//error[@type='{0}']", findErrorType));

            if (errorNode != null)
            {
                int removeAfterDays = 0;
                int removeAfterAttempts = 0;

                if (errorNode.Attributes["removeafterattempts"] != null)
                {
                    // A non-numeric value makes int.Parse throw, which ProcessErrorEvent catches,
                    // returning the fallback message with the flag unchanged.
                    removeAfterAttempts = int.Parse(errorNode.Attributes["removeafterattempts"].Value);
                }
                if (errorNode.Attributes["removeafterdays"] != null)
                {
                    removeAfterDays = int.Parse(errorNode.Attributes["removeafterdays"].Value);
                }

                if (removeAfterDays > 0)
                {//need to check when failed first
                    // TimeSpan.Days counts whole days only, so 2 days and 23 hours since the first
                    // failure counts as 2.
                    TimeSpan diff = DateTime.Now.Subtract(firstDateTimeForError);
                    if (diff.Days >= removeAfterDays)
                    {
                        continueToProcess = false;
                        return;
                    }
                    else
                    {
                        continueToProcess = true;
                    }
                }

                // When no day limit is set, the flag here is still the value passed in by the
                // caller.
                if ((continueToProcess.Equals(true)) && (removeAfterAttempts > 0))
                {//need to check count of failtures too
                    if (currentFailureCount >= removeAfterAttempts)
                    {
                        continueToProcess = false;
                        return;
                    }
                    else
                    {
                        continueToProcess = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only a schema validation failure replaces the file with the embedded copy; other load
        /// errors, such as malformed XML, propagate to the caller.
        /// </summary>
        private void LoadDocFromFile(XmlDocument doc, string errorFileName)
        {
            using (XmlReader reader = XmlReader.Create(errorFileName, GetErrorHandlersXmlSettings()))
            {
                try
                {//can fix schema validation failure by remming and succeeding - good to use for new deployments
                    doc.Load(reader);
                }
                catch (XmlSchemaValidationException)
                {
                    // The reader is closed before the save because the save overwrites the same
                    // file that this reader still holds open.
                    reader.Close();
                    LoadDocFromManifest(doc);
                    doc.Save(errorFileName);
                }

                reader.Close();
            }
        }

        private void LoadDocFromManifest(XmlDocument doc)
        {
            // The resource names must match the embedded resources exactly; if a stream is
            // missing, it is null and XmlReader.Create throws.
            using (Stream stream = typeof(WebErrorMessageHandlerService).Module.Assembly.GetManifestResourceStream("Bravedor.Outlook.Service.Web.APFWHistoryErrorHandlers.xml"))
            using (XmlReader reader = XmlReader.Create(stream, GetErrorHandlersXmlSettings()))
            {
                doc.Load(reader);
                reader.Close();
            }
        }

        /// <summary>
        /// Fresh settings are built on every call with the embedded schema attached, so every load,
        /// from file or from the assembly, is validated.
        /// </summary>
        private XmlReaderSettings GetErrorHandlersXmlSettings()
        {
            //configure the XmlReaderSettings...
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            //load the xsd from the manifest
            using (Stream schemaStream = typeof(WebErrorMessageHandlerService).Module.Assembly.GetManifestResourceStream("Bravedor.Outlook.Service.Web.APFWHistoryErrorHandlers.xsd"))
            using (XmlReader schema = XmlReader.Create(schemaStream))
            {
                //specify the "schema" for validation
                settings.Schemas.Add(null, schema);
            }
            //setup validation
            settings.ValidationType = ValidationType.Schema;
            return settings;
        }
        #endregion
        [StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "0024000004800000940000000602000000240000525341310004000001000100ffb588687dd34846298e42099d07915675600a07ef5c22070f3b717fb351f2e10ab7d7abb106d8be29d98242ff09199169869810123a3cb36df58ae1ce3155d2b6bb9dc1c0fe2997112af235b4011a160ede8d81cd0b886b00a123958657821edb5decf42c1128a5f4c5441d7d76f32691dfdd9dbfba1ae36f0f05ae82b2b8ed")]
        public sealed class ErrorMessages
        {
            /// <summary>
            /// Runs once per process before the first GetMessage call. IgnoreCase lets keys such as
            /// exception type names match resource names in any letter case.
            /// </summary>
            static ErrorMessages()
            {
                if (resourceManager == null)
                {
                    ResourceManager rm = new Bravedor.Shared.Localization.BravedorResourceManager(typeof(WebErrorMessageHandlerService));
                    rm.IgnoreCase = true;
                    resourceManager = rm;
                }
            }


            private ErrorMessages()
            {
            }

            /// <summary>
            /// A null key throws. A missing resource or a failed lookup gives an empty string,
            /// which callers treat as having no friendly message.
            /// </summary>
            public static string GetMessage(string key)
            {

                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                string message = string.Empty;


                try
                {
                    message = resourceManager.GetString(key);
                    if (message == null) { message = string.Empty; }
                }
                catch (Exception)
                {

                    //fail nicely in the event that the
                    //resourceManager can't find the 
                    //resource
                }
                return message;
            }

            private static ResourceManager resourceManager;
        }
        #endregion

    }
}
