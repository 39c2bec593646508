using System;
using System.IO;

namespace Backend.Tests
{
    // Writes a file into a folder of its own, so that each test works on a fresh copy.
    static class TestFiles
    {
        public static string write(string strName, string strXml)
        {
            string strDir = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            string strPath = Path.Combine(strDir, strName);
            File.WriteAllText(strPath, strXml);
            return strPath;
        }
    }
}
