using System;
using System.Collections.Generic;
using UnityEngine;

namespace gardador.AI
{
    [Serializable]
    /// <summary>
    /// A tool to record logs about when events occured.
    /// </summary>
    public class TimeStamp
    {
        /// <summary>
        /// The hours the log occured at.
        /// </summary>
        public int hours;
        /// <summary>
        /// The minutes the log occured at.
        /// </summary>
        public int minutes;
        /// <summary>
        /// The seconds the log occured at.
        /// </summary>
        public int seconds;
        /// <summary>
        /// The milliseconds the log occured at.
        /// </summary>
        public double milliseconds;
        /// <summary>
        /// Creates a new <see cref="TimeStamp"/> containing information about that exact moment. This accesses the <see cref="DateTime"/>
        /// frame resolution and records the timestamp from when this method was called.
        /// </summary>
        public static TimeStamp Get()
        {
            TimeStamp me = new TimeStamp();
            // Reads local wall-clock time. Get leaves milliseconds at its default of 0.
            var now = DateTime.Now;
            me.hours = now.Hour;
            me.minutes = now.Minute;
            me.seconds = now.Second;
            return me;
        }

    }

    /// <summary>
    /// Modular job for performing AI behaviours as distributed tasks. Should be frame independent, but will record for the Unity editor.
    /// </summary>
    [Serializable]
    public class AIJob
    {
        /// <summary>
        /// The rate at which to execute in seconds.
        /// </summary>
        public float frequency = 0.1f;
        /// <summary>
        /// Debug value to return the current status of the job.
        /// </summary>
        public string debugStatus;
        /// <summary>
        /// How this job is added to the handler when it is chained after another job.
        /// </summary>
        public JobExecuteMode autoExecMode;
        /// <summary>
        /// The next job to run if this task finishes.
        /// </summary>
        public AIJob onSuccessJob;
        /// <summary>
        /// The next job to run if this task fails.
        /// </summary>
        public AIJob onFailedJob;
        /// <summary>
        /// Set of jobs to run if this job succeeds.
        /// </summary>
        internal LinkedList<AIJob> onSuccessJobSet;
        /// <summary>
        /// Set of jobs to run if this job fails.
        /// </summary>
        internal LinkedList<AIJob> onFailJobSet;
        /// <summary>
        /// How long to wait before starting the job.
        /// </summary>
        public float startDelay = 0;
        /// <summary>
        /// How long to wait before carrying out the next job after halting.
        /// </summary>
        private float haltTime = 0;
        /// <summary>
        /// Tracks the last update time so that jobs can execute at independent frame rates that do not rely on the Unity frame.
        /// </summary>
        internal float lastUpdateTime;
        /// <summary>
        /// Delta time in seconds of the current frame.
        /// </summary>
        protected float deltaTime => Time.deltaTime;
        /// <summary>
        /// The controlling entity
        /// </summary>
        public AIJobHandler owner;
        /// <summary>
        /// The AI's transform
        /// </summary>
        public Transform transform => this.owner.transform;
        /// <summary>
        /// Records the execution state of this node.
        /// </summary>
        public AIJobStatus status;
        /// <summary>
        /// The name of the job
        /// </summary>
        public string name;
        /// <summary>
        /// The frame timestamp which this job was executed.
        /// </summary>
        public TimeStamp updateTimeStamp;

        /// <summary>
        /// Internal job initialization handle, Simply wraps the user-defined <see cref="OnStart()"/> method
        /// to do additional initial processing.
        /// </summary>
        protected internal virtual void OnStart()
        {
            // If delay before start is required, such as for waiting for a hunter to be spawned
            if (startDelay > 0)
            {
                // Update counts startDelay down in place. A reused instance therefore starts with
                // a delay of 0 or less and runs at once.
                status = AIJobStatus.Delayed;
            }
            // Otherwise start the job as normal
            else
            {
                this.status = AIJobStatus.Running;
                // Name is overwritten only in the editor, and only when there is no start delay.
                if (Application.isEditor)
                    name = GetType().Name;
            }

            // Set our initial update to some time in the random future so it doesn't update instantly. This would lead to
            // some functions doing double updates at spawn. we add in some randomness to this life so they dont ALL execute
            // on a frame.
            lastUpdateTime = Time.time + UnityEngine.Random.Range(-1f, 1f);
        }

        /// <summary>
        /// Internal job update handle, override to perform the work of the job.
        /// </summary>
        protected internal virtual void OnUpdate()
        {
            
        }

        /// <summary>
        /// Internal process, called once per frame. Calls the declared <see cref="OnUpdate"/> method when it is time.
        /// </summary>
        internal void Update()
        {
            // Halted and Delayed only switch to Running here; OnUpdate first runs on the next
            // call. While Running, OnUpdate runs on every call.
            switch(this.status)
            {
                case AIJobStatus.Halted:
                    haltTime -= Time.deltaTime;
                    if (haltTime <= 0f)
                    {
                        this.status = AIJobStatus.Running;
                    }
                    break;
                case AIJobStatus.Delayed:
                    startDelay -= Time.deltaTime;
                    if (startDelay <= 0f) 
                    {
                        this.status = AIJobStatus.Running;
                    }break;
                case AIJobStatus.Running:
                    updateTimeStamp = TimeStamp.Get();
                    OnUpdate();
                    break;
                // Failure and Success call their handler on every frame until the handler removes
                // the job. The base versions only reassign the same status.
                case AIJobStatus.Failure:
                    OnFailed();
                    break;
                case AIJobStatus.Success:
                    OnSuccess();
                    break;
                // Aborted jobs are left idle until LateUpdate sweeps them.
                case AIJobStatus.Aborted:
                    break;
            }
        }

        /// <summary>
        /// Declares the operation has failed, and begins the handling of that. Subclasses may want to override this
        /// to handle things differently, but not required.
        /// </summary>
        protected virtual void OnFailed() => this.status = AIJobStatus.Failure;

        /// <summary>
        /// Declares operation is a success, do not call directly unless you really want to invoke a job as finished early.
        /// </summary>
        protected virtual void OnSuccess() => this.status = AIJobStatus.Success;

        /// <summary>
        /// Handles the abortion of the process.
        /// </summary>
        protected internal virtual void OnAbort()
        {
        }

        /// <summary>
        /// Custom gizmo drawing method for debugging how a job works.
        /// </summary>
        public virtual void OnDrawGizmos() { }

        /// <summary>
        /// Pauses the job for the given number of seconds.
        /// </summary>
        protected void Halt(float seconds)
        {
            // Overrides any status, Delayed included, keeping whatever startDelay remains. A zero
            // or negative time resumes on the next Update.
            status = AIJobStatus.Halted;
            haltTime = seconds;
        }
    }
}
