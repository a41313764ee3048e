/*
 * Tests BasePersistent the way a caller uses it, each test in a fresh folder. Helpers build a
 * store over a folder, add Device objects under their names and read a folder back. A typical test
 * saves with one store, then builds a second store over the same folder and checks what it reads
 * back, which Device_N.xml files exist and the next file name. Reading must come before AddExist,
 * because Read_CMIOB2Dict only returns the objects.
 */
using System;
using System.IO;
using Fendavel.MInfraIS2.Info;
using MInfraIS2Mgmt.MIOBDatabase;
using Xunit;

namespace MInfraIS2Mgmt.Tests
{
    /// <summary>
    /// Name is a property and Port a field, so FindNotKey_ByPropertyAndByField looks up by both
    /// kinds of member.
    /// </summary>
    public class Device : CMIOB_BaseOb
    {
        public string Name { get; set; }
        public int Port;
    }

    /// <summary>
    /// Each test works in a temporary folder of its own, through BasePersistent as a caller uses it.
    /// </summary>
    public class BasePersistentTests : IDisposable
    {
        /// <summary>
        /// A 32-digit hex GUID with no dashes gives each test instance its own folder; xUnit makes
        /// a new instance for each test, so the constructor and Dispose run once per test.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public BasePersistentTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            // Deleting recursively also removes the stores' XML files and the gen subfolder.
            Directory.Delete(m_Dir, true);
        }

        private BasePersistent<Device, string> Store(string dir)
        {
            return new BasePersistent<Device, string>(dir, "Device");
        }

        /// <summary>
        /// The name is both the dictionary key and Device.Name, so FindCMIOB(name) finds the
        /// object. LastModifiedDateTime is now, so GetOldObjects keeps it unless a test changes the
        /// time.
        /// </summary>
        private PersitObject<Device> Add(BasePersistent<Device, string> store, string name, int port = 0)
        {
            PersitObject<Device> perObj = new PersitObject<Device>();
            perObj._CMIOB_Obj = new Device { Name = name, Port = port, LastModifiedDateTime = DateTime.Now };
            store.AddNew(name, perObj);
            return perObj;
        }

        /// <summary>
        /// Expected path of file number n for the type name "Device"; for example, n = 3 gives
        /// dir/Device_3.xml.
        /// </summary>
        private string FileIn(string dir, int n)
        {
            return Path.Combine(dir, "Device_" + n + ".xml");
        }

        /// <summary>
        /// Read_CMIOB2Dict only returns what it read; each object becomes findable only after
        /// AddExist, keyed here by its Name.
        /// </summary>
        private BasePersistent<Device, string> ReadIntoStore(BasePersistent<Device, string> store)
        {
            foreach (PersitObject<Device> perObj in store.Read_CMIOB2Dict())
            {
                store.AddExist(perObj._CMIOB_Obj.Name, perObj);
            }
            return store;
        }

        [Fact]
        public void ReadFolder_LogsAndSkipsBadFileButCountsItsNumber()
        {
            BasePersistent<Device, string> writer = Store(m_Dir);
            Add(writer, "a");
            writer.SaveAllCMIOB_Obj();
            // The name fits the pattern but the content is no serialized Device. The test expects
            // a console line naming the file, a result with just the one good object, and next
            // number 10, one past the bad file's 9.
            File.WriteAllText(Path.Combine(m_Dir, "Device_9.xml"), "not a device");
            BasePersistent<Device, string> store = Store(m_Dir);
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured because OutputHelper writes to the console; the finally
            // restores it even when the assert fails.
            Console.SetOut(log);
            try
            {
                Assert.Single(store.Read_CMIOB2Dict());
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Device_9.xml", log.ToString());
            Assert.Equal(FileIn(m_Dir, 10), store.GenerateFileName(null));
        }

        [Fact]
        public void ReadFolder_NextFileNumberFollowsHighest()
        {
            BasePersistent<Device, string> writer = Store(m_Dir);
            Add(writer, "a");
            Add(writer, "b");
            Add(writer, "c");
            writer.SaveAllCMIOB_Obj();
            // The saved files are 0, 1 and 2. After both moves they are 0, 3 and 7, so the highest
            // number is 7.
            File.Move(FileIn(m_Dir, 1), FileIn(m_Dir, 3));
            File.Move(FileIn(m_Dir, 2), FileIn(m_Dir, 7));

            BasePersistent<Device, string> store = Store(m_Dir);
            // Reading alone, with no AddExist, is enough to move the next file number past the
            // highest one read.
            store.Read_CMIOB2Dict();

            Assert.Equal(FileIn(m_Dir, 8), store.GenerateFileName(null));
        }

        [Fact]
        public void CustomGenerationDir_ReadsThereAndNamesInDirName()
        {
            string genDir = Path.Combine(m_Dir, "gen");
            Directory.CreateDirectory(genDir);
            BasePersistent<Device, string> writer = Store(genDir);
            Add(writer, "a", 5);
            writer.SaveAllCMIOB_Obj();

            BasePersistent<Device, string> store = Store(m_Dir);
            // The store reads from genDir, but its new file goes to m_Dir as Device_1.xml. The
            // number follows file 0 read in genDir; the folder is the constructor's.
            store.Set_XML_DB_XML_GenerationDir(genDir);
            ReadIntoStore(store);
            Add(store, "b");
            store.SaveAllCMIOB_Obj();

            Assert.Equal(5, store.FindCMIOB("a").Port);
            Assert.True(File.Exists(FileIn(m_Dir, 1)));
        }

        [Fact]
        public void AddNew_SavesInFolder_ReadFolderGetsItBackAndNumbersOn()
        {
            BasePersistent<Device, string> writer = Store(m_Dir);
            Add(writer, "a", 5);
            writer.SaveAllCMIOB_Obj();
            // The first object saved into an empty folder gets number 0.
            Assert.True(File.Exists(FileIn(m_Dir, 0)));

            BasePersistent<Device, string> store = ReadIntoStore(Store(m_Dir));
            Add(store, "b");
            store.SaveAllCMIOB_Obj();

            Assert.Equal(5, store.FindCMIOB("a").Port);
            Assert.True(File.Exists(FileIn(m_Dir, 1)));
        }

        [Fact]
        public void SaveAll_DeletesFileOfDeletionPending()
        {
            BasePersistent<Device, string> store = Store(m_Dir);
            Add(store, "a");
            Add(store, "b");
            store.SaveAllCMIOB_Obj();

            // FindCMIOB returns the stored object itself, so setting the flag here changes what
            // the next SaveAllCMIOB_Obj does.
            store.FindCMIOB("a").DeletionPending = true;
            store.SaveAllCMIOB_Obj();

            Assert.False(File.Exists(FileIn(m_Dir, 0)));
            Assert.True(File.Exists(FileIn(m_Dir, 1)));
        }

        [Fact]
        public void SaveOne_WritesKnownKeyOnly()
        {
            BasePersistent<Device, string> store = Store(m_Dir);
            Add(store, "a");

            // An unknown key returns false and writes no file.
            Assert.False(store.SaveCMIOB_Obj("x"));
            Assert.False(File.Exists(FileIn(m_Dir, 0)));
            Assert.True(store.SaveCMIOB_Obj("a"));
            Assert.True(File.Exists(FileIn(m_Dir, 0)));
        }

        [Fact]
        public void AddExist_KeepsFirstOnDuplicateKey()
        {
            BasePersistent<Device, string> store = Store(m_Dir);
            PersitObject<Device> first = Add(store, "a");
            PersitObject<Device> second = new PersitObject<Device>();
            second._CMIOB_Obj = new Device { Name = "a" };

            // AddExist with a key already present leaves the first entry in place. Assert.Same
            // checks that it is the same object, not an equal one.
            store.AddExist("a", second);

            Assert.Same(first._CMIOB_Obj, store.FindCMIOB("a"));
        }

        [Fact]
        public void FindByKey_NullForUnknownOrNullKey()
        {
            BasePersistent<Device, string> store = Store(m_Dir);
            Add(store, "a", 5);

            Assert.Equal(5, store.FindCMIOB("a").Port);
            Assert.Null(store.FindCMIOB("x"));
            Assert.Null(store.FindCMIOB(null));
        }

        [Fact]
        public void FindNotKey_ByPropertyAndByField()
        {
            BasePersistent<Device, string> store = Store(m_Dir);
            Add(store, "a", 5);
            Add(store, "b", 6);

            Assert.Equal("b", Assert.Single(store.FindCMIOBnotKey("Name", "b")).Name);
            Assert.Equal("a", Assert.Single(store.FindCMIOBnotKey("Port", 5)).Name);
        }

        [Fact]
        public void ActualAndOldObjects_OldLeavesOutOlderThanSpan()
        {
            BasePersistent<Device, string> store = Store(m_Dir);
            Add(store, "new");
            // This object was last changed 15 minutes ago, longer than the 10-minute span, so
            // GetOldObjects leaves it out while GetActualObjects still returns it.
            Add(store, "old")._CMIOB_Obj.LastModifiedDateTime = DateTime.Now.AddMinutes(-15);

            Assert.Equal(2, store.GetActualObjects().Length);
            Assert.Equal("new", Assert.Single(store.GetOldObjects(TimeSpan.FromMinutes(10))).Name);
        }

        [Fact]
        public void Clear_EmptiesDictionary()
        {
            BasePersistent<Device, string> store = Store(m_Dir);
            Add(store, "a");

            store.ClearAllCMIOB_Obj();

            Assert.Empty(store.GetActualObjects());
        }

        [Fact]
        public void FileNameIndex_ZeroForUnparsableNames()
        {
            BasePersistent<Device, string> store = Store(m_Dir);

            Assert.Equal(12, store.GetFileNameIndexFromFile("Device_12.xml"));
            // Only "Device_12.xml" gives 12; a missing extension, non-digits and 40000 are all
            // expected to give 0.
            Assert.Equal(0, store.GetFileNameIndexFromFile("Device_12"));
            Assert.Equal(0, store.GetFileNameIndexFromFile("Device_ab.xml"));
            Assert.Equal(0, store.GetFileNameIndexFromFile("Device_40000.xml"));
        }
    }
}
