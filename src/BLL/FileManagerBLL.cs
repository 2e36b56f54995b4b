using System;
using System.IO;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// File helpers for attachments, uploads and the maintenance cleanup.
    /// </summary>
    public class FileManagerBLL
    {
        private static readonly Random random = new Random();

        public static bool FileExists(string filePathAndName)
        {
            return File.Exists(filePathAndName);
        }

        /// <summary>
        /// For example "20240131143005".
        /// </summary>
        public static string GetDateTimeStamp()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// A string of the given number of random digits.
        /// </summary>
        public static string GenerateRandom(int length)
        {
            char[] digits = new char[length];
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    digits[i] = (char)('0' + random.Next(10));
            }
            return new string(digits);
        }

        public static void SaveByteToFile(FileAttachmentEntity file)
        {
            File.WriteAllBytes(file.FilePathAndName, file.ContentByte);
        }

        /// <summary>
        /// Deletes the files in the folder last written more than the given minutes ago and logs
        /// the notes with the count. A missing folder is skipped.
        /// </summary>
        public static void DeleteFiles(string folder, int minutes, string notes)
        {
            if (!Directory.Exists(folder))
                return;

            DateTime cutoff = DateTime.Now.AddMinutes(-minutes);
            int count = 0;
            foreach (string fileName in Directory.GetFiles(folder))
            {
                if (File.GetLastWriteTime(fileName) < cutoff)
                {
                    File.Delete(fileName);
                    count++;
                }
            }

            if (count > 0)
                BaseDAL.LogMessage(notes + " Files deleted: " + count, "FileManagerBLL.DeleteFiles", "Information", folder);
        }
    }
}
