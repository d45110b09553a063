/*
 * Holds the enemy, sewer-turret and wall-turret prefabs and fills their tuning fields from
 * spreadsheet worksheets. FetchEnemyData and FetchTurretData pass a worksheet name and a parse
 * callback to spreadsheet.Fetch, which hands back one JSON object per row. Each parser matches a
 * row's Name column to a prefab by case-insensitive name. It then writes every other column into
 * the field of the same name through CoreUtil.SetFieldValue, logging columns and names it cannot
 * place. SpawnXPTokens throws pooled XP tokens from a point and gives each one a value of 1 or 0,
 * depending on collectedXP and the current level's XP cap.
 */
using UnityEngine;

/// <summary>
/// Enemy database data container and pulls the data from a google spreadsheet
/// </summary>

public class EnemyDatabase : ScriptableObject {
    /// <summary>
    /// Google Spreadsheet reference
    /// </summary>
    public Spreadsheet spreadsheet;
    /// <summary>
    /// Name of worksheet we need to pull from
    /// </summary>
    private const string enemyWorksheet = "EnemyValues";
    /// <summary>
    /// Worksheets read by FetchTurretData; a row's Name must equal a prefab's name in the matching
    /// array below, ignoring case.
    /// </summary>
    private const string sewerTurretWorksheet = "SewerTurrets";
    private const string wallTurretWorksheet = "WallTurrets";
    /// <summary>
    /// All enemies, they need their name to be corresponded to the name in the worksheet.
    /// </summary>
	public AIAgent[] enemyPrefabs;
    /// <summary>
    /// Searched in order by GetSewerTurretByName and GetWallTurretByName; if two prefabs share a
    /// name, only the first is ever filled.
    /// </summary>
    public SewerTurret[] sewerTurretPrefabs;
    public WallTurret[] wallTurretPrefabs;

	/// <summary>
	/// Prefab cloned by SpawnXPTokens, though that method reads it from the Core singleton's
	/// enemyDatabase rather than from this instance.
	/// </summary>
	public XPCollectible xpToken;

	public TeleportSpawner teleportSpawner;

	/// <summary>
	/// SpawnXPTokens only compares this count against the level's collectibleXPCap; nothing in this
	/// class changes it.
	/// </summary>
	public int collectedXP = 0;

    /// <summary>
    /// Begin the enemy pull
    /// </summary>
	public void FetchEnemyData()
    {
        Debug.Log("Fetching Enemy Data...");
        // ParseEnemyData receives the worksheet rows as an array of JSON objects, one per row.
        spreadsheet.Fetch(enemyWorksheet, ParseEnemyData);
    }

    public void FetchTurretData()
    {
        Debug.Log("Fetching Turret Data...");
        // The two worksheets are fetched separately, each with its own parser, so neither parser
        // depends on the other having run.
        spreadsheet.Fetch(sewerTurretWorksheet, ParseSewerTurretData);
        spreadsheet.Fetch(wallTurretWorksheet, ParseWallTurretData);
    }

    private void ParseEnemyData(LitJson.JsonData[] list)
    {
        Debug.Log("Enemy Data Received (" + list.Length + ")");
        // The try wraps the whole loop, so an exception in any row stops all later rows, while
        // rows already handled keep the values written to them.
        try
        {
            //Loop through each enemy
            for (int i = 0; i < list.Length; i++)
            {
                //Find the corresponding 'Name' attribute
                if (list[i].Keys.Contains("Name"))
                {
                    //gets the corresponding enemy
                    var enemy = GetEnemyByName((string)list[i]["Name"]);

                    //Make sure this belongs to a real enemy
                    if (null != enemy)
                    {
                        //Fill in the fields with the data
                        foreach (var field in list[i].Keys)
                        {
                            // Name has already been used to find the prefab, so it is not written
                            // as a field.
                            if (field == "Name")
                                continue;

                            // This column is read by nothing here, so it is skipped rather than
                            // logged as a missing field.
                            if (field == "Threat / value")
                                continue;

                            // The && chain tries the targets in order: the agent, its
                            // EnemyController, then the first ShieldDome, Miniboss and
                            // ArtilleryStriker among its children. It stops at the first one that
                            // accepts the field. A column whose name exists on two of these sets
                            // only the earlier one.
                            if (
                                    !CoreUtil.SetFieldValue(enemy, field, list[i][field].ToString()) &&
                                    !CoreUtil.SetFieldValue(enemy.GetComponent<EnemyController>(), field, list[i][field].ToString()) &&
                                    !CoreUtil.SetFieldValue(enemy.GetComponentInChildren<ShieldDome>(), field, list[i][field].ToString()) &&
                                    !CoreUtil.SetFieldValue(enemy.GetComponentInChildren<Miniboss>(), field, list[i][field].ToString()) &&
                                    !CoreUtil.SetFieldValue(enemy.GetComponentInChildren<ArtilleryStriker>(), field, list[i][field].ToString())
                                )
                            {
                                // Reached only when no target accepted the column, which usually
                                // means a misspelt header or a renamed field.
                                Debug.LogError("No field '" + field + "' in '" + enemy.name + "'");
                            }
                        }
                    }
                    else
                    {
                        //Error saying that this entry is not data thats used
                        Debug.LogError("Enemy '" + list[i]["Name"] + "' missing");
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // Only the exception message is logged, and the remaining rows are dropped.
            Debug.LogError("Error: " + e.Message);
        }
    }

    /// <summary>
    /// Works like ParseEnemyData, but writes only to the turret component itself, so every column
    /// must be a field on SewerTurret.
    /// </summary>
    private void ParseSewerTurretData(LitJson.JsonData[] list)
    {
        Debug.Log("Sewer Turret Data Received (" + list.Length + ")");
        try
        {
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].Keys.Contains("Name"))
                {
                    // The cast expects Name to hold a string; any other JSON type throws, and the
                    // catch then ends the whole parse.
                    var turret = GetSewerTurretByName((string)list[i]["Name"]);

                    if (null != turret)
                    {
                        foreach (var field in list[i].Keys)
                        {
                            if (field == "Name")
                                continue;

                            if (field == "Threat / value")
                                continue;

                            if (
                                !CoreUtil.SetFieldValue(turret, field, list[i][field].ToString())
                                )
                            {
                                Debug.LogError("No field '" + field + "' in '" + turret.name + "'");
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Turret '" + list[i]["Name"] + "' missing");
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error: " + e.Message);
        }
    }

    /// <summary>
    /// Same flow as the sewer parser, applied to wallTurretPrefabs.
    /// </summary>
    private void ParseWallTurretData(LitJson.JsonData[] list)
    {
        Debug.Log("Wall Turret Data Received (" + list.Length + ")");
        try
        {
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].Keys.Contains("Name"))
                {
                    var turret = GetWallTurretByName((string)list[i]["Name"]);

                    if (null != turret)
                    {
                        foreach (var field in list[i].Keys)
                        {
                            if (field == "Name")
                                continue;

                            if (field == "Threat / value")
                                continue;

                            if (
                                !CoreUtil.SetFieldValue(turret, field, list[i][field].ToString())
                                )
                            {
                                Debug.LogError("No field '" + field + "' in '" + turret.name + "'");
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Turret '" + list[i]["Name"] + "' missing");
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error: " + e.Message);
        }
    }

    /// <summary>
    /// A linear search that lowercases both names, so "Grunt" matches "grunt". It returns the first
    /// match, or null when there is none, which the parser logs as missing.
    /// </summary>
    private AIAgent GetEnemyByName( string name )
	{
		for( int i = 0; i < enemyPrefabs.Length; i++ )
			if( enemyPrefabs[i].name.ToLower().Equals( name.ToLower( ) ) )
				return enemyPrefabs[i];

		return null;
	}

    private SewerTurret GetSewerTurretByName(string name)
    {
        for (int i = 0; i < sewerTurretPrefabs.Length; i++)
            if (sewerTurretPrefabs[i].name.ToLower().Equals(name.ToLower()))
                return sewerTurretPrefabs[i];

        return null;
    }

    private WallTurret GetWallTurretByName(string name)
    {
        for (int i = 0; i < wallTurretPrefabs.Length; i++)
            if (wallTurretPrefabs[i].name.ToLower().Equals(name.ToLower()))
                return wallTurretPrefabs[i];

        return null;
    }

    /// <summary>
    /// Spawns count tokens at position; a count of zero or less spawns none.
    /// </summary>
    public void SpawnXPTokens( Vector3 position, int count, Color color, bool ignoreXPLimit = false)
	{
		for( int i=0; i<count; i++ )
		{
			var token = Pool.Instantiate<XPCollectible>( Singleton<Core>.Instance.enemyDatabase.xpToken );
			token.transform.position = position;

			// insideUnitSphere gives a random direction with a length of up to 1, so each token's
			// speed ranges from 0 to startSpeed.
			var speedVector = Random.insideUnitSphere * token.startSpeed;

			// Flipping y keeps every token moving upward or level. For example, with startSpeed 4,
			// a sample of (0.3, -0.5, 0.2) gives (1.2, -2, 0.8), which becomes (1.2, 2, 0.8).
			speedVector.y = Mathf.Abs(speedVector.y);

			token.rigidbody.velocity = speedVector;
			token.SetColor(color);

			// ignoreXPLimit always gives a worth of 1. Otherwise the token is worth 1 only while
			// collectedXP is below the cap. At or above the cap the token still spawns but is
			// worth 0. collectedXP does not change inside this loop, so all tokens from one call
			// get the same value.
			if( ignoreXPLimit )
			{
				token.xpValue = 1;
			}
            else if (collectedXP < Session.current.currentLevel.difficultyInfo.collectibleXPCap)
            {
                token.xpValue = 1;
            }
            else
            {
                token.xpValue = 0;
            }
		}
		
	}
}
