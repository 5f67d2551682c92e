using System;
using System.Collections.Generic;
using System.Threading;
using htp3.scheduler;

namespace slinger.Controller
{
    /// <summary>
    /// Holds the active jobs and the Scheduler, and moves each job through its states: Preparing,
    /// Uploading while it should upload, then Downloading until it is downloaded and Hosting until
    /// its send limit is reached; Expired when its registration has expired. A job that is no longer
    /// active is let go; Job.Start adds it again.
    /// </summary>
    public class JobController
    {
        private const int Interval = 500;

        private readonly List<Job> jobs = new List<Job>();
        private readonly Scheduler scheduler;

        public JobController()
        {
            scheduler = new Scheduler(Global.IncomingPort);
            scheduler.ShareRatio = Global.ShareRatio;
            scheduler.Start();
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public Scheduler Scheduler
        {
            get { return scheduler; }
        }

        public void AddJob(Job job)
        {
            lock (jobs)
            {
                if (jobs.Contains(job))
                    throw new Exception("The job is already added");
                jobs.Add(job);
            }
        }

        private void Run()
        {
            while (true)
            {
                Job[] current;
                lock (jobs)
                    current = jobs.ToArray();
                foreach (Job job in current)
                    Step(job);
                Thread.Sleep(Interval);
            }
        }

        private void Step(Job job)
        {
            if (job.IsProcessing) return;
            if (!job.IsActive)
            {
                lock (jobs)
                    jobs.Remove(job);
                return;
            }
            if (job.IsFinished)
            {
                job.State = Job.JobState.Stopped;
                return;
            }
            if (!job.IsPrepared)
            {
                // A job already Preparing has its Prepare queued.
                if (job.State != Job.JobState.Preparing)
                {
                    job.State = Job.JobState.Preparing;
                    ThreadPool.QueueUserWorkItem(job.Prepare);
                }
                return;
            }
            if (job.HasExpired)
            {
                job.State = Job.JobState.Expired;
                return;
            }
            if (job.ShouldUpload)
            {
                if (job.State != Job.JobState.Uploading)
                {
                    job.State = Job.JobState.Uploading;
                    ThreadPool.QueueUserWorkItem(job.Upload);
                }
                return;
            }
            job.CheckDownloadState();
            if (!job.IsDownloaded)
            {
                job.State = Job.JobState.Downloading;
                return;
            }
            job.State = Job.JobState.Hosting;
            if (job.SendLimitReached)
            {
                job.IsFinished = true;
                job.Message = "Share ratio reached";
                job.Save();
                job.State = Job.JobState.Stopped;
                job.Stop();
            }
        }
    }
}
