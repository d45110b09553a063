using UnityEngine;

/// <summary>
/// Runs the tutorial level. The city generator adds it to the level and hands it the scripted
/// objects (the cars with drops, the gates, the generator and the enemy spawn point); the
/// TutorialTriggers it places move the tutorial on, one step after the other, as the players
/// walk through the map.
/// </summary>
public class Tutorial : Singleton<Tutorial>
{
    /// <summary>
    /// The steps of the tutorial, in the order the players meet them.
    /// </summary>
    public enum TutorialState
    {
        Controls,
        Enemies,
        Artillery,
        Cars,
        Gate,
        Generator
    }

    public LevelProp[] tutorialCars;
    public Vector3 tutorialEnemySpawnPoint;
    [Tooltip("Opens on its own when the players reach it")]
    public StreetGate tutorialGate;
    [Tooltip("Keeps the players in the start area until the first steps are done")]
    public StreetGate starterGate;
    public GateGenerator tutorialGenerator;

    public TutorialState state { get; private set; }
    /// <summary>
    /// False until the first trigger is reached.
    /// </summary>
    public bool started { get; private set; }

    private bool enemySeen;

    void Awake()
    {
        // Set at once, so Tutorial.Exists holds while the level is generated.
        instance = this;
        // The city generator leaves the AI override to the tutorial: its enemies are the scripted
        // ones, so the director's threat, spawns and artillery stay off.
        Singleton<Core>.Instance.overrides.enableAI = false;
    }

    /// <summary>
    /// Called by a TutorialTrigger that a player has reached. A step starts only after the step
    /// before it and while no tutorial popup is shown; the steps after Enemies wait until none of
    /// the tutorial enemies are left. Returns true if the step started.
    /// </summary>
    public bool EnterState(TutorialState newState)
    {
        int next = started ? (int)state + 1 : 0;
        if ((int)newState != next)
            return false;

        if (Singleton<TutorialPopups>.Exists && Singleton<TutorialPopups>.Instance.isVisible)
            return false;

        if (newState > TutorialState.Enemies && MasterAI.Instance.activeEnemyCount > 0)
            return false;

        state = newState;
        started = true;
        Debug.Log("Tutorial state: " + state);

        switch (state)
        {
            case TutorialState.Enemies:
                MasterAI.Instance.Tutorial_SpawnEnemies(tutorialEnemySpawnPoint);
                break;
            case TutorialState.Artillery:
                // The players have learned to move and fight: the way out of the start area opens.
                if (starterGate)
                    starterGate.Open();
                break;
        }
        return true;
    }

    /// <summary>
    /// Called by each enemy while it is on screen; the first call is logged.
    /// </summary>
    public void OnEnemyEnteredScreen()
    {
        if (enemySeen)
            return;

        enemySeen = true;
        Debug.Log("Tutorial: enemies on screen");
    }
}
