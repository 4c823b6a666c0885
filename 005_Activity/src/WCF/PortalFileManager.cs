/*
 * Stores and reloads the items of an on-disk send queue as binary-serialized files, and gives each
 * new file a name. Initialize must run first, because every path derives from FileQueueDir. A file
 * is named by GetFileQueueItemFullPath, written beside the queue folder and then moved in by
 * SaveToFile, read back by LoadFromFile_blocking, and removed by DeleteFile. Failures are logged,
 * not thrown.
 */
namespace WCF
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Threading;
    using General;
    using UnityEngine;

    public class PortalFileManager
    {
        /// <summary>
        /// Each suffix tags the kind of item a queue file holds, and the queue picks both the
        /// handler and the type to deserialize by the suffix alone. The values must therefore stay
        /// distinct while files of that kind may still be on disk.
        /// </summary>
        public const string HomeResultFileExtension = ".jtxres";
        public const string SystemSpecsFileExtension = ".jtxss"; 
        public const string TimeSessionFileExtension = ".jtxts";
        public const string PlayingSideAndStanceSettingFileExtension = ".jtxstance";
        public const string ExerciseOptionsFileExtension = ".jtxexopt";
        public const string SetGoalFileExtension = ".jtxgoal";
        public const string LogPainFileExtension = ".jtxpain";
        public const string AIFeaturePreferenceFileExtension = ".jtxaipref";
        public const string SetAIMemoryFileExtension = ".jtxaimem";
        public const string AcceptTermsOfUseFileExtension = ".jtxtos";

        public string FileQueueDir { get; set; }

        /// <summary>
        /// Static, so every instance shares one sequence number for the life of the process.
        /// </summary>
        private static int _queuedFileCount;

        public void Initialize ()
        {
            var defaultSaveDir = General.Save.SaveDataPath.GetSystemSaveFileDirectory(true);
            FileQueueDir = Path.Combine(defaultSaveDir, "FileQueue");
        }

        /// <summary>
        /// Any failure, the move included, is only logged; the item is then not queued and the
        /// caller is not told.
        /// </summary>
        public void SaveToFile (string filepath, object serializable)
        {
            try
            {
                Debug.LogFormat("SaveToFile - Saving file queue item {0}", filepath);
                var bf = new BinaryFormatter();
                // Written beside the queue folder and then moved in, so the queue's watcher only sees it whole.
                var written = Path.Combine(Path.GetDirectoryName(FileQueueDir), Path.GetFileName(filepath));
                using (var fileStream = File.Create(written))
                {
                    bf.Serialize(fileStream, serializable);
                    fileStream.Close();
                }
                File.Move(written, filepath);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SaveToFile - Unable to serialize {0} - {1}", filepath, e.Message);
            }
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read or deserialized; callers must
        /// cast the result and check it for null.
        /// </summary>
        public object LoadFromFile_blocking (string filepath)
        {
            object result = null;
            Debug.LogFormat("LoadFromFile - {0}", filepath);
            if (!File.Exists(filepath))
            {
                Debug.LogWarningFormat("LoadFromFile - File not found {0}. Was it already processed?", filepath);
                return null;
            }
            try
            {
                var bf = new BinaryFormatter();

                var fileReadSuccess = false;
                // An IOException at open, such as a sharing violation, waits one second and
                // retries with no limit on attempts; FileShare.None keeps others out during the
                // read.
                while (!fileReadSuccess)
                {
                    try
                    {
                        using (var fileStream = File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            // This is set before Deserialize runs, so an IOException thrown while
                            // deserializing sleeps once, ends the loop and yields null rather than
                            // retrying.
                            fileReadSuccess = true;
                            result = bf.Deserialize(fileStream);
                            fileStream.Close();
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        Debug.LogWarningFormat("LoadFromFile - File not found {0}. Was it already processed?", filepath);
                        return null;
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                }
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                Debug.LogErrorFormat("LoadFromFile - SerializationException {0} - {1}", filepath, e);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LoadFromFile - Exception {0} - {1}", filepath, e);
            }

            return result;
        }

        public void DeleteFile (FileInfo file)
        {
            try
            {
                Debug.LogFormat("Deleting file {0}", file.FullName);
                file.Delete();
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Unable to delete {0} - {1}", file.FullName, e);
            }
        }

        public string GetFileQueueItemFullPath(string extension)
        {
            try
            {
                return Path.Combine(FileQueueDir, GetFileQueueItemFilename(extension));
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetFileQueueItemFullPath error - {0}", e);
                return string.Empty;
            }
        }

        private string GetFileQueueItemFilename(string extension)
        {
            var finalFileNum = Interlocked.Increment(ref _queuedFileCount);
            // Produces yyyyMMddTHHmmss_<first 8 of session id>_<counter><extension>; for example,
            // counter 42 gives 000042. The leading timestamp lets the startup scan's name sort
            // restore creation order. A session id shorter than eight characters makes Substring
            // throw, and the caller then returns an empty string.
            var res = string.Format("{0}_{1}_{2:D6}{3}",
                DateTime.UtcNow.ToString("s").Replace("-", "").Replace(":", ""), // Assume this gets output in UTC time
                General.AppSettings.SessionId.Substring(0, 8),
                finalFileNum,
                extension);
            return res;
        }
    }
}
