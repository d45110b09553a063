using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

namespace gardador.AI
{
    /// <summary>
    /// Instantiate to break apart the complex `for`, `while` and `if` loops required to run heavier AI, into more modular chunks that don't bog down
    /// the Unity scheduler.
    /// </summary>
    public class AIJobHandler : MonoBehaviour
    {
        /// <summary>
        /// Job queue
        /// </summary>
        public LinkedList<AIJob> activeJobs { get; private set; }
        /// <summary>
        /// The number of jobs currently on the AI's queue.
        /// </summary>
        public int jobCount => activeJobs.Count;
        /// <summary>
        /// Debug value of the currently running job in order of execution.
        /// </summary>
        public List<AIJob> currentJobs;
        /// <summary>
        /// Current job node.
        /// </summary>
        private LinkedListNode<AIJob> jobNode;

        private void Awake()
        {
        }

        private void Start()
        {
        }

        /// <summary>
        /// Provided this instantiated instance is <see cref="enabled"/>, handles the execution of
        /// event jobs and their consumption.
        /// </summary>
        protected virtual void Update()
        {
            // Created lazily because Awake does not create it.
            if (activeJobs == null)
                activeJobs = new LinkedList<AIJob>();

            // Reset every frame. AbortAll sets it so the rest of this frame's jobs and the
            // LateUpdate sweep are skipped.
            stopExecutingJobsForRestOfFrame = false;

            if (activeJobs.Count > 0)
            {
                int nodeIndex = 0;
                jobNode = activeJobs.First;

                // currentJobs is kept only in the editor and stays null in builds.
                if (Application.isEditor)
                {
                    if(currentJobs == null)
                        currentJobs = new List<AIJob>();
                    else
                        currentJobs.Clear();
                }

                // For every node in the job list/queue
                while (jobNode != null)
                {
                    // This means the job was aborted!
                    if (_wasAborted)
                    {
                        jobNode = null;
                        // The flag is consumed: it is cleared as the loop exits.
                        _wasAborted = false;
                        return;
                    }

                    // Run the nodes execution tick handle
                    jobNode.Value.Update();

                    // A job's Update can call back into this handler. AbortAll walks the shared
                    // jobNode field to null, hence the null check.
                    if (Application.isEditor && jobNode != null && jobNode.Value != null)
                        currentJobs.Add(jobNode.Value);

                    // Must return before touching jobNode.Value, which may be null after AbortAll.
                    if (stopExecutingJobsForRestOfFrame)
                        return;

                    // Stamped after every tick, whatever the status.
                    jobNode.Value.lastUpdateTime = Time.time;

                    if (stopExecutingJobsForRestOfFrame)
                        return;

                    switch (jobNode.Value.status)
                    {
                        case AIJobStatus.Success:
                        {
                            // Direct, non-iterative job invocation
                            if (jobNode.Value.onSuccessJob != null)
                            {
                                // The successor's own autoExecMode decides. Both AddJob and
                                // AssignJob reject a successor of the same type as a job still
                                // listed, so the finished job is removed first.
                                if (jobNode.List == activeJobs)
                                    activeJobs.Remove(jobNode);
                                switch (jobNode.Value.onSuccessJob.autoExecMode)
                                {
                                    case JobExecuteMode.Additive:
                                        AddJob(jobNode.Value.onSuccessJob);
                                        break;
                                    case JobExecuteMode.Exclusive:
                                        AssignJob(jobNode.Value.onSuccessJob);
                                        break;
                                }
                            }
                            else if (jobNode.Value.onSuccessJobSet != null)
                            {
                                // Iterative job invocation; whos invocation prohibits the processing of this rule currently due to an exclusive reassignment of the job
                                // set to the conditional chain set.
                                activeJobs = jobNode.Value.onSuccessJobSet;
                                return;
                            }

                            // After an Exclusive hand-off the list was cleared, so the node no
                            // longer belongs to it. Remove then throws InvalidOperationException,
                            // which the catch absorbs.
                            try
                            {
                                // Otherwise remove the node
                                activeJobs.Remove(jobNode);
                            }
                            catch { }
                        }
                            break;
                        case AIJobStatus.Failure:
                        {
                            // Direct, non-iterative job invocation
                            if (jobNode.Value.onFailedJob != null)
                            {
                                if (jobNode.List == activeJobs)
                                    activeJobs.Remove(jobNode);
                                switch (jobNode.Value.onFailedJob.autoExecMode)
                                {
                                    case JobExecuteMode.Additive:
                                        AddJob(jobNode.Value.onFailedJob);
                                        break;
                                    case JobExecuteMode.Exclusive:
                                        AssignJob(jobNode.Value.onFailedJob);
                                        break;
                                }
                            }
                            else if (jobNode.Value.onFailJobSet != null)
                            {
                                // Iterative job invocation; whos invocation prohibits the processing of this rule currently due to an exclusive reassignment of the job
                                // set to the conditional chain set.
                                activeJobs = jobNode.Value.onFailJobSet;
                                return;
                            }


                            try
                            {
                                // Otherwise remove the node
                                activeJobs.Remove(jobNode);
                            }
                            catch { }
                        }
                            break;
                    }

                    nodeIndex++;
                    // A removed node's Next is null, so the loop ends after the first finished
                    // job. Later jobs are not ticked this frame.
                    jobNode = jobNode.Next;
                }
            }
        }

        /// <summary>
        /// Marks the abortion of the current job.
        /// </summary>
        private bool _wasAborted;

        /// <summary>
        /// Streamline of last part of <see cref="Update"/>, calling in the L=LateUpdate phase of engine frame.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (activeJobs == null)
                return;
            if (clearJobs == true)
            {
                activeJobs.Clear();
                return;
            }
            // After AbortAll the list is already empty.
            if (stopExecutingJobsForRestOfFrame == true)
                return;

            // Knock off any non-events that failed or succeeded.
            jobNode = activeJobs.First;
            while (jobNode != null)
            {
                // Next is read before Remove, because Remove clears the node's links.
                var nextNode = jobNode.Next;
                if (jobNode.Value.status == AIJobStatus.Success ||
                    jobNode.Value.status == AIJobStatus.Failure ||
                    jobNode.Value.status == AIJobStatus.Aborted)
                {
                    activeJobs.Remove(jobNode);
                }

                jobNode = nextNode;
            }

        }

        /// <summary>
        /// Appends the given <see cref="AIJob"/> into the <see cref="activeJobs"/> queue and begins execution.
        /// </summary>
        /// <param name="job">The <see cref="AIJob"/> to append.</param>
        /// <param name="onSuccess">What event to execute when/if"/> the event succeeds.</param>
        /// <param name="onFail">What event to execute if <see cref="onSuccess"/> fails.</param>
        /// <param name="overrideSameType">Should we make sure we do not add a concurrent instance if one already exists,
        /// or that there must be one unique type of each job running.</param>
        public void AssignJob(AIJob job, AIJob onSuccess = null, AIJob onFail = null, bool overrideSameType = false)
        {
            if (job == null)
                return;

            if (activeJobs == null)
                activeJobs = new LinkedList<AIJob>();

            // The type check runs before Clear, so it sees the jobs about to be removed. When it
            // rejects a job, the onSuccess and onFail arguments are not applied either.
            if (HasActiveJob(job.GetType()) && !overrideSameType)
                return;

            job.owner = this;
            if (onSuccess != null)
            {
                job.onSuccessJob = onSuccess;
            }
            if (onFail != null)
            {
                job.onFailedJob = onFail;
            }

            // Remove old jobs, running their abortion handlers as AbortAll does
            foreach (AIJob oldJob in activeJobs)
                oldJob.OnAbort();
            activeJobs.Clear();
            activeJobs.AddLast(job);
            // Start job gets to update on next frame, makes sure for example that jobs are asynchronous and compartmentalized
            job.OnStart();
        }

        /// <summary>
        /// Appends the given <see cref="AIJob"/> into the <see cref="activeJobs"/> queue and begins execution.
        /// </summary>
        /// <param name="job">The <see cref="AIJob"/> to append.</param>
        /// <param name="onSuccess">What event to execute when/if"/> the event succeeds.</param>
        /// <param name="onFail">What event to execute if <see cref="onSuccess"/> fails if <see cref="onSuccess"/> was <c>null</c>.</param>
        /// <param name="allowMultipleInstances">Whether or not to allow multiple concurrent jobs of the same <see cref="System.Type"/></param>
        public void AddJob(AIJob job, AIJob onSuccess = null, AIJob onFail = null, bool allowMultipleInstances = false)
        {
            if (job == null)
                return;

            if (activeJobs == null)
                activeJobs = new LinkedList<AIJob>();

            // The type check is exact, so subclasses of an active job's type are still accepted.
            if(allowMultipleInstances==false && HasActiveJob(job.GetType()))
                return;

            job.owner = this;
            if (onSuccess != null)
            {
                job.onSuccessJob = onSuccess;
            }

            if (onFail != null)
            {
                job.onFailedJob = onFail;
            }

            // Append
            activeJobs.AddLast(job);
            job.lastUpdateTime = Time.time + UnityEngine.Random.Range(-0.1f, 0.1f);
            // Start job gets to update on next frame, makes sure for example that jobs are asynchronous and compartmentalized
            job.OnStart();
        }

        /// <summary>
        /// Appends the given <see cref="AIJob"/> into the <see cref="activeJobs"/> queue and begins execution, with a set of onSuccess/onFail jobs to append.
        /// </summary>
        /// <param name="job">The <see cref="AIJob"/> to append.</param>
        /// <param name="onSuccess">What event to execute when/if"/> the event succeeds. Set the the exclusive job list if <see cref="onSuccess.Count"/> &lt; 0</param>
        /// <param name="onFail">What event to execute if <see cref="onSuccess"/> fails if <see cref="onSuccess"/> was <c>null</c></param>
        public void AssignJob(AIJob job, LinkedList<AIJob> onSuccess, LinkedList<AIJob> onFail)
        {
            // Unlike the other AssignJob, this overload appends without clearing and without a
            // same-type check.
            if (job == null)
                return;

            if (activeJobs == null)
                activeJobs = new LinkedList<AIJob>();


            job.owner = this;

            if (onSuccess != null)
            {
                job.onSuccessJobSet = onSuccess;
            }

            if (onFail != null)
            {
                job.onFailJobSet = onFail;
            }

            // Append
            activeJobs.AddLast(job);
            job.lastUpdateTime = Time.time + UnityEngine.Random.Range(-0.1f, 0.1f);
            // Start job gets to update on next frame, makes sure for example that jobs are asynchronous and compartmentalized
            job.OnStart();
        }

        /// <summary>
        /// Invokes abortion action for any job that match the given type exactly.
        /// </summary>
        /// <param name="jobType">Job type to abort.</param>
        /// <returns>Whether any jobs were aborted or not.</returns>
        public bool AbortJobsOfType(Type jobType)
        {
            bool aborted = false;
            int abortionCount = 0;
            // Requires activeJobs to exist; it is created by Update, AddJob or AssignJob. Only
            // exact type matches are aborted.
            LinkedListNode<AIJob> node = activeJobs.First;
            while (node != null)
            {
                var nextNode = node.Next;
                if (node.Value.GetType() == jobType)
                {
                    node.Value.OnAbort();
                    activeJobs.Remove(node);
                    aborted = true;
                    abortionCount++;
                }
                node = nextNode;
            }

            return aborted;
        }

        /// <summary>
        /// Completely erase all jobs.
        /// </summary>
        public void AbortAll()
        {
            if (activeJobs == null)
            {
                activeJobs = new LinkedList<AIJob>();
                return;
            }
            // Run all abortion handlers
            jobNode = activeJobs.First;
            // Uses the shared jobNode field and leaves it null. Update checks for this.
            while (jobNode != null)
            {
                jobNode.Value.OnAbort();
                jobNode = jobNode.Next;
            }

            activeJobs.Clear();
            stopExecutingJobsForRestOfFrame = true;
        }

        protected bool stopExecutingJobsForRestOfFrame;
        private bool clearJobs;

        /// <summary>
        /// Check whether we currently contain a job of the given type, iterating through the <see cref="activeJobs"/>.
        /// </summary>
        /// <returns>True if it contains a job of this type, otherwise false.</returns>
        public bool HasActiveJob(Type jobType)
        {
            // Exact type match only. Requires activeJobs to exist.
            for (LinkedListNode<AIJob> node = activeJobs.First; node != null; node = node.Next)
            {
                if (node.Value.GetType() == jobType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Performs like "AND"s, in other words previous event needs to finished before the next one happens.
        /// This is the chosen implementation since we dont actually need a branch selector, more like a chain of events that consume
        /// the previous event.
        /// </summary>
        public static AIJob ChainJobs(params AIJob[] jobs)
        {
            // Only success links are set. ChainJobs(a, b, c) links a to b to c and returns a. An
            // empty array throws at jobs[0].
            for (int i = 0; i < jobs.Length - 1; i++)
            {
                jobs[i].onSuccessJob = jobs[i + 1];
            }

            return jobs[0];
        }

        /// <summary>
        /// Simple organization of jobs to deliver them as a job that does not contain a success or fail criteria.
        /// </summary>
        public static JobBundle BundleJobs(params AIJob[] jobs)
        {
            return new JobBundle()
            {
                jobs = jobs
            };
        }

        /// <summary>
        /// Bundling operator to prepare several jobs for chaining, since the <see cref="AIJobHandler"/> has an
        /// exclusive queue (works like an assignment constraint/fused head-to-head exchange).
        /// </summary>
        public class JobBundle : AIJob
        {
            public AIJob[] jobs;

            protected internal override void OnUpdate()
            {
                // Runs on the first Running tick. AddJob skips a type already active, so a second
                // job of the same type in the bundle is dropped.
                for (int i = 0; i < jobs.Length; i++)
                {
                    owner.AddJob(jobs[i]);
                }

                // The bundle succeeds in the same tick it hands its jobs over.
                status = AIJobStatus.Success;

                base.OnUpdate();
            }
        }

        private void OnDrawGizmos()
        {
            
        }
    }
}
