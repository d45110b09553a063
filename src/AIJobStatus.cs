/// <summary>
/// The execution state of an <see cref="gardador.AI.AIJob"/>.
/// </summary>
public enum AIJobStatus
{
    /// <summary>
    /// The job is updated every tick.
    /// </summary>
    Running,
    /// <summary>
    /// The job has finished its work; its success job follows.
    /// </summary>
    Success,
    /// <summary>
    /// The job could not finish its work; its failed job follows.
    /// </summary>
    Failure,
    /// <summary>
    /// The job waits out its start delay.
    /// </summary>
    Delayed,
    /// <summary>
    /// The job is paused for its halt time.
    /// </summary>
    Halted,
    /// <summary>
    /// The job was aborted and waits to be swept.
    /// </summary>
    Aborted
}
