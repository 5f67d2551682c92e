/*
 * Tracks one shared collection from creation through preparation, registration, upload and hosting
 * in the Scheduler. The factory methods build a Job from local paths (to be registered and
 * uploaded), from a serialized Collection (to be downloaded) or from a saved PersistentJob, then
 * hand it to the JobController and StatusForm. Prepare builds the Collection and root folder,
 * registers new collections, adds them to the Scheduler and saves. Upload then posts each needed
 * block using credentials from the directory service. Prepare and Upload share the isProcessing
 * flag. Save persists the job as a .jobml file named by the hex collection Id, and Progress
 * reports preparation, upload or download figures depending on the current state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using htp3.model;
using htp3.scheduler;
using htp3.scheduler.model;
using htp3.slinger;
using htp3.util;
using Mono.Nat;
using slinger.Utilities;
using slinger.View;

namespace slinger.Controller
{
    
    /// <summary>
    /// Tracks the state of the job through preparation, uploading, downloading
    /// and hosting
    /// </summary>
    public class Job
    
    {
        /// <summary>
        /// Allows a new job to be created from an array of (file or directory)
        /// paths.
        /// </summary>
        public static Job CreateFromPaths(string[] paths,
                                          JobController jobController,
                                          StatusForm statusForm)
        {
            // The paths go through FileUtility.GetFilesRecursively, and a job is refused when that
            // yields no file names at all.
            string[] filenames = FileUtility.GetFilesRecursively(paths);
            if (filenames.Length == 0)
                throw new Exception("Must have at least one file");
            // The path constructor marks the job for upload and registration and makes its
            // collection read-only in the Scheduler.
            Job job = new Job(filenames, jobController, statusForm);
            // The job is only added to the controller and form after it is fully constructed, so
            // both see it before any Prepare call.
            SetInContext(job, jobController, statusForm);
            return job;
        }

        /// <summary>
        /// Allows a new job to be created from an Htp3 Collection root file
        /// </summary>
        public static Job CreateFromHtp3File(string filename,
                                             JobController jobController,
                                             StatusForm statusForm)
        {
            var jobFileContents = System.IO.File.ReadAllBytes(filename);
            // A job built from a Collection has no filenames, so PrepareImpl takes the download
            // branch and derives its root folder under Global.CompleteDownloadPath.
            var collection = (Collection) Serializer.DeserializeObject(jobFileContents, typeof(Collection));
            Job job = new Job(collection, jobController, statusForm);
            SetInContext(job, jobController, statusForm);
            return job;
        }

        /// <summary>
        /// Allows a job to be recreated from a saved PersistentJob file.
        /// </summary>
        public static Job CreateFromPersistentJob(string filename,
                                                  JobController jobController,
                                                  StatusForm statusForm)
        {
            var jobFileContents = System.IO.File.ReadAllBytes(filename);
            var persistentJob = (Job.PersistentJob)Serializer.DeserializeObject(jobFileContents, typeof(Job.PersistentJob));
            // Only the persisted fields are restored; isPrepared, isUploaded and isDownloaded
            // start false, so the restored job goes through Prepare again.
            Job job = new Job(persistentJob, jobController, statusForm);
            SetInContext(job, jobController, statusForm);
            return job;
        }

        /// <summary>
        /// Shared by all three factories so that every job is known to both the controller and the
        /// status form.
        /// </summary>
        private static void SetInContext(Job job,
                                         JobController jobController,
                                         StatusForm statusForm)
        {
            jobController.AddJob(job);
            statusForm.AddJob(job);
        }

        #region Types and Events

        public enum FileState
        {
            New,
            Prepared,
            Uploading,
            Uploaded,
            Error
        }

        /// <summary>
        /// IsActive counts the first six values as active; Stopped, Expired and Error are not
        /// active.
        /// </summary>
        public enum JobState
        {
            New,
            Queued,
            Preparing,
            Uploading,
            Downloading,
            Hosting,
            Stopped,
            Expired,
            Error
        }

        /// <summary>
        /// Information about the job state change for the StateChangeEvent
        /// </summary>
        public class StateChangeEventArgs : EventArgs
        {
            /// <summary>
            /// Both values are fixed at construction, so handlers see the transition exactly as it
            /// happened.
            /// </summary>
            private readonly JobState oldState;
            private readonly JobState newState;

            public StateChangeEventArgs(JobState oldState, JobState newState)
            {
                this.oldState = oldState;
                this.newState = newState;
            }

            public JobState OldState
            {
                get { return oldState; }
            }

            public JobState NewState
            {
                get { return newState; }
            }
        }
            
        /// <summary>
        /// Backing delegate for StateChangeEvent; raisers copy it to a local before invoking, so a
        /// handler removed concurrently cannot null it mid-call.
        /// </summary>
        private event EventHandler<StateChangeEventArgs> _rStateChangeEvent;

        /// <summary>
        /// Triggers when the job's State changes
        /// </summary>
        public event EventHandler<StateChangeEventArgs> StateChangeEvent
        {
            add { _rStateChangeEvent = (EventHandler<StateChangeEventArgs>) Delegate.Combine(_rStateChangeEvent, value); }
            remove
            {
                _rStateChangeEvent = (EventHandler<StateChangeEventArgs>) Delegate.Remove(_rStateChangeEvent, value);
            }
        }

        /// <summary>
        /// Backing delegate for ProgressEvent, raised through ThrowProgressEvent during
        /// preparation, after each upload attempt and when Prepare or Upload ends.
        /// </summary>
        private event EventHandler<EventArgs> _rProgressEvent;

        /// <summary>
        /// Triggers when the job's Progress changes
        /// </summary>
        public event EventHandler<EventArgs> ProgressEvent
        {
            add { _rProgressEvent = (EventHandler<EventArgs>)Delegate.Combine(_rProgressEvent, value); }
            remove { _rProgressEvent = (EventHandler<EventArgs>)Delegate.Remove(_rProgressEvent, value); }
        }

        #endregion

        #region Members

        /// <summary>
        /// The files that make up a new job.
        /// </summary>
        private string[] filenames;
        /// <summary>
        /// Set by PrepareImpl for new Jobs, or restored from a PersistentJob.
        /// </summary>
        private string sharedRootPath;
        /// <summary>
        /// This gets eventually passed to the Scheduler
        /// </summary>
        private htp3.model.Collection collection;
        /// <summary>
        /// Each job builds its own directory client, used for collection registration and for
        /// fetching upload credentials.
        /// </summary>
        private readonly htp3.scheduler.Htp3Directory slingerDirectory = new Htp3Directory(UrlGenerator.GetHtp3DirectoryUrlPrefix());
        private readonly JobController jobController;
        private readonly StatusForm statusForm;
        /// <summary>
        /// Only read by Progress while the state is Preparing; PrepareImpl updates it once per
        /// file.
        /// </summary>
        private double percentComplete = 0.0;
        /// <summary>
        /// Bytes the directory reports as uploaded in an earlier run; UploadingProgress adds them
        /// to the completed count.
        /// </summary>
        private long previouslyUploaded = 0;
        /// <summary>
        /// Stays null until PrepareImpl adds the collection to the Scheduler; the members that use
        /// it return zero, false or nothing while it is null.
        /// </summary>
        private SchedulerCollection scollection;
        private Receipt receipt;
        private JobState state = JobState.New;
        private bool shouldUpload = false;
        /// <summary>
        /// Set only by the path constructor and never persisted, so a job restored from a .jobml
        /// file never registers again and keeps its saved receipt.
        /// </summary>
        private bool shouldRegister = false;
        /// <summary>
        /// Checked and set by both Prepare and Upload, so one returns early while the other is
        /// running on this job.
        /// </summary>
        private bool isProcessing = false;
        private bool isPrepared = false;
        private bool isDownloaded = false;
        private bool isUploaded = false;
        private bool isAdminLaunched = false;
        private bool isFinished = false;
        /// <summary>
        /// Passed to Scheduler.AddCollection; true for jobs built from local paths.
        /// </summary>
        private bool isReadonly = false;
        private string message;

        #endregion
        
        #region Constructors

        
        /// <summary>
        /// Common base for the three constructors; every other field keeps its initializer value.
        /// </summary>
        private Job(JobController jobController, StatusForm statusForm)
        {
            this.jobController = jobController;
            this.statusForm = statusForm;
        }
        
        /// <summary>
        /// Creates a job from an array of file paths
        /// </summary>
        private Job(string[] paths,
                    JobController jobController,
                    StatusForm statusForm) : this(jobController, statusForm)
        {
            this.filenames = paths;
            shouldUpload = true;
            shouldRegister = true;
            isReadonly = true;
        }
        private Job(Collection collection,
                    JobController jobController,
                    StatusForm statusForm) : this(jobController, statusForm)
        {
            // A collection-only job neither uploads nor registers and is not read-only, so it is
            // treated as a download.
            this.collection = collection;
        }

        /// <summary>
        /// Create a Job from a serialized PersistentJob
        /// </summary>
        private Job(PersistentJob pJob,
                    JobController jobController,
                    StatusForm statusForm) : this(jobController, statusForm)
        {
            sharedRootPath = pJob.SharedRootPath;
            collection = pJob.Collection;
            // A null saved receipt leaves receipt null, so RegistrationId is null and HasExpired
            // stays false.
            if (pJob.Receipt != null)
                receipt = pJob.Receipt;
            shouldUpload = pJob.ShouldUpload;
            isFinished = pJob.IsFinished;
            isReadonly = pJob.IsReadonly;
        }

        #endregion

        public bool IsProcessing
        {
            get { return isProcessing; }
        }

        public bool IsPrepared
        {
            get { return isPrepared; }
        }

        public bool IsUploaded
        {
            get { return isUploaded; }
        }

        public bool ShouldUpload
        {
            get { return shouldUpload; }
        }

        public bool IsFinished
        {
            get { return isFinished; }
            set { isFinished = value; }
        }

        public bool SendLimitReached
        {
            // False until the collection is in the Scheduler.
            get { return scollection != null && scollection.SendLimitReached; }
        }

        public bool IsDownloaded
        {
            get { return isDownloaded; }
        }

        public bool IsAdminLaunched
        {
            get { return isAdminLaunched; }
            set { isAdminLaunched = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public string Name
        {
            // Empty until a collection exists, which for path jobs means until PrepareImpl has
            // run.
            get { return collection == null ? "" : collection.Name; }
        }

        /// <summary>
        /// This is the Id in the DHT which is assigned by the collection
        /// registration.
        /// </summary>
        public byte[] CollectionId
        {
            get { return collection==null? null : collection.Id; }
        }

        public byte[] RegistrationId
        {
            get { return receipt == null ? null : receipt.RegistrationId; }
        }

        public bool HasExpired
        {
            // Without a receipt the job never counts as expired; otherwise the receipt's
            // expiration is compared with local DateTime.Now.
            get { return receipt == null ? false : receipt.Expiration < DateTime.Now; }
        }

        /// <summary>
        /// While the job is in JobState.Error, setting a new State leaves the
        /// state unchanged and reactivates the status form.
        /// </summary>
        public JobState State
        {
            get { return state; }
            set
            {
                // Setting the current value again raises no event.
                if (state == value) return;
                // Once in Error the setter refuses every change and only reactivates the form;
                // Start and Stop assign the field directly and so are the ways out of Error.
                if (state == JobState.Error)
                {
                    statusForm.Reactivate();
                }
                else
                {
                    JobState oldState = state;
                    state = value;
                    // The delegate is copied first so the null check and the invocation use the
                    // same list of handlers.
                    EventHandler<StateChangeEventArgs> rEvent = _rStateChangeEvent;
                    if (rEvent != null) {
                        rEvent(this, new StateChangeEventArgs(oldState, value));
                    }
                }
            }
        }
            
        public double Progress
        {
            get
            {
                double averageCompleted;
                // Preparing uses the per-file figure; otherwise a pending upload reports upload
                // progress, and once UploadImpl clears shouldUpload the same job reports download
                // progress.
                if (state == JobState.Preparing)
                {
                    averageCompleted = percentComplete;
                }
                else if (ShouldUpload)
                {
                    averageCompleted = UploadingProgress();
                }
                else
                {
                    averageCompleted = DownloadingProgress();
                }
                // Clamps to 0–100; for example previouslyUploaded 600 plus 500 bytes marked
                // uploaded of 1000 total gives 110, returned as 100.
                if (averageCompleted < 0) return 0;
                if (averageCompleted > 100) return 100;
                return averageCompleted;
            }
        }

        /// <summary>
        /// Percentage of bytes held locally, summing leaf blocks per file or the file's single
        /// block when it has no children.
        /// </summary>
        private double DownloadingProgress()
        {
            if (scollection == null) return 0;
            long completedSize = 0;
            long totalSize = 0;
            foreach (var file in scollection.Files)
            {
                // A file without child blocks counts as one block of its whole length, present or
                // absent as a unit.
                if (file.Block.Blocks == null || file.Block.Blocks.Length == 0)
                {    
                    if (file.Block.Have)
                        completedSize += file.Block.Length;
                    totalSize += file.Block.Length;
                }
                else
                {
                    foreach (var block in file.Block.Blocks)
                    {
                        // For example blocks of 400 bytes held and 600 bytes missing give 40.
                        if (block.Have)
                            completedSize += block.Length;
                        totalSize += block.Length;
                    }
                }
            }
            // A collection of only empty files reports 0 rather than dividing by zero.
            if (totalSize == 0) return 0;
            return (100.0*completedSize/totalSize);
        }
        
        private double UploadingProgress()
        {
            if (scollection == null) return 0;
            long completedBytes, totalBytes;
            totalBytes = 0;
            // Starting from the server-reported count credits earlier sessions; blocks also marked
            // uploaded now can push the sum past the total, which Progress clamps.
            completedBytes = previouslyUploaded;
            foreach (var block in scollection.LeafBlocks)
            {
                totalBytes += block.Length;
                if (block.IsUploaded)
                    completedBytes += block.Length;
            }
            // Files that are all empty report 0 rather than dividing by zero.
            if (totalBytes == 0) return 0;
            return (100.0*completedBytes/totalBytes);
        }

        public int NumEndpointConnections
        {
            get
            {
                if (scollection == null)
                {
                    return 0;
                } else
                {
                    // Asks the Scheduler's connection manager for connections serving this
                    // collection; the count is the length of that array.
                    EndpointConnection[] endpoints =
                        jobController.Scheduler.ConnectionManager.
                            FindEndpointConnectionsByCollection(scollection);
                    return endpoints.Length;
                }
            }
        }
        
        public bool IsActive
        {
            get
            {
                // Reads through the State property, so the result follows the current state field.
                return State == JobState.New 
                       || State == JobState.Queued 
                       || State == JobState.Preparing
                        || State == JobState.Uploading
                        || State == JobState.Downloading
                        || State == JobState.Hosting;
            }
        }

        #region Persistent Job

        /// <summary>
        /// Represents the persisted files that define the job so that they
        /// can be resumed.
        /// </summary>
        [XmlRoot(ElementName = "job")]
        public class PersistentJob
        {
            /// <summary>
            /// Holds only what a job needs to resume; the XmlElement names below define the element
            /// names inside the .jobml file.
            /// </summary>
            private string sharedRootPath;
            private Collection collection;
            private Receipt receipt;
            private bool shouldUpload;
            private bool isFinished;
            private bool isReadonly;

            [XmlElement(ElementName = "sharedRootPath")]
            public string SharedRootPath
            {
                get { return sharedRootPath; }
                set { sharedRootPath = value; }
            }
            [XmlElement(ElementName = "collection")]
            public Collection Collection
            {
                get { return collection; }
                set { collection = value; }
            }
            [XmlElement(ElementName = "receipt")]
            public Receipt Receipt
            {
                get { return receipt; }
                set { receipt = value; }
            }
            [XmlElement(ElementName = "shouldUpload")]
            public bool ShouldUpload
            {
                get { return shouldUpload; }
                set { shouldUpload = value; }
            }
            [XmlElement(ElementName = "isFinished")]
            public bool IsFinished
            {
                get { return isFinished; }
                set { isFinished = value; }
            }
            [XmlElement(ElementName="isReadonly")]
            public bool IsReadonly
            {
                get { return isReadonly; }
                set { isReadonly = value; }
            }

            /// <summary>
            /// Public parameterless constructor, as System.Xml.Serialization needs to create the
            /// object when reading.
            /// </summary>
            public PersistentJob()
            {
            }
        }

        /// <summary>
        /// Collects the job's information into a PersistentJob so that it may
        /// be saved.
        /// </summary>
        protected PersistentJob GetPersistentJob()
        {
            // Progress, shouldRegister and the prepared, uploaded and downloaded flags are not
            // part of the saved form, so a restored job starts again from New.
            var pJob = new PersistentJob();
            pJob.Collection = collection;
            // Receipt stays null in the saved job when none exists, which the PersistentJob
            // constructor path then skips.
            if(receipt != null)
                pJob.Receipt = receipt;
            pJob.SharedRootPath = sharedRootPath;
            pJob.IsFinished = isFinished;
            pJob.ShouldUpload = shouldUpload;
            pJob.IsReadonly = isReadonly;
            return pJob;
        }
        #endregion
        
        /// <summary>
        /// Stop the Scheduler for this Job
        /// </summary>
        public void Stop()
        {
            // Assigns the field directly, so no StateChangeEvent is raised; UploadImpl checks for
            // Stopped between blocks and ends after the block it is sending.
            state = JobState.Stopped;
            if (scollection != null)
                scollection.Stop();
            Debug.WriteLine(string.Format("{0}: stopped", this));
        }

        /// <summary>
        /// Requeues the job and restarts its collection in the Scheduler.
        /// </summary>
        public void Start()
        {
            // Assigned directly, like Stop, so this also leaves Error without raising
            // StateChangeEvent; saving first records isFinished as false.
            state = JobState.Queued;
            isFinished = false;
            Save();
            // A job never prepared has no collection in the Scheduler yet and is only re-added to
            // the controller.
            if(scollection!=null)
                jobController.Scheduler.RestartCollection(scollection);
            try {
                // Any exception from AddJob is caught and ignored, so Start still completes and
                // logs.
                jobController.AddJob(this);
            } catch { }
            Debug.WriteLine(string.Format("{0}: started", this));
        }

        /// <summary>
        /// Removes the SchedulerCollection from the Scheduler
        /// </summary>
        public void RemoveFromScheduler()
        {
            if (scollection != null)
                jobController.Scheduler.RemoveCollection(scollection);
        }

        private void ThrowProgressEvent()
        {
            // Same copy-then-invoke pattern as the State setter.
            EventHandler<EventArgs> rEvent = _rProgressEvent;
            if (rEvent != null) {
                rEvent(this, new EventArgs());
            }
        }

        #region Prepare
        
        /// <summary>
        /// Takes one object argument it ignores, a shape that fits callback delegates such as
        /// WaitCallback.
        /// </summary>
        public void Prepare(object unused)
        {
            try {
                // Returns at once if Prepare or Upload is already running on this job.
                if (isProcessing)
                    return;
                isProcessing = true;
                PrepareImpl();
                // Only a job still in Preparing is moved to Queued through the setter; an Error
                // written by PrepareImpl is left as it is.
                if (state == JobState.Preparing)
                    State = JobState.Queued;
            } finally {
                // Clears the flag and raises a progress event even when PrepareImpl throws.
                isProcessing = false;
                ThrowProgressEvent();
            }
        }
        
        private void PrepareImpl()
        {
            // Only a complete run sets isPrepared, so a failed preparation is repeated in full on
            // the next Prepare.
            if (isPrepared) return;

            // New jobs from local paths build their collection here; collections from a file or a
            // saved job take the else branch.
            if (collection == null && filenames != null && filenames.Length > 0)
            {
                collection = new Collection();
                collection.Directories = new[] { UrlGenerator.GetHtp3DirectoryUrlPrefix() };
                // Reset sharedRootPath if it's set because we have a new root
                // path given by the set of paths.
                if (filenames.Length == 1)
                {
                    sharedRootPath = Path.GetDirectoryName(filenames[0]);
                    collection.Name = Path.GetFileName(filenames[0]);
                } else
                {
                    sharedRootPath = FileUtility.GetSharedRootPath(filenames);
                    collection.Name = Path.GetFileName(sharedRootPath);
                }
                List<htp3.model.File> files = new List<htp3.model.File>();

                for (int i = 0; i < filenames.Length; i++)
                {
                    string filename = filenames[i];
                    htp3.model.File file = new htp3.model.File();
                    // File paths are stored relative to the root, so a receiver can rebuild the
                    // same layout under its own root folder.
                    file.Path = htp3.util.FileUtility.GetRelativePath(sharedRootPath, filename);
                    file.Block = FileUtility.GenerateBlockData(filename);
                    // Image files also carry block data and a MIME type for a generated thumbnail
                    // file.
                    if (ImageFile.IsImage(filename))
                    {
                        string thumbnailPath = ImageFile.GenerateThumbnailTempFile(filename, 100);
                        file.Thumbnail = FileUtility.GenerateBlockData(thumbnailPath);
                        file.Thumbnail.MimeType = ImageFile.GetImageMimeType(filename);
                    }
                    files.Add(file);
                    // Computed before the file is counted, so four files report 0, 25, 50 and 75;
                    // Prepare ending raises a final progress event.
                    percentComplete = 100.0*i/filenames.Length;
                    ThrowProgressEvent();
                }
                collection.Files = files.ToArray();

            } else
            {
                // A saved root path is kept; otherwise a single file goes straight into the
                // download folder and several files into a subfolder named after the collection.
                if (sharedRootPath == null)
                {
                    if (collection.Files.Length == 1)
                    {
                        sharedRootPath = Global.CompleteDownloadPath;
                    } else
                    {
                        string downloadPath = Path.Combine(Global.CompleteDownloadPath,
                                                           collection.Name);
                        // The name comes from the collection data, so a name like ..\x, or a
                        // rooted one, which Path.Combine returns as is, could resolve outside the
                        // download folder; such jobs go to Error.
                        if (!IsInsideFolder(Global.CompleteDownloadPath, downloadPath))
                        {
                            // Written to the field, bypassing the setter, so no StateChangeEvent
                            // is raised and Prepare leaves the Error in place.
                            state = JobState.Error;
                            message = "Invalid collection name";
                            return;
                        }
                        sharedRootPath = downloadPath;
                    }
                }
            }

            Debug.WriteLine(string.Format("{0}: sharedRootPath=\"{1}\"", ToString(), sharedRootPath));

            // A failure to create the folder is only logged and preparation continues.
            try {
                Directory.CreateDirectory(sharedRootPath);
            } catch(Exception exception) {
                Debug.WriteLine(string.Format("Job: Prepare(): failed creating root folder: {0}", exception.Message));
            }
            
            // Only new path jobs register; the receipt's collection Id and expiration are copied
            // onto the collection before it is scheduled and saved, and Save names its file from
            // that Id.
            if (shouldRegister)
            {
                try {
                    receipt = slingerDirectory.RegisterCollection(collection);
                    if (receipt == null)
                        throw new Exception("Registration of this collection failed");
                    collection.Id = receipt.CollectionId;
                    collection.Expiration = receipt.Expiration;
                    Debug.WriteLine(string.Format("{0}: CollectionId=\"{1}\", RegistrationId=\"{2}\", Expiration=\"{3}\"",
                                                  ToString(),
                                                  ByteEncoding.BytesToBase64(receipt.CollectionId),
                                                  ByteEncoding.BytesToBase64(receipt.RegistrationId),
                                                  receipt.Expiration));
                    // The admin page may be suppressed, but isAdminLaunched is set after every
                    // successful registration either way.
                    if(!Global.SuppressDownloadPageLaunch)
                        LaunchDownloadPage();
                    isAdminLaunched = true;
                } catch(Exception exception) {
                    // A failed registration or a null receipt leaves the job in Error, not added
                    // to the Scheduler and not marked prepared.
                    state = JobState.Error;
                    message = exception.Message;
                    return;
                }
            }

            // Prepare the SchedulerCollection to put in the Scheduler
            try {
                // Any exception from AddCollection is reported with the same "already exists"
                // message.
                scollection = jobController.Scheduler.AddCollection(collection,
                                                                    sharedRootPath,
                                                                    isReadonly);
            } catch {
                state = JobState.Error;
                message = "this collection already exists";
                return;
            }
            
            // The job is saved before isPrepared is set, so a saved file exists for every prepared
            // job that has a collection.
            Save();
            isPrepared = true;
        }

        /// <summary>
        /// Both paths are made absolute with exactly one trailing separator, so base C:\dl matches
        /// C:\dl\x (C:\dl\x\) but not C:\dl2\x (C:\dl2\x\); the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // An empty or null base folder is treated as the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                                  .TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        
        #region Upload

        /// <summary>
        /// Same guard and cleanup pattern as Prepare, reusing the shared isProcessing flag.
        /// </summary>
        public void Upload(object unused)
        {
            try {
                if (isProcessing)
                    return;
                isProcessing = true;
                UploadImpl();
                // Only a job still in Uploading is moved to Queued through the setter; a direct
                // Error write stays in place.
                if(state == JobState.Uploading)
                    State = JobState.Queued;
            } finally {
                isProcessing = false;
                ThrowProgressEvent();
            }
        }
        
        public void UploadImpl()
        {
            // Jobs with nothing to upload are marked uploaded at once so later steps treat the
            // upload as done.
            if (!shouldUpload)
            {
                isUploaded = true;
                return;
            }
            if (isUploaded) return;
            // A stopped job returns without setting isUploaded, so a later Upload starts again.
            if (ShouldStop()) return;
            bool uploadFailed = false;
            StorageCredentials storageCredentials;
            try {
                // Credentials are requested by RegistrationId; any failure puts the job in Error.
                storageCredentials = 
                    slingerDirectory.GetStorageCredentials(RegistrationId);
            } catch(Exception exception) {
                state = JobState.Error;
                message = "Could not get upload credentials";
                Debug.WriteLine(String.Format("Job: UploadImpl(): exception: {0}",
                                              exception.Message));
                return;
            }
            // Files might have been partially uploaded in case user stopped or
            // job was aborted due to error: ask what was already uploaded and
            // add that number to the uploaded bytes
            previouslyUploaded = storageCredentials.BytesUploaded;
            // Each credential names one block id; several local blocks may share that id, so the
            // first one held locally is sent and all of them are marked uploaded.
            foreach (StorageCredential credential in storageCredentials.Credentials) {
                if (ShouldStop()) return;
                ISchedulerBlock[] blocks = scollection.FindBlocksById(credential.BlockId);
                ISchedulerBlock firstHaveBlock = SchedulerBlock.GetFirstHaveBlock(blocks);
                // Blocks with no local copy are skipped without counting as a failure.
                if (firstHaveBlock == null) {
                    continue;
                } 
                // Blocks already marked uploaded in this session are not sent again.
                if (firstHaveBlock.IsUploaded) continue;
                byte[] blockData = firstHaveBlock.Read();
                // Builds a multipart POST to the credential's URL with its signed form fields and
                // the block data as the file part, named by the block id in hex.
                MultipartFileUpload upload = new MultipartFileUpload();
                upload.Uri = new Uri(credential.AwsPostUrl);
                upload.AddFormValue("key", credential.AwsUploadKey);
                upload.AddFormValue("acl", "private");
                upload.AddFormValue("AWSAccessKeyId", credential.AwsAccessKeyId);
                upload.AddFormValue("Policy", credential.AwsPolicy);
                upload.AddFormValue("Signature", credential.AwsSignature);
                upload.AttachFileData(ByteEncoding.BytesToHex(credential.BlockId),
                                     "file",
                                     blockData);
                try {
                    upload.UploadFileEx();
                   foreach (ISchedulerBlock schedulerBlock in blocks) {
                       schedulerBlock.IsUploaded = true;
                   }
                   Debug.WriteLine(string.Format("Job: UploadImpl(): {0} uploaded",
                                                          firstHaveBlock.ToString()));
                } catch(Exception exception) {
                    // A failed block is logged and the loop continues, so one failure does not
                    // stop the rest; only unmarked blocks are sent on the next Upload.
                    uploadFailed = true;
                    Debug.WriteLine(string.Format("Job: UploadImpl(): Exception: {0}",
                                                   exception.Message));
                }
                ThrowProgressEvent();
            }
            // Only a run with no failed block marks the job uploaded and clears shouldUpload,
            // which switches Progress to download figures and is saved so a restore does not
            // upload again.
            if (!uploadFailed)
            {
                isUploaded = true;
                shouldUpload = false;
                Save();
            }
            return;
        }
        #endregion

        private bool ShouldStop()
        {
            // Reads through the State property so a Stop made during an upload is seen between
            // blocks.
            return State == JobState.Stopped;
        }

        /// <summary>
        /// Marks the job as downloaded once every file of the collection is
        /// present.
        /// </summary>
        public void CheckDownloadState()
        {
            // Once set the flag is never cleared; a collection with no files counts as downloaded
            // on the first check.
            if (isDownloaded) return;
            if (scollection == null) return;
            SchedulerFile[] files = scollection.Files;
            foreach (var file in files)
            {
                if (!file.Have)
                    return;
            }
            isDownloaded = true;
        }

        /// <summary>
        /// Opens the admin page of the registered collection.
        /// </summary>
        public void LaunchDownloadPage()
        {
            try {
                // A null URL opens nothing; a Win32Exception from Process.Start is caught and
                // ignored.
                string url = UrlGenerator.GetAdminUrl(RegistrationId, CollectionId);
                if(url != null) Process.Start(url);
            } catch(System.ComponentModel.Win32Exception) {}
        }

        public override string ToString()
        {
            // Shows the Base64 collection Id, which exists only after registration or when the
            // loaded collection carries one.
            if (collection != null && collection.Id != null)
                return String.Format("Job({0})",
                                      ByteEncoding.BytesToBase64(collection.Id));
            return "Job(unknown)";
        }

        /// <summary>
        /// Writes the job to JobsFolder as the hex collection Id plus .jobml, overwriting any
        /// earlier save; write errors are only logged.
        /// </summary>
        public void Save()
        {
            // Jobs without a collection yet, such as path jobs before preparation, have nothing to
            // save.
            if (collection == null) return;
            PersistentJob pJob = GetPersistentJob();
            byte[] pJobBytes = Serializer.SerializeObject(pJob);
            string filename = Path.Combine(Global.JobsFolder,
                                           ByteEncoding.BytesToHex(collection.Id) + ".jobml");
            try {
                System.IO.File.WriteAllBytes(filename, pJobBytes);
                Debug.WriteLine(string.Format("Jobs: Save(): {0}: saved", Path.GetFileName(filename)));
            } catch (Exception exception) {
                Debug.WriteLine(string.Format("Jobs: Save(): {0}: {1}",
                                               Path.GetFileName(filename),
                                               exception.Message));
            }
        }

        public void Delete()
        {
            // Uses the same file name as Save; nothing is done without an Id, and delete errors
            // are only logged.
            if (collection == null || collection.Id == null) return;
            string filename = Path.Combine(Global.JobsFolder,
                                           ByteEncoding.BytesToHex(collection.Id) + ".jobml");
            try {
                System.IO.File.Delete(filename);
            } catch (Exception exception) {
                Debug.WriteLine(string.Format("Jobs: Delete(): {0}: {1}",
                                               Path.GetFileName(filename),
                                               exception.Message));
            }
        }
    }
}
