// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data) and the Exchange server
// behind it, with only the members that the processor calls. The mailbox is a folder on this
// machine: Url is its file: URL, or, with ImpersonatedUserId set, the URL of the folder holding one
// mailbox per impersonated id. Inbox is the mailbox's folder Inbox, a mail folder's subfolders are
// its subdirectories, and each message is an .eml file, read with MimeKit; a read message carries
// the header "Status: R". Sign-in is not rebuilt: credentials are accepted and not checked.
namespace Microsoft.Exchange.WebServices.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using MimeKit;

    public enum ExchangeVersion { Exchange2007_SP1 }

    public enum ConnectingIdType { SID, PrincipalName, SmtpAddress }

    public enum WellKnownFolderName { Inbox }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public enum FolderTraversal { Shallow, Deep }

    public enum LogicalOperator { And, Or }

    public enum ConflictResolutionMode { AutoResolve }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public Uri Url { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public ICredentials Credentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        internal string Mailbox => ImpersonatedUserId == null ? Url.LocalPath : Path.Combine(Url.LocalPath, ImpersonatedUserId.Id);

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            SearchOption depth = view.Traversal == FolderTraversal.Deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            FindFoldersResults results = new FindFoldersResults();
            results.AddRange(Directory.GetDirectories(Folder.Bind(this, parentFolderName).Id.Path, "*", depth)
                .OrderBy(d => d).Take(view.PageSize).Select(d => new Folder(d)));
            return results;
        }

        public void LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet)
        {
            foreach (Item item in items)
                item.Load(propertySet);
        }
    }

    public class FolderId
    {
        internal FolderId(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public class Folder
    {
        internal Folder(string path)
        {
            Id = new FolderId(path);
        }

        public FolderId Id { get; }

        public string DisplayName => Path.GetFileName(Id.Path);

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            string path = Path.Combine(service.Mailbox, name.ToString());
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("The mailbox has no folder " + name + ": " + path);
            return new Folder(path);
        }

        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view)
        {
            FindItemsResults<Item> results = new FindItemsResults<Item>();
            results.AddRange(Directory.GetFiles(Id.Path, "*.eml").OrderBy(f => f)
                .Select(f => new EmailMessage(f)).Where(searchFilter.Matches).Take(view.PageSize));
            return results;
        }
    }

    public class FindFoldersResults : List<Folder>
    {
    }

    public class FindItemsResults<TItem> : List<TItem> where TItem : Item
    {
    }

    public class ItemView
    {
        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }

        public PropertySet PropertySet { get; set; }

        public FolderTraversal Traversal { get; set; }
    }

    public class PropertyDefinition
    {
        internal PropertyDefinition(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    public class PropertySet : List<PropertyDefinition>
    {
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinition[] additionalProperties)
            : base(additionalProperties)
        {
        }
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent");
    }

    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinition IsRead = new PropertyDefinition("IsRead");
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(Item item);

        public class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinition propertyDefinition;
            private readonly object value;

            public IsEqualTo(PropertyDefinition propertyDefinition, object value)
            {
                this.propertyDefinition = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(Item item)
            {
                return Equals(item.GetType().GetProperty(propertyDefinition.Name)?.GetValue(item), value);
            }
        }

        public class SearchFilterCollection : SearchFilter
        {
            private readonly LogicalOperator logicalOperator;
            private readonly SearchFilter[] searchFilters;

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
            {
                this.logicalOperator = logicalOperator;
                this.searchFilters = searchFilters;
            }

            internal override bool Matches(Item item)
            {
                return logicalOperator == LogicalOperator.And
                    ? searchFilters.All(f => f.Matches(item))
                    : searchFilters.Any(f => f.Matches(item));
            }
        }
    }

    public abstract class Item
    {
        public abstract void Load(PropertySet propertySet);
    }

    public class EmailAddress
    {
        internal EmailAddress(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public class EmailMessage : Item
    {
        private string path;
        private MimeMessage mime;

        internal EmailMessage(string path)
        {
            this.path = path;
            Load(null);
        }

        public string MimeContent { get; private set; }

        public EmailAddress From { get; private set; }

        public List<FileAttachment> Attachments { get; private set; }

        public bool HasAttachments => Attachments.Count > 0;

        public bool IsRead { get; set; }

        public override void Load(PropertySet propertySet)
        {
            MimeContent = File.ReadAllText(path);
            mime = MimeMessage.Load(path);
            From = mime.From.Mailboxes.Select(m => new EmailAddress(m.Address)).FirstOrDefault();
            Attachments = mime.Attachments.OfType<MimePart>().Select(p => new FileAttachment(p)).ToList();
            IsRead = mime.Headers["Status"] == "R";
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            if (IsRead)
                mime.Headers["Status"] = "R";
            else
                mime.Headers.Remove("Status");
            mime.WriteTo(path);
        }

        public void Move(FolderId destinationFolderId)
        {
            string target = Path.Combine(destinationFolderId.Path, Path.GetFileName(path));
            File.Move(path, target);
            path = target;
        }
    }

    public class FileAttachment
    {
        private readonly MimePart part;

        internal FileAttachment(MimePart part)
        {
            this.part = part;
        }

        public string Name => part.FileName;

        public void Load(string fileName)
        {
            using (FileStream stream = File.Create(fileName))
                part.Content.DecodeTo(stream);
        }
    }
}
