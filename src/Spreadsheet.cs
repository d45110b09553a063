using System;
using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// A data spreadsheet behind a web service: the databases fetch their worksheets through it, as
/// rows of JSON objects, or load the same rows from a local JSON file.
/// </summary>
public class Spreadsheet : ScriptableObject
{
    public string webServiceUrl = "";
    public string spreadsheetId = "";
    public string password = "";

    public void Fetch(string worksheetName, Action<JsonData[]> callback)
    {
        GoogleDrive.GetData(webServiceUrl, spreadsheetId, worksheetName, password, callback);
    }

    /// <summary>
    /// index comes back with the rows, so one callback can tell several fetches apart.
    /// </summary>
    public void Fetch(string worksheetName, Action<JsonData[], int> callback, int index)
    {
        GoogleDrive.GetData(webServiceUrl, spreadsheetId, worksheetName, password, callback, index);
    }

    /// <summary>
    /// Reads the rows of a worksheet saved as a JSON array. Returns null when the file cannot be
    /// read or parsed.
    /// </summary>
    public JsonData[] Load(string path)
    {
        try
        {
            return JsonMapper.ToObject<JsonData[]>(File.ReadAllText(path));
        }
        catch (Exception ex)
        {
            Debug.LogError("Spreadsheet.Load('" + path + "'): " + ex.Message);
            return null;
        }
    }
}
