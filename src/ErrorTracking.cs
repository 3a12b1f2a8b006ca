using System.IO;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One captured log entry; it is serializable so JsonUtility can write it inside ErrorInstance.
/// </summary>
[System.Serializable]
public class ErrorHolder
{
    public string StackTrace;
    public string Condition;
    public LogType TypeOfError;
    


    public ErrorHolder(string stackTrace, string condition, LogType type)
    {
        StackTrace = stackTrace;
        Condition = condition;
        TypeOfError = type;
   }
}

/// <summary>
/// List of error logs, saved as JSON in the app's persistent data folder.
/// </summary>
[System.Serializable]
public class ErrorInstance
{
    /// <summary>
    /// Data for exceptions
    /// </summary>
    public List<ErrorHolder> Errors = new List<ErrorHolder>();
    /// <summary>
    /// File of where the data is stored
    /// </summary>
    private const string SAVE_FILE_NAME = "ErrorInstance.json";
    /// <summary>
	/// The save file path attached to this device.
	/// </summary>
	private string SavePath
    {
        get
        {
            {
                return Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);
            }
        }
    }
    /// <summary>
    /// Gets the latest exception
    /// </summary>
    /// <returns></returns>
    public ErrorHolder GetLatestError()
    {
        // Returns null when nothing has been logged yet.
        if(Errors.Count>0)
        {
            return Errors[Errors.Count - 1];
        }
        return null;
    }
    /// <summary>
	/// Gets an exception for a specific index
	/// </summary>
	/// <param name="index">index of exception to return</param>
	/// <returns></returns>
	public ErrorHolder GetErrorForIndex(int index)
    {
        // Only the upper bound is checked, so an index from 0 to Count - 1 is in range.
        if (Errors.Count - 1 >= index)
        {
            return Errors[index];
        }
        return null;
    }
    /// <summary>
	/// Add exception to list
	/// </summary>
	/// <param name="error">exception to add</param>
	public void AddErrorLog(ErrorHolder error)
    {
        Errors.Add(error);
    }

    public bool SaveState()
    {
        try
        {
            // Pretty-printed JSON; the whole file is replaced on every save.
            string data = JsonUtility.ToJson(this,true);
            File.WriteAllText(SavePath, data);
            Debug.LogFormat("Saved state to {0}", SavePath);
            return true;
        }
        catch (System.Exception e)
        {
            // Any error is logged and reported as false instead of being thrown.
            Debug.Log(e.Message);
            return false;
        }
    }

    public bool LoadState()
    {
        try
        {
            // A missing file returns false and leaves the current list as it is.
            if (!File.Exists(SavePath))
            {
                Debug.LogFormat("{0} data file doesn't exist: {1}", SAVE_FILE_NAME, SavePath);
                return false;
                }
            // The saved list overwrites the fields of this object in place.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(SavePath), this);
            return true;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
            return false;
        }
    }

}
