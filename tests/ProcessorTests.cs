namespace EWS_Capture_Processor.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Xunit;

    public class ProcessorTests : IDisposable
    {
        // The space in the folder's name is passed to the processor as ~, and its "-0" must outlast
        // the numbering of a taken attachment name.
        private readonly string root = Path.Combine(Path.GetTempPath(), "ews task-0 " + Guid.NewGuid());

        public ProcessorTests()
        {
            Directory.CreateDirectory(Output);
        }

        private string Output => Path.Combine(root, "output");

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string CopyMailbox(string mailbox)
        {
            string inbox = Directory.CreateDirectory(Path.Combine(root, mailbox, "Inbox")).FullName;
            foreach (string message in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mailbox")))
                File.Copy(message, Path.Combine(inbox, Path.GetFileName(message)));
            return inbox;
        }

        private string[] OutputFiles()
        {
            return Directory.GetFiles(Output).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private void Run(params string[] fields)
        {
            var settings = new Dictionary<string, string>
            {
                ["URL"] = new Uri(Path.Combine(root, "mailbox")).AbsoluteUri,
                ["OUTPUT"] = Output,
                ["FILEEXT"] = "pdf",
                ["EML"] = "TRUE",
                ["MOVE"] = "TRUE",
                ["PROCESSED"] = "Processed",
            };
            for (int i = 0; i < fields.Length; i += 2)
                settings[fields[i]] = fields[i + 1];

            StringBuilder config = new StringBuilder("<configuration><appSettings>");
            foreach (var setting in settings)
                config.Append("<add key=\"TASK: EXCHANGE-SAVER Test " + setting.Key + "\" value=\"" + Encryption.EncryptString(setting.Value) + "\" />");
            File.WriteAllText(Path.Combine(root, "Exchange Mail Saver.exe.config"), config + "</appSettings></configuration>");

            Processor processor = new Processor();
            processor.arg = Path.Combine(root, "tasks.ini").Replace(" ", "~") + "@Test";
            processor.loadConfig();
            processor.processEmail();
        }

        [Fact]
        public void SavesMessagesAndListedAttachmentsThenMovesThemIntoTheProcessedFolder()
        {
            string inbox = CopyMailbox("mailbox");
            string processed = Directory.CreateDirectory(Path.Combine(inbox, "Archive", "Processed")).FullName;
            // A message with no sender and an attachment with no name comes first and must not stop the rest.
            File.WriteAllText(Path.Combine(inbox, "0-scan.eml"), "Subject: Scan\nContent-Type: multipart/mixed; boundary=\"b\"\n\n"
                + "--b\nContent-Type: text/plain\n\nScan\n--b\nContent-Type: application/pdf\nContent-Disposition: attachment\n\n%PDF\n--b--\n");

            Run();

            Assert.Equal(new[] { "report-1.pdf", "report.pdf" }, OutputFiles().Where(f => f.EndsWith(".pdf")));
            Assert.Equal(6, OutputFiles().Length);
            Assert.StartsWith("From: Alice", File.ReadAllText(Directory.GetFiles(Output, "alice@example.com-*.eml").Single()));
            Assert.Single(Directory.GetFiles(Output, "-*.eml"));
            Assert.Empty(Directory.GetFiles(inbox));
            Assert.Equal(4, Directory.GetFiles(processed).Length);
        }

        [Fact]
        public void MarksSavedMessagesReadSoASecondRunSavesNothingMore()
        {
            string inbox = CopyMailbox("mailbox");

            Run("EML", "FALSE", "MOVE", "FALSE", "FILEEXT", "txt;PDF");
            Assert.Equal(new[] { "notes.txt", "report-1.pdf", "report.pdf" }, OutputFiles());

            Run("EML", "FALSE", "MOVE", "FALSE", "FILEEXT", "txt;PDF");
            Assert.Equal(3, OutputFiles().Length);
            Assert.Equal(3, Directory.GetFiles(inbox).Length);
        }

        [Fact]
        public void MissingProcessedFolderIsLoggedAndNothingIsProcessed()
        {
            string inbox = CopyMailbox("mailbox");
            string log = Path.Combine(root, "log");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + log);

            Run();
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);

            Assert.Empty(OutputFiles());
            Assert.Equal(3, Directory.GetFiles(inbox).Length);
            Assert.Contains("Could not find EWS processed folder", string.Concat(
                Directory.GetFiles(log, "*", SearchOption.AllDirectories).Select(File.ReadAllText)));
        }

        [Fact]
        public void ImpersonationProcessesTheImpersonatedUsersMailbox()
        {
            string inbox = CopyMailbox(Path.Combine("mailbox", "carol@example.com"));
            Directory.CreateDirectory(Path.Combine(inbox, "Processed"));

            Run("IMP", "TRUE", "IMPUSER", "carol@example.com", "IMPTYPE", "SmtpAddress");

            Assert.Equal(5, OutputFiles().Length);
            Assert.Empty(Directory.GetFiles(inbox));
        }
    }
}
