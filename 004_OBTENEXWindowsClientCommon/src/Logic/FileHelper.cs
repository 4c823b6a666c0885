/*
 * Deletes a file if it exists and logs, rather than throws, any failure such as a locked file or
 * missing permission.
 */
using log4net;
using System;
using System.IO;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    static class FileHelper
    {
        internal static void SafeFileDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error deleting file", ex);
            }
        }

        static readonly ILog Log = LogManager.GetLogger(typeof(FileHelper));
    }
}
