/*
 * Packs the given files into one new zip under the program's Temp folder, named by the current
 * time to the millisecond. Each entry takes only the file name, without its folder.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace CallaRa.Import.Utils
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// 把文件压缩到程序目录 Temp 下的zip文件，返回其路径
        /// </summary>
        public static string ZipFiles(string[] files)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
            Directory.CreateDirectory(dir);
            string zipPath = Path.Combine(dir, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".zip");
            // Disposing the archive writes the zip's central directory and closes the FileStream
            // it owns.
            using (var zip = new ZipArchive(new FileStream(zipPath, FileMode.Create), ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    // FileShare.ReadWrite lets a file be read while another program still has it
                    // open for writing.
                    using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var entry = zip.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        source.CopyTo(entry);
                    }
                }
            }
            return zipPath;
        }
    }
}
