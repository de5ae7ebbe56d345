/*
 * Holds one in-memory session whose constructor makes the inbox, calendar and contacts folders and
 * one address list over contacts; the single explorer raises SelectionChange on each clear or add.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// Stands in for Microsoft.Office.Interop.Outlook's Application, NameSpace, AddressLists/AddressList,
// Explorer and Selection: one in-memory session with a default inbox, calendar and contacts folder,
// address lists backed by contacts folders, and one explorer whose selection the host sets.
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public class Application
    {
        private readonly Explorer m_explorer = new Explorer();

        public Application()
        {
            Session = new NameSpace();
        }

        public NameSpace Session { get; }

        public Explorer ActiveExplorer()
        {
            return m_explorer;
        }
    }

    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, Folder> m_defaultFolders = new Dictionary<OlDefaultFolders, Folder>();
        private readonly List<Folder> m_folders = new List<Folder>();

        internal NameSpace()
        {
            m_defaultFolders[OlDefaultFolders.olFolderInbox] = AddFolder("Inbox");
            m_defaultFolders[OlDefaultFolders.olFolderCalendar] = AddFolder("Calendar");
            m_defaultFolders[OlDefaultFolders.olFolderContacts] = AddFolder("Contacts");
            AddressLists = new AddressLists();
            AddressLists.Add(new AddressList("Contacts", m_defaultFolders[OlDefaultFolders.olFolderContacts]));
        }

        public AddressLists AddressLists { get; }

        /// <summary>Not in Outlook's object model: a further folder of this session's store, as a user makes one.</summary>
        public Folder AddFolder(string name)
        {
            var folder = new Folder(name, Guid.NewGuid().ToString("N"), "store0");
            m_folders.Add(folder);
            return folder;
        }

        public Folder GetDefaultFolder(OlDefaultFolders folderType)
        {
            // Other folder types throw KeyNotFoundException here, where Outlook returns the
            // default folder.
            return m_defaultFolders[folderType];
        }

        /// <summary>Outlook throws for an unknown id.</summary>
        public Folder GetFolderFromID(string entryIDFolder, object entryIDStore = null)
        {
            // entryIDStore is ignored; only the folder id is matched.
            var folder = m_folders.Find(f => f.EntryID == entryIDFolder);
            if (folder == null)
            {
                throw new ArgumentException("The folder " + entryIDFolder + " does not exist.");
            }
            return folder;
        }
    }

    public class AddressLists : IEnumerable
    {
        private readonly List<AddressList> m_lists = new List<AddressList>();

        internal void Add(AddressList list)
        {
            m_lists.Add(list);
        }

        public int Count => m_lists.Count;

        public IEnumerator GetEnumerator()
        {
            return m_lists.GetEnumerator();
        }
    }

    public class AddressList
    {
        private readonly Folder m_contactsFolder;

        internal AddressList(string name, Folder contactsFolder)
        {
            Name = name;
            m_contactsFolder = contactsFolder;
        }

        public string Name { get; }

        public Folder GetContactsFolder()
        {
            return m_contactsFolder;
        }
    }

    public class Explorer
    {
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public Selection Selection { get; } = new Selection();

        public void ClearSelection()
        {
            Selection.Items.Clear();
            SelectionChange?.Invoke();
        }

        public void AddToSelection(object item)
        {
            Selection.Items.Add(item);
            SelectionChange?.Invoke();
        }
    }

    public class Selection : IEnumerable
    {
        internal readonly List<object> Items = new List<object>();

        public int Count => Items.Count;

        public IEnumerator GetEnumerator()
        {
            return new List<object>(Items).GetEnumerator();
        }
    }
}
