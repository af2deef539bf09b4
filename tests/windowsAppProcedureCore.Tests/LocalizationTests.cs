using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using windowsAppProcedureCore.util;
using Xunit;

namespace windowsAppProcedureCore.Tests
{
    public class LocalizationTests
    {
        private static string sourceFolder()
        {
            DirectoryInfo folder = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "src", "windowsAppProcedureCore.csproj")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "src");
        }

        [Fact]
        public void EveryKeyTheSourcesAskForIsInTheResources()
        {
            LocalizationUtility.Initialize("windowsAppProcedureCore.Properties.Resources", typeof(LocalizationUtility).Assembly);
            string[] keys = Directory.GetFiles(sourceFolder(), "*.cs", SearchOption.AllDirectories)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"LocalizationUtility\.GetString\(""(\w+)""\)"))
                .Select(match => match.Groups[1].Value)
                .Distinct()
                .ToArray();

            Assert.NotEmpty(keys);
            foreach (string key in keys)
            {
                string text = LocalizationUtility.GetString(key);
                Assert.False(string.IsNullOrEmpty(text), key);
                // WebView2Extensions replaces {code} in these with the error code.
                if (key.EndsWith("WithCode"))
                {
                    Assert.Contains("{code}", text);
                }
            }
        }
    }
}
