using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using windowsAppProcedureCore.util;
using Xunit;

namespace windowsAppProcedureCore.Tests
{
    /// <summary>
    /// The checks that CheckHtmlFile runs on assets/ before the page may run, and the decoding of
    /// the local-icon URLs that fitlerUrl serves.
    /// </summary>
    public class AssetCheckTests : IDisposable
    {
        private readonly string assets = Path.Combine(Path.GetTempPath(), "assets-" + Guid.NewGuid().ToString("N"));

        // MD5 of "<html></html>" and of "body{}", in the form of WebView2Extensions.fileHashes.
        private readonly Dictionary<string, string> fileHashes = new Dictionary<string, string>
        {
            { "index.html", "c83301425b2ad1d496473a5ff3d9ecca" },
            { "app.css", "aa676972bbd2b68e94ef8e91e81d20be" }
        };

        public AssetCheckTests()
        {
            Directory.CreateDirectory(Path.Combine(assets, "css"));
            File.WriteAllText(Path.Combine(assets, "index.html"), "<html></html>");
            File.WriteAllText(Path.Combine(assets, "css", "app.css"), "body{}");
        }

        public void Dispose()
        {
            Directory.Delete(assets, true);
        }

        [Fact]
        public void VerifyFileIntegrity_IntactFolderPasses()
        {
            Assert.True(FileIntegrityChecker.VerifyFileIntegrity(assets, fileHashes));
        }

        [Fact]
        public void VerifyFileIntegrity_AlteredFileFails()
        {
            File.AppendAllText(Path.Combine(assets, "css", "app.css"), " ");
            Assert.False(FileIntegrityChecker.VerifyFileIntegrity(assets, fileHashes));
        }

        [Fact]
        public void VerifyFileIntegrity_MissingFileFails()
        {
            File.Delete(Path.Combine(assets, "index.html"));
            Assert.False(FileIntegrityChecker.VerifyFileIntegrity(assets, fileHashes));
        }

        [Fact]
        public void FindDuplicateFile_FindsANameInTwoFolders()
        {
            Assert.Null(FileDuplicateChecker.FindDuplicateFile(assets));
            File.WriteAllText(Path.Combine(assets, "app.css"), "body{}");
            Assert.Equal("app.css", Path.GetFileName(FileDuplicateChecker.FindDuplicateFile(assets)));
        }

        [Fact]
        public void Base64Decode_GivesTheNonAsciiPathOfAnIconUrl()
        {
            string path = "C:\\用户\\桌面\\图片 1.png";
            string url = "https://virtual_service/icon/" + Convert.ToBase64String(Encoding.UTF8.GetBytes(path));
            Assert.Equal(path, Base64Encoding.Decode(url.Replace("https://virtual_service/icon/", "")));
        }
    }
}
