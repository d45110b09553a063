using LitJson;

/*
* After Editing The webServiceUrl, spreadsheedId, worksheetName and password variables below.
* Simple call this GoogleDrive.GetData(System.Action<JsonData[]>) to obtain the spreadsheet contents as json object. 
* Optionally you can call GoogleDrive.GetData(string,string,string,string,(JsonData[],int),int) 
* to obtain your spreadsheet can be called also as an indexed function.
*/

public class GoogleDrive
{
    //THE URL OF YOUR WEB SERVICE.
    public string webServiceUrl = "";
    //THE SPREADSHEET ID.
    public string spreadsheetId = "";
    //THE WORKSHEET NAME. THIS IS THE NAME OF THE SPREADSHEET'S SHEET THAT WILL BE RETRIEVED.
    public string worksheetName = "";
    //THE PASSWORD USED TO SECURE YOUR WEBSERVICE. OPTIONAL
    public string password = "";
    //DEBUG MODE FOR THE WEB SERVICE CONNECTION. IT WILL PRINT IN CONSOLE SOME STEPS IN THE PROCESS OF RETRIEVING SPREADSHEET DATA.
    public bool debugMode = false;

    /// <summary>
    /// Receives the parsed row array after a successful reply; it is not called on any error path.
    /// </summary>
    public System.Action<JsonData[]> callback;
    /// <summary>
    /// Used by the indexed path instead of callback; it gets the array plus the index given to
    /// ConnectIndexed, so one handler can tell several requests apart.
    /// </summary>
    public System.Action<JsonData[], int> indexedCallback;

    /// <summary>
    /// Set when a request starts and cleared in every branch of the reply handler; while it is
    /// true, Connect and ConnectIndexed return without doing anything.
    /// </summary>
    private bool updating = false;
    private JsonData[] ssObjects;
    /// <summary>
    /// Holds the latest progress or error text; the error paths pass it to Debug.LogError.
    /// </summary>
    private string currentStatus = "";

    /// <summary>
    /// Each call creates a fresh instance, so every call has its own updating flag and parallel
    /// calls don't block each other; debugMode stays false on these instances.
    /// </summary>
    public static void GetData(string webServiceUrl, string spreadsheedId, string worksheetName, string password, System.Action<JsonData[]> callback)
    {
        GoogleDrive g = new GoogleDrive
        {
            webServiceUrl = webServiceUrl,
            spreadsheetId = spreadsheedId,
            worksheetName = worksheetName,
            password = password,
            callback = callback,
        };
        g.Connect();
    }

    /// <summary>
    /// The index is not used for the request itself; it is only handed back to the callback with
    /// the data.
    /// </summary>
    public static void GetData(string webServiceUrl, string spreadsheedId, string worksheetName, string password, System.Action<JsonData[], int> callback, int index)
    {
        GoogleDrive g = new GoogleDrive
        {
            webServiceUrl = webServiceUrl,
            spreadsheetId = spreadsheedId,
            worksheetName = worksheetName,
            password = password,
            indexedCallback = callback
        };
        g.ConnectIndexed(index);
    }

    //OPEN CONNECTION TO THE WEB SERVICE AND OBTAIN SPREADSHEET CONTENTS AS JSON OBJECT
    public void Connect()
    {
        if (updating)
        {
            return;
        }
        updating = true;
        GetData();
    }

    public void ConnectIndexed(int index)
    {
        if (updating)
        {
            return;
        }
        updating = true;
        GetDataIndexed(index);
    }

    private void GetData()
    {
        // Parameters are joined as plain text, e.g. "?ssid=X&sheet=Y&pass=Z&action=GetData"
        // appended to webServiceUrl.
        string urlQueryFormat = webServiceUrl + "?ssid=" + spreadsheetId + "&sheet=" + worksheetName + "&pass=" + password + "&action=GetData";
        if (debugMode) { UnityEngine.Debug.Log("Connecting to webservice on " + webServiceUrl); }
        UnityEngine.WWW www = new UnityEngine.WWW(urlQueryFormat);
        // The first lambda is the completion check and the second is the handler for the finished
        // request.
        ContinuationManager.Add(
            () => {
                return www.isDone;
            },
            () => {
                if (string.IsNullOrEmpty(www.error))
                {
                    string data = www.text;
                    currentStatus = "Connection stablished, parsing data...";
                    // The service reports a wrong password as a reply whose raw text is the JSON
                    // string "Incorrect Password.", not as an HTTP error, so the text is compared,
                    // quotes included, before parsing.
                    if (data == "\"Incorrect Password.\"")
                    {
                        currentStatus = "Connection error: Incorrect Password.";
                        UnityEngine.Debug.LogError(currentStatus);
                        updating = false;
                        return;
                    }
                    try
                    {
                        // Expects a top-level JSON array; any exception from the parser lands in
                        // the catch below.
                        ssObjects = JsonMapper.ToObject<JsonData[]>(data);
                    }
                    catch
                    {
                        currentStatus = "Data error: could not parse retrieved data as json.";
                        UnityEngine.Debug.LogError(currentStatus);
                        updating = false;
                        return;
                    }
                    currentStatus = "Data Successfully Retrieved!";
                    // updating is cleared before the callback runs, so the callback may start a
                    // new request on this instance.
                    updating = false;
                    callback(ssObjects);
                }
                else
                {
                    currentStatus = "Connection error: " + www.error;
                    UnityEngine.Debug.LogError(currentStatus);
                    updating = false;
                }
            }
        );
    }

    /// <summary>
    /// Same flow as GetData; only the final call differs, passing the index along to
    /// indexedCallback.
    /// </summary>
    private void GetDataIndexed(int index)
    {
        string urlQueryFormat = webServiceUrl + "?ssid=" + spreadsheetId + "&sheet=" + worksheetName + "&pass=" + password + "&action=GetData";
        if (debugMode) { UnityEngine.Debug.Log("Connecting to webservice on " + webServiceUrl); }
        UnityEngine.WWW www = new UnityEngine.WWW(urlQueryFormat);
        ContinuationManager.Add(
            () => {
                return www.isDone;
            },
            () => {
                if (string.IsNullOrEmpty(www.error))
                {
                    string data = www.text;
                    currentStatus = "Connection stablished, parsing data...";
                    if (data == "\"Incorrect Password.\"")
                    {
                        currentStatus = "Connection error: Incorrect Password.";
                        UnityEngine.Debug.LogError(currentStatus);
                        updating = false;
                        return;
                    }
                    try
                    {
                        ssObjects = JsonMapper.ToObject<JsonData[]>(data);
                    }
                    catch
                    {
                        currentStatus = "Data error: could not parse retrieved data as json.";
                        UnityEngine.Debug.LogError(currentStatus);
                        updating = false;
                        return;
                    }
                    currentStatus = "Data Successfully Retrieved!";
                    updating = false;
                    indexedCallback(ssObjects, index);
                }
                else
                {
                    currentStatus = "Connection error: " + www.error;
                    UnityEngine.Debug.LogError(currentStatus);
                    updating = false;
                }
            }
        );
    }
}
