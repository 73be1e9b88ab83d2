using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using NUnit.Framework;
using PC_CRM2_Installation;

namespace Tests
{
    public class LogTests
    {
        private const string CrmKey = @"SOFTWARE\Wow6432Node\ralreTixCRM";
        private const string Uninstall64 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string Uninstall32 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        private readonly Log log = new Log();

        [Test]
        public void DeviceIdIsMadeOnceAndFirstSetupIsReadFromTheSameKey()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(CrmKey);
            // The old values are read before anything changes so finally can put them back;
            // Restore deletes a value that did not exist before rather than writing null.
            object oldId = key.GetValue("DeviceID"), oldSetup = key.GetValue("FirstSetup");
            try
            {
                // With DeviceID removed, the first Get_DeviceID call must make one: it has to
                // parse as a Guid, be stored in the key, and come back again from the second call
                // instead of a new one.
                key.DeleteValue("DeviceID", false);
                key.SetValue("FirstSetup", "2026-12-01 08:30:00");

                string id = log.Get_DeviceID();
                Guid.Parse(id);
                Assert.That(key.GetValue("DeviceID"), Is.EqualTo(id));
                Assert.That(log.Get_DeviceID(), Is.EqualTo(id));
                Assert.That(log.Get_FirstSetup(), Is.EqualTo("2026-12-01 08:30:00"));
            }
            finally
            {
                Restore(key, "DeviceID", oldId);
                Restore(key, "FirstSetup", oldSetup);
            }
        }

        private static void Restore(RegistryKey key, string name, object value)
        {
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value);
        }

        [Test]
        public void InstallListBeginsWithDrivesAndNumbersBothHivesSkippingFilteredNames()
        {
            // Six keys, three per hive, paired by index with the names below; the nameless one and
            // those naming an update, an SDK or Visual C++ are expected to be left out, so of the
            // CRM2Test names only Alpha and then Beta may appear.
            string[] written = { Uninstall64 + @"\CRM2Test_A", Uninstall64 + @"\CRM2Test_Update", Uninstall64 + @"\CRM2Test_NoName",
                                 Uninstall32 + @"\CRM2Test_B", Uninstall32 + @"\CRM2Test_SDK", Uninstall32 + @"\CRM2Test_Cpp" };
            string[] names = { "CRM2Test Alpha", "Security Update for CRM2Test", null, "CRM2Test Beta", "CRM2Test SDK", "Visual C++ CRM2Test" };
            try
            {
                for (int i = 0; i < written.Length; i++)
                {
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(written[i]);
                    if (names[i] != null)
                        key.SetValue("DisplayName", names[i]);
                    // Publisher is set on every key, the nameless one included, so only the
                    // missing DisplayName sets that one apart.
                    key.SetValue("Publisher", "CRM2Test");
                }

                string list = log.Get_InstallList();

                string first = list.Split('\n')[0];
                // Lines end in \r\n, so splitting on \n leaves the \r the pattern expects; the
                // first line is one token followed by full-width brackets holding a word, a
                // full-width comma and a size in MB or GB.
                Assert.That(first, Does.Match(@"^\S+（\w+，[\d.]+[MG]B）\r$"));
                var programs = Regex.Matches(list, @"^(\d+)、(.*)\r$", RegexOptions.Multiline).Cast<Match>().ToList();
                // Numbers must run 1, 2, 3 with no gaps across both hives, so skipped entries take
                // no number.
                for (int i = 0; i < programs.Count; i++)
                    Assert.That(programs[i].Groups[1].Value, Is.EqualTo((i + 1).ToString()));
                var ours = programs.Select(m => m.Groups[2].Value).Where(n => n.Contains("CRM2Test")).ToList();
                Assert.That(ours, Is.EqualTo(new[] { "CRM2Test Alpha", "CRM2Test Beta" }));
            }
            finally
            {
                // With false, a key that was never created does not throw here.
                foreach (string path in written)
                    Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
        }

        [Test]
        public void WindowsNameListsNonEmptyOemValues()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation");
            try
            {
                key.SetValue("CRM2TestMaker", "Acme");
                // A value of one space counts as empty and must not appear; a filled value is
                // written as name, full-width colon, value, full-width semicolon and a space.
                key.SetValue("CRM2TestEmpty", " ");

                string name = log.Get_WindowsName();

                Assert.That(name, Does.Contain("CRM2TestMaker：Acme； "));
                Assert.That(name, Does.Not.Contain("CRM2TestEmpty"));
            }
            finally
            {
                key.DeleteValue("CRM2TestMaker", false);
                key.DeleteValue("CRM2TestEmpty", false);
            }
        }

        [Test]
        public void ServerIpListsIPv4AddressesOnly()
        {
            // Expected text: the host's IPv4 addresses in DNS order, joined with commas.
            var ipv4 = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(a => a.AddressFamily == AddressFamily.InterNetwork);

            Assert.That(log.Get_Server_IP(), Is.EqualTo(string.Join(",", ipv4)));
            Assert.That(log.Is_IPv4("192.0.2.7"), Is.True);
            Assert.That(log.Is_IPv4("::1"), Is.False);
        }

        [Test]
        public void TextThatIsNoAddressIsNotIPv4AndIsReported()
        {
            int before = Service.Server.Posts.Count;

            Assert.That(log.Is_IPv4("not an address"), Is.False);

            // Besides returning false, Is_IPv4 must post exactly one report whose Content starts
            // with the fixed prefix and the exception type.
            var reports = Service.WaitForPosts(before, p => p.Fields["Content"].StartsWith("[引导包异常] System.FormatException"));
            Assert.That(reports.Count, Is.EqualTo(1));
        }

        [Test]
        public void PhysicalMemoryIsMemTotalRoundedInGigabytes()
        {
            string memTotal = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
            // MemTotal is in kB. Example: 16303056 kB is 16694329344 bytes; the two integer
            // divisions give 15920, then /1024.0 gives 15.546875, rounded to one decimal as
            // "15.5G".
            long bytes = long.Parse(Regex.Match(memTotal, @"\d+").Value) * 1024;

            Assert.That(log.PhysicalMemory(), Is.EqualTo(Math.Round(bytes / 1024 / 1024 / 1024.0, 1) + "G"));
        }

        [Test]
        public void CpuMacAndDiskSerialComeFromThisMachine()
        {
            // Only interfaces whose operstate is up count, with MACs uppercased as the stub gives
            // them; the disk serial must be uppercase hex.
            var upMacs = Directory.GetDirectories("/sys/class/net")
                .Where(d => File.ReadAllText(Path.Combine(d, "operstate")).Trim() == "up")
                .Select(d => File.ReadAllText(Path.Combine(d, "address")).Trim().ToUpperInvariant());

            Assert.That(log.CPUName(), Is.Not.Empty);
            Assert.That(upMacs, Does.Contain(log.Get_Server_Mac()));
            Assert.That(log.Get_Server_DiskSN(), Does.Match("^[0-9A-F]+$"));
        }
    }
}
