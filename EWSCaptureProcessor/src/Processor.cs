using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net;
using Microsoft.Exchange.WebServices.Data;
using System.IO;
using System.Xml;
using System.Collections;
using System.Security.Cryptography;


namespace EWS_Capture_Processor
{
    public class Processor
    {

        String EARNAME = "EXCHANGE-SAVER";

        String taskName = "";
        Hashtable settings = null;
        public String arg = "";
        String ews = "";
        String ewsUser = "";
        String ewsPass = "";
        String ewsDomain = "";

        bool impersonate = false;
        string impersonateUser = "";
        string impersonateType = "";
        ConnectingIdType cType;

        string ewsBackup = "";
        bool backup = false;
        FolderId backupFolder;

        string outputFolder = "";
        string extensions = "";
        bool saveEML = false;

        public void loadConfig()
        {


            string[] parameters = arg.Split('@');

            parameters[0] = parameters[0].Replace("~", " ");
            FileInfo iniFile = new FileInfo(parameters[0]);
            taskName = parameters[1];

            string configFile = Path.Combine(iniFile.DirectoryName, "Exchange Mail Saver.exe.config");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configFile);

            XmlNode appSettingsNode = xmlDoc.SelectSingleNode("/configuration/appSettings");
            settings = new Hashtable();

            foreach (XmlNode n in appSettingsNode.ChildNodes)
            {
                settings.Add(n.Attributes[0].Value, Encryption.DecryptString(n.Attributes[1].Value));

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " USER"))
                {
                    ewsUser = Encryption.DecryptString(n.Attributes[1].Value);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " IMPUSER"))
                {
                    impersonateUser = Encryption.DecryptString(n.Attributes[1].Value);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " PASS"))
                {
                    ewsPass = Encryption.DecryptString(n.Attributes[1].Value);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " IMPTYPE"))
                {
                    impersonateType = Encryption.DecryptString( n.Attributes[1].Value);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " MOVE"))
                {
                    backup = (Encryption.DecryptString(n.Attributes[1].Value).Equals("TRUE") ? true : false);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " FILEEXT"))
                {
                    extensions = Encryption.DecryptString(n.Attributes[1].Value);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " IMP"))
                {
                    impersonate = (Encryption.DecryptString(n.Attributes[1].Value).Equals("TRUE") ? true : false);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " OUTPUT"))
                {
                    outputFolder = Encryption.DecryptString(n.Attributes[1].Value);
                }
                
                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " URL"))
                {
                    ews = Encryption.DecryptString(n.Attributes[1].Value);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " PROCESSED"))
                {
                    ewsBackup = Encryption.DecryptString(n.Attributes[1].Value);
                }
                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " DOMAIN"))
                {
                    ewsDomain = Encryption.DecryptString(n.Attributes[1].Value);
                }

                if (n.Attributes[0].Value.Equals("TASK: " + EARNAME + " " + taskName + " EML"))
                {
                    saveEML = (Encryption.DecryptString(n.Attributes[1].Value).Equals("TRUE") ? true : false);
                }
  
            }

            if (impersonateType.Equals("SmtpAddress"))
            {
                cType = ConnectingIdType.SmtpAddress;
            }
            if (impersonateType.Equals("PrincipalName"))
            {
                cType = ConnectingIdType.PrincipalName;
            }
            if (impersonateType.Equals("SID"))
            {
                cType = ConnectingIdType.SID;
            }

        }

        public void processEmail()
        {

            try
            {
                ExchangeService EWSService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                EWSService.Url = new Uri(ews);

                EWSService.UseDefaultCredentials = true;
                if (ewsDomain.Equals(""))
                {
                    EWSService.Credentials = new NetworkCredential(ewsUser, ewsPass);
                }
                else
                {
                    EWSService.Credentials = new NetworkCredential(ewsUser, ewsPass, ewsDomain);
                }

                if (impersonate)
                {
                    EWSService.ImpersonatedUserId = new ImpersonatedUserId(cType, impersonateUser);
                }

                Folder folder = Folder.Bind(EWSService, WellKnownFolderName.Inbox);
                ItemView view = new ItemView(Int32.MaxValue);

                SearchFilter[] filterItems = new SearchFilter[] { new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false) };
                SearchFilter.SearchFilterCollection unreadFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, filterItems);

                FolderView backupFolderView = new FolderView(Int32.MaxValue);
                backupFolderView.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                backupFolderView.PropertySet.Add(FolderSchema.DisplayName);
                backupFolderView.Traversal = FolderTraversal.Deep;

                FindFoldersResults fdrFolders = EWSService.FindFolders(WellKnownFolderName.Inbox, backupFolderView);

                if (backup)
                {
                    foreach (Folder bF in fdrFolders)
                    {
                        if (bF.DisplayName.Equals(ewsBackup))
                        {
                            backupFolder = bF.Id;
                        }
                    }

                    if (backupFolder == null)
                    {
                        error("Could not find EWS processed folder under Inbox\n Folder name: " + ewsBackup);
                        throw new Exception("Could not find processed folder under Inbox");
                    }
                }

                FindItemsResults<Item> results = folder.FindItems(unreadFilter, view);

                if (results.Count() > 0)
                {
                    PropertySet propertyset = new PropertySet(BasePropertySet.FirstClassProperties, ItemSchema.MimeContent);
                    EWSService.LoadPropertiesForItems(results, propertyset);

                    foreach (Item ii in results)
                    {
                        if (ii is EmailMessage)
                        {
                            EmailMessage message = ii as EmailMessage;
                            message.Load(propertyset);

                            Boolean success = false;

                            if (saveEML)
                            {
                                string emlContent = message.MimeContent.ToString();
                                byte[] byteContent = Encoding.UTF8.GetBytes(emlContent);

                                string emlFile = message.From?.Address + "-" + DateTime.Now.ToString("MMddyyyyhhmmssFFFFFFF") + ".eml";
                                string emlPath = System.IO.Path.Combine(this.outputFolder, Path.GetFileName(emlFile));

                                FileStream emlStream = new FileStream(emlPath, FileMode.Create);
                                using (emlStream)
                                {
                                    emlStream.Write(byteContent, 0, byteContent.Length);
                                    success = true;
                                }

                            }

                            if (message.HasAttachments)
                            {
                                String[] extentionTypes = extensions.Split(';');

                                foreach (Object o in message.Attachments)
                                {
                                    FileAttachment f = o as FileAttachment;
                                    if (f == null)
                                    {
                                        continue;
                                    }
                                    string fileName = Path.GetFileName(f.Name);
                                    if (String.IsNullOrEmpty(fileName) || fileName.Equals(".") || fileName.Equals(".."))
                                    {
                                        continue;
                                    }
                                    FileInfo fi = new FileInfo(f.Name);

                                    foreach (String s in extentionTypes)
                                    {

                                        if (fi.Extension.ToLower().Equals("." + s.ToLower()))
                                        {
                                            // check for duplicate files
                                            string name = fileName;
                                            string path = this.outputFolder + "\\" + name;
                                            int i = 1;
                                            while (File.Exists(path))
                                            {
                                                FileInfo finfo = new FileInfo(path);
                                                name = name.Replace("-" + (i - 1), "");
                                                name = name.Replace(finfo.Extension, "-" + i + finfo.Extension);
                                                path = this.outputFolder + "\\" + name;
                                                i++;
                                            }
                                            f.Load(path);
                                            success = true;
                                        }
                                    }
                                }
                            }

                            if (success)
                            {
                                message.IsRead = true;
                                message.Update(ConflictResolutionMode.AutoResolve);

                                if (backup)
                                {
                                    message.Move(backupFolder);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Error)
            {
                error(Error.Message);

            }
        }



        private void error(string s)
        {

            EventLog.WriteEntry(EARNAME + " Processing", s, EventLogEntryType.Error);

        }

        private void warning(string s)
        {

            EventLog.WriteEntry(EARNAME + " Processing", s, EventLogEntryType.Warning);

        }

    }
}
