/*
 * Keeps a persistent outbox of portal requests. Each Queue* method builds a request, stamps it
 * with the current user and time, and has PortalFileManager write it into the queue folder. Files
 * reach the in-memory ConcurrentQueue from the startup scan and from a FileSystemWatcher on that
 * folder. One background thread drains that queue and sends each item through the
 * PortalCommandExecutor, and the result of each send decides whether the file is deleted or put
 * back. _autoEvent wakes the thread on new files and on logins; InitializeAndStartThread must run
 * before anything is queued, because it sets the folder path.
 */
namespace WCF
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Commands;
    using General;
    using General.Configuration;
    using General.Globals;
    using GlobalBehaviours;
    using OBTENEX.Portal.Contract.WCFModels;
    using OBTENEX.Portal.Lib;
    using Jaltador.Serializable;
    using QueueItems;
    using UnityEngine;
    using UI.Login;
    using SimpleStance = General.Globals.SimpleStance;

    public class PortalFileQueue
    {
        /// <summary>
        /// The drain loop treats each result as follows: Success, Failure and FileTooOld delete the
        /// file; LoggedInUserIdMismatch keeps it and moves on to the next item; TransientFailure
        /// and InvalidApiToken keep it and end the pass.
        /// </summary>
        public enum FileStatus
        {
            Success,
            Failure,
            TransientFailure,
            InvalidApiToken,
            LoggedInUserIdMismatch,
            FileTooOld,
        }

        private readonly PortalFileManager fileManager = new PortalFileManager();
        /// <summary>
        /// The startup scan and the watcher thread fill this queue, and the processing thread
        /// empties and refills it, so it must be a concurrent queue.
        /// </summary>
        private ConcurrentQueue<FileInfo> _fileQueue = new ConcurrentQueue<FileInfo>();
        private PortalCommandExecutor _executor;
        /// <summary>
        /// Auto-reset: several Sets before one wait release a single pass, which is enough because
        /// each pass drains the whole queue.
        /// </summary>
        private readonly AutoResetEvent _autoEvent = new AutoResetEvent(false);
        private PortalServiceIndicator _indicator;
        /// <summary>
        /// The processing thread reads this flag only after it wakes. StopThread signals nothing,
        /// so the thread ends at its next wake-up or through the app-exit handle.
        /// </summary>
        private bool _shouldThreadRun = true;
        private Thread _thread;

        /// <summary>
        /// Read fresh on every call, so the user check at send time compares against whoever is
        /// logged in at that moment.
        /// </summary>
        private int LoggedInUserId
        {
            get { return Global.UserSettings.LoggedInUser.ID; }
        }

        public void InitializeAndStartThread (PortalCommandExecutor executor, PortalServiceIndicator indicator)
        {
            // Order matters: Initialize sets FileQueueDir, which both the scan and the watcher
            // read.
            fileManager.Initialize();
            // Queued before the thread starts, so files left from earlier runs go out in the first
            // pass.
            QueueExistingResults();
            _executor = executor;
            _indicator = indicator;
            _thread = new Thread(FileQueueProcessor_threaded)
            {
                IsBackground = true
            };
            _thread.Start();
            LoginFlow.OnSuccessfulLogin += HandleLogin;
            // The direct call leaves the event signalled, so the thread's first wait returns at
            // once and a second pass runs.
            HandleLogin();
        }

        public void StopThread ()
        {
            _shouldThreadRun = false;
            LoginFlow.OnSuccessfulLogin -= HandleLogin;
        }

        private void HandleLogin()
        {
            _autoEvent.Set();
        }

        private void QueueExistingResults ()
        {
            var directory = new DirectoryInfo(fileManager.FileQueueDir);
            // Ensures the folder exists before it is listed and later watched.
            directory.Create();
            // Sorting by full name follows the timestamp-first file names, so older items are sent
            // first.
            var files = directory.GetFiles().OrderBy(f => f.FullName);
            foreach (var f in files)
                _fileQueue.Enqueue(f);
        }

        private void FileQueueProcessor_threaded ()
        {
            using (var fileSystemWatcher = new FileSystemWatcher())
            {
                fileSystemWatcher.Path = fileManager.FileQueueDir;
                fileSystemWatcher.NotifyFilter =
                    NotifyFilters.FileName
                    | NotifyFilters.DirectoryName
                    | NotifyFilters.Attributes
                    | NotifyFilters.Size
                    | NotifyFilters.LastWrite;
                // An empty filter watches every file. Only Created is handled, so renaming or
                // editing an existing file adds nothing.
                fileSystemWatcher.Filter = string.Empty;
                fileSystemWatcher.Created += OnFileAdded_async;
                fileSystemWatcher.EnableRaisingEvents = true;

                // The thread waits for either new work or app exit. A file held back by a
                // transient failure or a bad token is retried only when one of these fires.
                var waitHandles = new WaitHandle[] { _autoEvent, GlobalBehaviour.ExitWaitHandle };

                while (_shouldThreadRun)
                {
                    _indicator.SetTexture(PortalServiceIndicator.Mode.Sending);
                    FileInfo file = null;
                    try
                    {
                        var enqueueFiles = new List<FileInfo>();
                        // file keeps the last item dequeued, so the catch below can name it.
                        while (_fileQueue.TryDequeue(out file))
                        {
                            var fileStatus = ParseAndSendItem_blocking(file);

                            // Either this status or InvalidApiToken ends the pass at once, leaving
                            // the remaining items queued for the next wake-up.
                            if (fileStatus == FileStatus.TransientFailure)
                            {
                                enqueueFiles.Add(file);
                                break;
                            }
                            if (fileStatus == FileStatus.InvalidApiToken)
                            {
                                enqueueFiles.Add(file);
                                break; // Breaking here means this file will be the next to be sent when the API token is valid again.
                            }

                            // Items belonging to another user are kept for when that user logs in
                            // again, and the pass continues. Every other status, Failure included,
                            // removes the file for good.
                            if (fileStatus == FileStatus.LoggedInUserIdMismatch)
                                enqueueFiles.Add(file);
                            else
                                fileManager.DeleteFile(file);
                        }

                        // Held-back files are appended only after the drain, so TryDequeue cannot
                        // hand them back in the same pass. They join the tail, behind any items
                        // left by a break.
                        foreach (var f in enqueueFiles)
                            _fileQueue.Enqueue(f);
                    }
                    catch (Exception e)
                    {
                        // An exception, such as a failed cast or an unknown Status, ends the pass.
                        // The current file and any collected in enqueueFiles stay on disk but are
                        // out of the in-memory queue until the next startup scan.
                        Debug.LogErrorFormat("SendResultError {0} - {1}", file?.FullName, e);
                    }
                    _indicator.SetTexture(PortalServiceIndicator.Mode.Idle);

                    WaitHandle.WaitAny(waitHandles);
                    // Exit cleanly instead of continuing because it's possible for _indicator to be destroyed before...
                    if (GlobalBehaviour.AppIsQuitting)
                        return;
                }
            }
        }

        private void OnFileAdded_async (object source, FileSystemEventArgs e)
        {
            // The file can be gone by the time the event is handled.
            if (!File.Exists(e.FullPath))
            {
                Debug.Log("Skip adding file because it doesn't exist: " + e.FullPath);
                return;
            }
            Debug.LogFormat("FileAdded " + e.FullPath);
            // Runs on the watcher's thread, so it only enqueues and signals; the processing thread
            // does the sending.
            _fileQueue.Enqueue(new FileInfo(e.FullPath));
            _autoEvent.Set();
        }

        private void QueueItem (string fileExtension, WCFQueueItem item, int? loggedInUserId = null)
        {
            // The user stored here is what ParseAndValidateFile later compares with the user
            // logged in at send time. An explicit loggedInUserId overrides the current login.
            item.QueuedTime = DateTime.UtcNow;
            item.LoggedInUserId = loggedInUserId ?? LoggedInUserId;
            // A user id of -1 is refused, and the item is dropped without writing a file.
            if (item.LoggedInUserId == -1)
            {
                Debug.LogError("Attempted to queue item with invalid loggedInUserId - discarding");
                return;
            }
            // Writes straight to the new path; the watcher, not this method, puts the item on the
            // in-memory queue.
            var file = fileManager.GetFileQueueItemFullPath(fileExtension);
            fileManager.SaveToFile(file, item);
        }

        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public void QueueResult (HomeResult result)
        {
            var wcfModel = result.ToWCF();
            // Common request items are set at queue time; SetRequestCommonFields overwrites
            // ApiToken and LocalTime again at send time.
            WebCommandBase.SetUpRequestCommonItemsStatic(wcfModel);
            var queueItem = new WCFResultQueueItem
            {
                Result = wcfModel
            };
            QueueItem(PortalFileManager.HomeResultFileExtension, queueItem);
        }

        public void QueueSystemSpecs (SystemSpecs specs)
        {
            var wcfModel = specs.ToWCF();
            WebCommandBase.SetUpRequestCommonItemsStatic(wcfModel);
            var queueItem = new WCFSystemSpecsQueueItem { SystemSpecs = wcfModel };
            QueueItem(PortalFileManager.SystemSpecsFileExtension, queueItem);
        }

        public void QueueTimeSession (DateTime startTime, DateTime endTime, string sceneName, int loggedInUserId)
        {
            var wcfModel = new WCFTimeSession
            {
                StartTime = startTime,
                EndTime = endTime,
                Scene = sceneName,
            };
            WebCommandBase.SetUpRequestCommonItemsStatic(wcfModel);
            var queueItem = new WCFTimeSessionQueueItem { TimeSession = wcfModel };
            // Uses the caller's user id rather than the current login.
            QueueItem(PortalFileManager.TimeSessionFileExtension, queueItem, loggedInUserId);
        }

        public void QueueExerciseOptions (Side playingSide, SimpleStance stance, RangeOfMotionContainer rom)
        {
            var wcfModel = new WCFSetExerciseOptionsRequest
            {
                PlayingSide = playingSide.ToWcf(),
                Stance = stance.ToWcf(),
                RangeOfMotionLeft = rom.Left.ToWcf(),
                RangeOfMotionRight = rom.Right.ToWcf(),
            };
            WebCommandBase.SetUpRequestCommonItemsStatic(wcfModel);
            var queueItem = new WCFSetExerciseOptionsQueueItem { Request = wcfModel };
            QueueItem(PortalFileManager.ExerciseOptionsFileExtension, queueItem);
        }

        public void QueuePlayingSideAndStanceSettings(Side playingSide, SimpleStance stance)
        {
            var wcfModel = new WCFSetPlayingSideAndStanceRequest()
            {
                PlayingSide = playingSide.ToWcf(),
                Stance = stance.ToWcf(),
            };
            WebCommandBase.SetUpRequestCommonItemsStatic(wcfModel);
            var queueItem = new WCFSetPlayingSideAndStanceQueueItem { Request = wcfModel };
            QueueItem(PortalFileManager.PlayingSideAndStanceSettingFileExtension, queueItem);
        }

        /// <summary>
        /// A null area or sentence becomes an empty string; pain level and time pass through
        /// unchanged.
        /// </summary>
        public void QueueLogPainData(int painLevel, string painArea, DateTime dateTimeUtc, string spokenSentence)
        {
            var request = new WCFLogPainDataRequest()
            {
                PainData = new WCFPainData
                {
                    PainLevel = painLevel,
                    PainArea = painArea ?? "",
                    DateTimeUTC = dateTimeUtc,
                    SpokenSentence = spokenSentence ?? ""
                }
            };
            WebCommandBase.SetUpRequestCommonItemsStatic(request);
            var queueItem = new WCFLogPainDataQueueItem { Request = request };
            QueueItem(PortalFileManager.LogPainFileExtension, queueItem);
        }

        public void QueueSetAIMemory(int slotId, string memoryId, string data)
        {
            var request = new WCFSetAIMemoryRequest
            {
                SlotId = slotId,
                MemoryId = memoryId,
                Data = data ?? "",
            };
            WebCommandBase.SetUpRequestCommonItemsStatic(request);
            var queueItem = new WCFSetAIMemoryQueueItem { Request = request };
            QueueItem(PortalFileManager.SetAIMemoryFileExtension, queueItem);
        }

        public void QueueSetAIFeaturePreference(AIFeaturePreference preference)
        {
            var wcfModel = new WCFSetAIFeaturePreferenceRequest()
            {
                AIFeaturePreference = preference,
            };
            WebCommandBase.SetUpRequestCommonItemsStatic(wcfModel);
            var queueItem = new WCFSetAIFeaturePreferenceQueueItem { Request = wcfModel };
            QueueItem(PortalFileManager.AIFeaturePreferenceFileExtension, queueItem);
        }

        public void QueueAcceptTermsOfUse()
        {
            // Carries no payload beyond the common request fields.
            var wcfModel = new WCFRequest();
            WebCommandBase.SetUpRequestCommonItemsStatic(wcfModel);
            var queueItem = new WCFAcceptTermsOfUseQueueItem { Request = wcfModel };
            QueueItem(PortalFileManager.AcceptTermsOfUseFileExtension, queueItem);
        }

        private FileStatus ParseAndSendItem_blocking (FileInfo file)
        {
            // Dispatch uses the file suffix only; the chosen handler's cast then assumes the
            // content matches that suffix.
            switch (file.Extension)
            {
                case PortalFileManager.HomeResultFileExtension:
                    return ParseAndSendHomeResult_blocking(file);
                case PortalFileManager.SystemSpecsFileExtension:
                    return ParseAndSendSystemSpecsResult_blocking(file);
                case PortalFileManager.TimeSessionFileExtension:
                    return ParseAndSendTimeSession_blocking(file);
                case PortalFileManager.ExerciseOptionsFileExtension:
                    return ParseAndSendExerciseOptions_blocking(file);
                case PortalFileManager.PlayingSideAndStanceSettingFileExtension:
                    return ParseAndSendPlayingSideAndStanceSetting_blocking(file);
                // Goal files are never sent here: returning Success makes the loop delete them.
                case PortalFileManager.SetGoalFileExtension: // No need to try to fix something moot.
                    Debug.LogFormat("Discarding retired goal queue item {0}", file.FullName);
                    return FileStatus.Success;
                case PortalFileManager.LogPainFileExtension:
                    return ParseAndSendLogPainData_blocking(file);
                case PortalFileManager.AIFeaturePreferenceFileExtension:
                    return ParseAndSendAIFeaturePreference_blocking(file);
                case PortalFileManager.SetAIMemoryFileExtension:
                    return ParseAndSendSetAIMemory_blocking(file);
                case PortalFileManager.AcceptTermsOfUseFileExtension:
                    return ParseAndSendAcceptTermsOfUse_blocking(file);
                // Unknown suffixes return Failure, so the loop deletes those files.
                default:
                    Debug.LogErrorFormat("Invalid extension for {0}", file.FullName);
                    return FileStatus.Failure;
            }
        }

        /// <summary>
        /// Every handler follows one pattern: validate and load, refresh the token and time, build
        /// the matching command, and map its Status.
        /// </summary>
        private FileStatus ParseAndSendHomeResult_blocking (FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFResultQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.Result);
            var cmd = new PostHomeResultCommand(result.Result);
            return ExecuteCommand(cmd);
        }

        private FileStatus ParseAndSendSystemSpecsResult_blocking (FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFSystemSpecsQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.SystemSpecs);
            var cmd = new PostSystemSpecsCommand(result.SystemSpecs);
            return ExecuteCommand(cmd);
        }

        private FileStatus ParseAndSendTimeSession_blocking (FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFTimeSessionQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.TimeSession);
            var cmd = new PostTimeSessionCommand(result.TimeSession);
            return ExecuteCommand(cmd);
        }

        private FileStatus ParseAndSendExerciseOptions_blocking (FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFSetExerciseOptionsQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.Request);
            var cmd = new SetExerciseOptionsCommand(result.Request);
            return ExecuteCommand(cmd);
        }

        private FileStatus ParseAndSendPlayingSideAndStanceSetting_blocking(FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFSetPlayingSideAndStanceQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.Request);
            var cmd = new SetPlayingSideAndStanceCommand(result.Request);
            return ExecuteCommand(cmd);
        }

        private FileStatus ParseAndSendLogPainData_blocking(FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFLogPainDataQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.Request);
            var cmd = new LogPainDataCommand(result.Request);
            return ExecuteCommand(cmd);
        }

        private FileStatus ParseAndSendAIFeaturePreference_blocking(FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFSetAIFeaturePreferenceQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.Request);
            var cmd = new SetAIFeaturePreferenceCommand(result.Request);
            return ExecuteCommand(cmd);
        }

        private FileStatus ParseAndSendSetAIMemory_blocking(FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFSetAIMemoryQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.Request);
            var cmd = new SetAIMemoryCommand(result.Request);
            return ExecuteCommand(cmd);
        }

        private FileStatus ParseAndSendAcceptTermsOfUse_blocking(FileInfo fileInfo)
        {
            var (result, fileStatus) = ParseAndValidateFile<WCFAcceptTermsOfUseQueueItem>(fileInfo);
            if (fileStatus != FileStatus.Success)
                return fileStatus;

            SetRequestCommonFields(result.Request);
            var cmd = new AcceptTermsOfUseCommand(result.Request);
            return ExecuteCommand(cmd);
        }

        private (TWCFItem, FileStatus) ParseAndValidateFile<TWCFItem>(FileInfo fileInfo)
            where TWCFItem : WCFQueueItem
        {
            // Age is measured from the file's creation time in local time, with a six-month
            // cutoff. Files that are too old are reported before they are opened, and the loop
            // deletes them.
            if (fileInfo.CreationTime < DateTime.Now.AddMonths(-6))
            {
                Debug.Log("File " + fileInfo.Name + " too old to process.");
                return (null, FileStatus.FileTooOld);
            }
            // The cast throws if the file holds a different item type, and that exception reaches
            // the drain loop's catch instead of returning Failure.
            var result = (TWCFItem)fileManager.LoadFromFile_blocking(fileInfo.FullName);
            // A null load maps to Failure, which deletes the file.
            if (result == null)
            {
                Debug.LogWarning("Failed to load file " + fileInfo.Name);
                return (null, FileStatus.Failure);
            }

            // Token validity is checked before the user match, so without a valid token every pass
            // stops at the first file that loads.
            if (!AppSettings.Instance.HasValidApiToken)
            {
                Debug.Log("Invalid file " + fileInfo.Name + ": expired or invalid API token");
                return (null, FileStatus.InvalidApiToken);
            }
            if (result.LoggedInUserId != LoggedInUserId)
            {
                Debug.Log($"Invalid file {fileInfo.Name}: different logged in user. File: {result.LoggedInUserId}, cur: {LoggedInUserId}");
                return (null, FileStatus.LoggedInUserIdMismatch);
            }

            return (result, FileStatus.Success);
        }

        private void SetRequestCommonFields (WCFRequest request)
        {
            // Replaces the token and time saved with the file, so items queued under an older
            // token go out with the current one; LocalTime gets the send time in UTC.
            request.ApiToken = AppSettings.Instance.ApiToken;
            request.LocalTime = DateTime.UtcNow;
        }

        private FileStatus ExecuteCommand (WebCommandBase command)
        {
            // The pass uses the Status returned here to decide the file's fate before moving on.
            var status = _executor.Execute_async(command, null);
            return StatusToFileStatus(status);
        }

        private FileStatus StatusToFileStatus (Status status)
        {
            switch (status)
            {
                case Status.Success:
                    return FileStatus.Success;
                case Status.Failure:
                    return FileStatus.Failure;
                case Status.TransientFailure:
                    return FileStatus.TransientFailure;
                default:
                    // Any other Status throws, and the drain loop's catch turns that into the end
                    // of the pass.
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }
}
