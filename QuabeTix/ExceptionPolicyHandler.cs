/*
 * Loads an XML rule file into a list of exception rules, then uses those rules to decide what
 * happens when the program reports an exception. The constructor reads the root attributes, an
 * optional ErrorLog element that names the log file, and any Exceptions elements whose Exception
 * children become ExceptionPolicyItem entries, then opens the log for appending. ProcessException
 * walks the rules in file order and takes the first whose type and context match. For that rule it
 * may write a line through WriteExceptionToLog, may shut the application down with the rule's exit
 * code, and returns that code. The rule list, log writer and application object are shared state,
 * set once by the constructor.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Windows; 

namespace QuabeTix
{
    /// <summary>
    /// One rule read from an Exception element of the policy file; ProcessException acts on its
    /// ExceptionType, Context, Continue, ExitCode and Report.
    /// </summary>
    public class ExceptionPolicyItem
    {
        public ExceptionPolicyItem()
        {
        }
        /// <summary>
        /// ExitCode isn't a parameter here, so a rule built this way keeps an exit code of 0 unless
        /// it is set afterwards.
        /// </summary>
        public ExceptionPolicyItem(string exceptionType, string context, bool rethrow, bool @continue, bool message, string report)
        {
            this.ExceptionType = exceptionType;
            this.Context = context;
            this.Rethrow = rethrow;
            this.Continue = @continue;
            this.Report = report;
            this.Message = message;
        }
        /// <summary>
        /// Compared with exception.GetType().ToString(), the full type name such as
        /// System.IO.IOException; matching is exact, so a rule for a base type doesn't catch
        /// derived types, and "*" matches any type.
        /// </summary>
        public string ExceptionType { get; set; }
        /// <summary>
        /// Returned by ProcessException and passed to Shutdown when Continue is false; the loader
        /// rejects 0 for rules that don't continue.
        /// </summary>
        public int    ExitCode      { get; set; }
        /// <summary>
        /// "*" matches any context; otherwise this must equal the context string passed to
        /// ProcessException exactly.
        /// </summary>
        public string Context       { get; set; }
        public Boolean Rethrow      { get; set; }
        /// <summary>
        /// False makes ProcessException call Shutdown; it stays false unless the Continue attribute
        /// says otherwise.
        /// </summary>
        public Boolean Continue     { get; set; }
        public Boolean Message      { get; set; }
        /// <summary>
        /// A rule logs when this text contains "Logfile" anywhere, with that exact letter case, so
        /// "Logfile" combined with other words still logs.
        /// </summary>
        public string  Report       { get; set; }
    }

    public class ExceptionPolicyHandler
    {
        /// <summary>
        /// Set only after the constructor has checked that it is not null; ProcessException calls
        /// Shutdown on it for rules that don't continue.
        /// </summary>
        private System.Windows.Application applicationObject;

        /// <summary>
        /// Opened in append mode by the constructor when a log is configured, and left null
        /// otherwise.
        /// </summary>
        private StreamWriter logWriter;

        public string VersionNumber      { get; set; }

        public string ErrorLogFilename   { get; set; }

        public string ApplicationName    { get; set; }

        /// <summary>
        /// Kept in file order, which matters because ProcessException stops at the first matching
        /// rule.
        /// </summary>
        public List<ExceptionPolicyItem> ExceptionPolicyItems { get; set; }

        /// <summary>
        /// Returns the first matching rule's exit code, or -10000 after showing the exception in a
        /// message box when no rule matches. Example: a FileNotFoundException is reported with
        /// context "Load". A rule with Type="System.IO.FileNotFoundException" and Context="Save" is
        /// skipped, and a later Type="*" rule then applies.
        /// </summary>
        public int ProcessException(Exception exception, string context)
        {
            string sExceptionType = exception.GetType().ToString();

            foreach (ExceptionPolicyItem exceptionPolicyItem in ExceptionPolicyItems)
            {
                // continue or exit ?
                if (exceptionPolicyItem.ExceptionType == sExceptionType)
                {
                    // A rule whose type matches but whose context doesn't is passed over, and the
                    // loop goes on to later rules.
                    if (exceptionPolicyItem.Context == "*" || 
                        exceptionPolicyItem.Context == context)
                    {
                        if (exceptionPolicyItem.Report != null && exceptionPolicyItem.Report.Contains("Logfile"))
                        {
                            WriteExceptionToLog(exception, context);
                        }
                        // Once Shutdown returns, the method still hands the exit code back to its
                        // caller.
                        if (!exceptionPolicyItem.Continue)
                        {
                            applicationObject.Shutdown(exceptionPolicyItem.ExitCode);
                        }
                        return exceptionPolicyItem.ExitCode;
                    }
                }
                else
                {
                    // Reached only when the type differs, so a "*" rule applies whatever its
                    // Context, and rules listed after it are never reached.
                    if (exceptionPolicyItem.ExceptionType == "*")
                    {
                        if (exceptionPolicyItem.Report != null && exceptionPolicyItem.Report.Contains("Logfile"))
                        {
                            WriteExceptionToLog(exception, context);
                        }
                        if (!exceptionPolicyItem.Continue)
                        {
                            applicationObject.Shutdown(exceptionPolicyItem.ExitCode);
                        }
                        return exceptionPolicyItem.ExitCode;
                    }
                }

            }
            // if we cannot find the exceptiontype in the configfile, just show the message
            MessageBox.Show("ExceptionPolicyHandler.ProcessException : Unhandled Exception, " + context + " : " + exception.Message);
            return -10000;
        }

        /// <summary>
        /// Writes a timestamped line with the context and message, plus one line for the immediate
        /// inner exception only; deeper inner exceptions aren't written. Flushing after each entry
        /// puts it in the file even if the application shuts down right after.
        /// </summary>
        private void WriteExceptionToLog(Exception exception, string context)
        {
            logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ", " + context + " : " + exception.Message);
            if (exception.InnerException != null)
            {
                logWriter.WriteLine("\t\t Innerexception :" + exception.InnerException.Message);
            }
            logWriter.Flush();
        }

        /// <summary>
        /// URL is any location XmlReader.Create accepts, such as a file path. Every failure comes
        /// out as one Exception whose InnerException holds the cause: a null application, bad XML,
        /// a bad attribute value or a log file that can't be opened.
        /// </summary>
        public ExceptionPolicyHandler(string URL, System.Windows.Application application)
        {
            string thisClass    = "QuabeTix.ExceptionPolicyHandler";
            string thisFunction = "ExceptionPolicyHandler";

            ExceptionPolicyItems = new List<ExceptionPolicyItem>();

            try
            {
                if (application == null)
                {
                    throw new Exception(thisClass + "." + thisFunction + " : Application object is NULL");
                }
                applicationObject = application;

                // create a new settings type that will be used with create
                XmlReaderSettings readerSettings = new XmlReaderSettings();

                // ignores comments and white space
                readerSettings.IgnoreWhitespace = true;
                readerSettings.IgnoreComments = true;
                readerSettings.CheckCharacters = true;
                readerSettings.CloseInput = true;
                // Whitespace and comments are dropped, but processing instructions stay in the
                // document; a text node or processing instruction placed among the elements is not
                // an XmlElement and fails the casts in the loops below.
                readerSettings.IgnoreProcessingInstructions = false;

                // do not validate the xml
                readerSettings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None;
                readerSettings.ValidationType = System.Xml.ValidationType.None;

                // create a reader by calling create and passing in the file and the settings

                XmlReader reader = XmlReader.Create(URL, readerSettings);

                // create the document
                XmlDocument QuabeTix = new XmlDocument();

                // load the document using the reader, which is closed afterwards even if loading fails
                using (reader)
                {
                    QuabeTix.Load(reader);
                }

                // the root node and verify the name of the root is "QuabeTix" if not thrown an exception
                XmlElement root = QuabeTix.DocumentElement;

                // The root element must be named QuabeTix. Any root attribute other than
                // ApplicationName, VersionNumber and Type is rejected.
                if (root.Name != "QuabeTix")
                {
                    throw new Exception(thisClass + "." + thisFunction + " : Invalid Root element");
                }
                // verify all the attributes are valid

                foreach (XmlAttribute Attribute in root.Attributes)
                {
                    // Neither ApplicationName nor VersionNumber is required; Type, when present,
                    // must be exactly ExceptionPolicyHandler.
                    switch (Attribute.Name)
                    {
                        case "ApplicationName":
                            this.ApplicationName = root.Attributes["ApplicationName"].Value;
                            break;
                        case "VersionNumber":
                            this.VersionNumber = root.Attributes["VersionNumber"].Value;
                            break;
                        case "Type":
                            if (root.Attributes["Type"].Value != "ExceptionPolicyHandler")
                            {
                                throw new Exception(thisClass + "." + thisFunction + " : Invalid Type, only [ExceptionPolicyHandler] is supported");
                            }
                            break;
                        default:
                            throw new Exception(thisClass+"."+thisFunction + " : invalid attribute specified [" + Attribute.Name + "]");
                    }
                }
                /********************************
                 * Read the data from the File  *
                 ********************************/

                foreach (XmlElement tlNode in root)
                {
                    // Only Exceptions and ErrorLog may appear under the root, and either may
                    // repeat: rules from several Exceptions elements are appended in order, and
                    // the last ErrorLog's file name is kept.
                    switch (tlNode.Name)
                    {
                        case "Exceptions":
                            {
                                if (tlNode.ParentNode.Name != "QuabeTix")
                                {
                                    throw new Exception(thisClass + "." + thisFunction + " : XmlElement Exceptions has an invalid parent element");
                                }
                            }
                            break;
                        case "ErrorLog":
                            {
                                foreach (XmlAttribute Attribute in tlNode.Attributes)
                                {
                                    switch (Attribute.Name)
                                    {
                                        case "Filename":
                                            string fileName = tlNode.Attributes["Filename"].Value;
                                            // Placeholders are filled from the current local time,
                                            // and every occurrence is replaced. #DATE# becomes
                                            // eight digits for year, month and day, and #TIME# six
                                            // digits for 24-hour hours, minutes and seconds, so a
                                            // name using both gives a separate file for starts in
                                            // different seconds.
                                            if (fileName.Contains("#DATE#"))
                                            {
                                                fileName = fileName.Replace("#DATE#", String.Format("{0:yyyyMMdd}", DateTime.Now));
                                            }
                                            if (fileName.Contains("#TIME#"))
                                            {
                                                fileName = fileName.Replace("#TIME#", String.Format("{0:HHmmss}", DateTime.Now));
                                            }
                                            this.ErrorLogFilename = fileName;
                                            break;
                                        default:
                                            throw new Exception(thisClass + "." + thisFunction + " : XmlElement [ErrorLog], invalid attribute specified [" + Attribute.Name + "]");
                                    }
                                }
                            }
                            // continue skips the rule loop below, so children of ErrorLog are
                            // never read as Exception rules.
                            continue;
                        default:
                            throw new Exception(thisClass + "." + thisFunction + " : XmlElement [QuabeTix], invalid XmlElement specified");
                    }

                   
                    // Reached only for Exceptions elements, since the break on that case leaves
                    // the switch and falls through to here.
                    foreach (XmlElement exceptionNode in tlNode)
                    {

                        switch (exceptionNode.Name)
                        {
                            case "Exception":
                                {
                                    ExceptionPolicyItem exceptionPolicyItem = new ExceptionPolicyItem();

                                    // ExitCode and Continue start at 0 and false, so an Exception
                                    // element giving neither fails the check below.
                                    exceptionPolicyItem.ExitCode = 0;

                                    foreach (XmlAttribute Attribute in exceptionNode.Attributes)
                                    {
                                        switch (Attribute.Name)
                                        {
                                            case "Context":
                                                exceptionPolicyItem.Context = exceptionNode.Attributes["Context"].Value;
                                                break;
                                            case "Continue":
                                                // Convert.ToBoolean accepts True or False in any
                                                // letter case; other text throws FormatException,
                                                // which the outer catch wraps.
                                                exceptionPolicyItem.Continue = System.Convert.ToBoolean(exceptionNode.Attributes["Continue"].Value);
                                                break;
                                            case "ExitCode":
                                                // Non-numeric text or a number outside the Int32
                                                // range throws, and the outer catch wraps it.
                                                exceptionPolicyItem.ExitCode = System.Convert.ToInt32(exceptionNode.Attributes["ExitCode"].Value);
                                                break;
                                            case "Report":
                                                exceptionPolicyItem.Report = exceptionNode.Attributes["Report"].Value;
                                                break;
                                            case "Message":
                                                exceptionPolicyItem.Message = System.Convert.ToBoolean(exceptionNode.Attributes["Message"].Value);
                                                break;
                                            case "Rethrow":
                                                exceptionPolicyItem.Rethrow = System.Convert.ToBoolean(exceptionNode.Attributes["Rethrow"].Value);
                                                break;
                                            case "Type":
                                                exceptionPolicyItem.ExceptionType = exceptionNode.Attributes["Type"].Value;
                                                break;
                                            default:
                                                throw new Exception("Settings : XmlElement [Exception], invalid attribute specified");
                                        }
                                    }

                                    // A rule that stops the application must give a nonzero
                                    // ExitCode: Continue="False" with ExitCode="-1" passes, while
                                    // leaving out ExitCode fails.
                                    if (!exceptionPolicyItem.Continue && exceptionPolicyItem.ExitCode == 0 )
                                    {
                                        throw new Exception(thisClass + "." + thisFunction + " : XmlElement [Exception] Attribute [Continue] has value [False] so Attribute [ExitCode] must have a negative value");
                                    }
                                    ExceptionPolicyItems.Add(exceptionPolicyItem);
                                }
                                break;
                            default:
                                throw new Exception(thisClass + "." + thisFunction + " : XmlElement [Exception], invalid element specified [" + exceptionNode.Name + "]");
                        }
                    }
                }
                // The log file is opened only after the whole file has been read, because
                // ErrorLogFilename is not known until then. FileMode.Append keeps earlier runs'
                // entries, and FileShare.Read lets other programs read the log while it is open.
                // With no ErrorLog element no log is opened, but a rule that reports to the log file
                // then still fails here, as it has no file name.
                if (ErrorLogFilename != null || ExceptionPolicyItems.Exists(item => item.Report != null && item.Report.Contains("Logfile")))
                {
                    FileStream logFileStream = new FileStream(ErrorLogFilename, FileMode.Append, FileAccess.Write, FileShare.Read);
                    logWriter = new StreamWriter(logFileStream);
                    // Each start writes a line with the application domain's friendly name,
                    // marking where this run's entries begin in the appended file.
                    logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ", " + AppDomain.CurrentDomain.FriendlyName + " started");
                    logWriter.Flush();
                }
            }
            catch (Exception exception)
            {
                // Wrapping keeps the original error as InnerException under a message naming this
                // constructor, so the caller gets no handler at all when loading fails.
                throw new Exception(thisClass + "." + thisFunction + " : Unhandled exception : ", exception);
            }
        }
    }
}
