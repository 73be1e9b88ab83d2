using System.Threading;
using NUnit.Framework;
using PC_CRM2_Installation;

namespace Tests
{
    public class PostTests
    {
        private readonly Log log = new Log();

        [Test]
        public void SteupStatePostsTheMachineProfile()
        {
            int before = Service.Server.Posts.Count;

            log.CRM2_SteupState();

            var posts = Service.WaitForPosts(before, p => p.Cate == "CRM2_SteupState");
            Assert.That(posts.Count, Is.EqualTo(1));
            var fields = posts[0].Fields;
            // Field names and their order are fixed; AppList and DeviceID must equal what Log
            // returns when asked separately.
            Assert.That(fields.AllKeys, Is.EqualTo(new[] { "C_LanIP", "C_Os", "Vstr", "DeviceID", "FirstSetup", "AppList", "Mac", "DiskSN", "WinName", "CPU", "Memory", "PlatformBit" }));
            Assert.That(fields["Vstr"], Does.Match(@"^v\d+\.\d+\.\d+\.\d+$"));
            Assert.That(fields["DeviceID"], Is.EqualTo(log.Get_DeviceID()));
            Assert.That(fields["AppList"], Is.EqualTo(log.Get_InstallList()));
            Assert.That(fields["PlatformBit"], Is.AnyOf("x64", "x86"));
            foreach (string filled in new[] { "C_Os", "Mac", "DiskSN", "CPU", "Memory" })
                Assert.That(fields[filled], Is.Not.Empty, filled);
        }

        [Test]
        public void UpdateLogHasPostedBeforeItReturnsWithContentHtmlEncoded()
        {
            int before = Service.Server.Posts.Count;

            log.CRM2_Update_Log("copy <setup.exe> & retry");

            var posts = Service.Server.Posts.GetRange(before, Service.Server.Posts.Count - before);
            Assert.That(posts.Count, Is.EqualTo(1));
            Assert.That(posts[0].Cate, Is.EqualTo("CRM2_Steup_Log"));
            Assert.That(posts[0].Fields["Content"], Is.EqualTo("copy &lt;setup.exe&gt; &amp; retry"));
            Assert.That(posts[0].Fields["C_ComputeName"], Is.EqualTo(log.Get_Server_Name()));
        }

        [Test]
        public void SteupLogPostsTextOnItsOwnThreadAndNothingWhenBlank()
        {
            int before = Service.Server.Posts.Count;

            log.CRM2_Steup_Log("  ");
            log.CRM2_Steup_Log("download finished");

            Assert.That(Service.WaitForPosts(before, p => p.Fields["Content"] == "download finished").Count, Is.EqualTo(1));
            // Once the real post has arrived, the wait and the exact count show the blank call
            // posted nothing, not even late.
            Thread.Sleep(500);
            Assert.That(Service.Server.Posts.Count, Is.EqualTo(before + 1));
        }

        [Test]
        public void PostRequestDataReturnsTheBodyOnlyOn200()
        {
            // A 200 answer gives its body "OK"; a 404 from another path and a refused connection
            // on a free port both give an empty string.
            Assert.That(log.PostRequestData(Service.Url + "?Cate=Test", "a=1"), Is.EqualTo("OK"));
            Assert.That(log.PostRequestData(Service.Url.Replace("CRM2_Service", "Other"), "a=1"), Is.Empty);
            Assert.That(log.PostRequestData("http://127.0.0.1:" + Service.FreePort() + "/CRM2_Service.aspx", "a=1"), Is.Empty);
        }
    }
}
