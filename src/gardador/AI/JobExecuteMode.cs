namespace gardador.AI
{
    /// <summary>
    /// How a chained job is handed to its <see cref="AIJobHandler"/> when the job before it finishes.
    /// </summary>
    public enum JobExecuteMode
    {
        /// <summary>
        /// Appended beside the jobs already running (<see cref="AIJobHandler.AddJob"/>).
        /// </summary>
        Additive,
        /// <summary>
        /// Replaces every running job (<see cref="AIJobHandler.AssignJob(AIJob, AIJob, AIJob, bool)"/>).
        /// </summary>
        Exclusive
    }
}
