/*
 * Named wall-clock timers for diagnostics: StartTimer records a start time, StopTimer logs the
 * elapsed seconds and queues that line, and Recap logs all queued lines together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DiagTimer
{
    static Dictionary<string, TimerThread> timers = new Dictionary<string, TimerThread>();

    public static void StartTimer(string name)
    {
        // Starting a name that is already running restarts it from now.
        if (timers.ContainsKey(name))
        {
            timers.Remove(name);
        }

        timers.Add(name, new TimerThread(name));
    }

    public static void StopTimer(string name)
    {
        // Stopping an unknown or already stopped name does nothing.
        if (timers.ContainsKey(name))
        {
            finishedReports.Enqueue(timers[name].Finish());
            timers.Remove(name);
        }
    }

    static Queue<string> finishedReports = new Queue<string>();
    public static void Recap()
    {
        string result = "Diag Timer Recap:\n--------\n";
        // Draining the queue means each report appears in only one recap.
        while (finishedReports.Count > 0)
        {
            result += finishedReports.Dequeue() + "\n";
        }

        Debug.Log(result);

    }

    /// <summary>
    /// Holds a name and start time; no thread is started.
    /// </summary>
    class TimerThread
    {
        public string name;
        public DateTime t0;

        public TimerThread(string name)
        {
            this.name = name;
            this.t0 = DateTime.Now;
        }

        public string Finish()
        {
            string result = name + " finished in " + (DateTime.Now - t0).TotalSeconds;
            Debug.Log(result);
            return result;
        }
    }
}
