/*
 * Tests File_Size on real files: each test gets a new folder with a sub folder under the temp
 * path, removed with all its contents afterwards, and writes zero-filled files of chosen lengths
 * into it. Expected values come from DriveInfo, Directory.GetLogicalDrives and the cluster size
 * File_Size reports for that same folder, so they hold whatever cluster size the file system uses.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using PC_CRM2_Installation;

namespace Tests
{
    public class FileSizeTests
    {
        private readonly File_Size size = new File_Size();
        private string dir;

        [SetUp]
        public void MakeFolder()
        {
            dir = Path.Combine(Path.GetTempPath(), "CRM2Test_" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
        }

        [TearDown]
        public void RemoveFolder()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, int length)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, new byte[length]);
            return path;
        }

        [Test]
        public void DisklistConGivesOneDriveOrEveryLogicalDrive()
        {
            File_Size.DiskList one = size.DisklistCon("/");
            Assert.That(one.count, Is.EqualTo(1));
            // Free space can change between the two reads, so a difference of up to one gibibyte
            // is allowed.
            Assert.That(one.msgList[0].DiskLength, Is.EqualTo(new DriveInfo("/").AvailableFreeSpace).Within(1L << 30));

            File_Size.DiskList all = size.DisklistCon(null);
            // With null every logical drive comes back, in the order Directory.GetLogicalDrives
            // gives them.
            Assert.That(all.msgList.Select(d => d.DiskName), Is.EqualTo(Directory.GetLogicalDrives()));
            Assert.That(all.count, Is.EqualTo(all.msgList.Count));
        }

        [Test]
        public void DiskGbShowsMegabytesBelowOneGigabyte()
        {
            // 536870912 bytes is 512 × 1024 × 1024, below one gibibyte, so it shows as MB;
            // 2147483648 is 2 × 1024³ and shows as GB.
            Assert.That(new File_Size.DiskCon { DiskLength = 536870912 }.DiskGb, Is.EqualTo("512.00MB"));
            Assert.That(new File_Size.DiskCon { DiskLength = 2147483648 }.DiskGb, Is.EqualTo("2.00GB"));
        }

        [Test]
        public void ClusterSizeIsBytesPerSectorTimesSectorsPerCluster()
        {
            File_Size.DiskInfo root = File_Size.GetDiskInfo("/");

            // Assumes 512-byte sectors on "/".
            Assert.That(root.BytesPerSector, Is.EqualTo(512));
            Assert.That(root.SectorsPerCluster, Is.GreaterThan(0));
            Assert.That(File_Size.GetClusterSize(new FileInfo(Write("a", 1))), Is.EqualTo(512L * root.SectorsPerCluster));
        }

        [Test]
        public void FileSpaceRoundsUpToWholeClusters()
        {
            long cluster = File_Size.GetClusterSize(new DirectoryInfo(dir));

            // A 1-byte file and a file of exactly one cluster both take one cluster; an empty file
            // takes none.
            Assert.That(File_Size.FileSpace(Write("one", 1)), Is.EqualTo(cluster));
            Assert.That(File_Size.FileSpace(Write("exact", (int)cluster)), Is.EqualTo(cluster));
            Assert.That(File_Size.FileSpace(Write("empty", 0)), Is.EqualTo(0));
        }

        [Test]
        public void DirectorySpaceSumsSubfoldersAndDirPathGbShowsIt()
        {
            long cluster = File_Size.GetClusterSize(new DirectoryInfo(dir));
            Write("top", 1);
            Write(Path.Combine("sub", "inner"), 1);

            // One byte in the folder and one in sub give two clusters, so subfolders are summed.
            // With 4096-byte clusters dirPath_GB gets 8192 bytes, 0.0078125 MB, shown as "0.01MB";
            // a missing folder gives "0GB".
            Assert.That(File_Size.GetDirectorySpace(dir), Is.EqualTo(2 * cluster));
            Assert.That(size.dirPath_GB(dir), Is.EqualTo((2 * cluster / 1024.0 / 1024).ToString("0.00MB")));
            Assert.That(size.dirPath_GB(Path.Combine(dir, "missing")), Is.EqualTo("0GB"));
        }
    }
}
