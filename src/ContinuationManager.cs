using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs an action once its condition turns true, checked every frame, e.g. the handling of a web
/// request once it is done. A hidden object does the checking while anything waits.
/// </summary>
public static class ContinuationManager
{
    class Job
    {
        public Func<bool> completed;
        public Action continueWith;
    }

    class Runner : MonoBehaviour
    {
        void Update()
        {
            ContinuationManager.Update();
        }
    }

    static readonly List<Job> jobs = new List<Job>();
    static Runner runner;

    public static void Add(Func<bool> completed, Action continueWith)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("ContinuationManager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        jobs.Add(new Job { completed = completed, continueWith = continueWith });
    }

    static void Update()
    {
        // Finished jobs leave the list before their action runs, so an action may add new jobs.
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            Job job = jobs[i];
            if (job.completed())
            {
                jobs.RemoveAt(i);
                job.continueWith();
            }
        }
    }
}
