/*
 * Wraps PlayerPrefs JSON storage and plain file I/O. Objects go into PlayerPrefs as JsonUtility
 * JSON, and reads return the type's default or null when the key is missing or blank. The file
 * helpers build paths under the project or persistent data folders and turn I/O exceptions into
 * logged errors with false or empty results.
 */
using System;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Pellabex.Parzival.Persistence
{
  public static class PersistenceManager
  {
    public static bool SetObject(string key, object obj)
    {
      // obj must not be null, since GetType is called on it. IsSerializable reflects the
      // [Serializable] attribute; types without it are refused and nothing is written.
      if (!obj.GetType().IsSerializable)
      {
        Debug.LogWarning(string.Format("[PersistenceManager.SaveObject] object with key {0} is not serializable", key));
        return false;
      }

      PlayerPrefs.SetString(key, JsonUtility.ToJson(obj));
      // Save writes PlayerPrefs to disk now instead of waiting for the application to quit.
      PlayerPrefs.Save();

      return true;
    }

    public static T GetObject<T>(string key)
    {
      if (!PlayerPrefs.HasKey(key)) return default(T);

      string data = PlayerPrefs.GetString(key, string.Empty);

      return !string.IsNullOrWhiteSpace(data) ? JsonUtility.FromJson<T>(data) : default(T);
    }

    public static object GetObject(string key, Type type)
    {
      if (!PlayerPrefs.HasKey(key)) return null;

      string data = PlayerPrefs.GetString(key, string.Empty);

      return !string.IsNullOrWhiteSpace(data) ? JsonUtility.FromJson(data, type) : null;
    }

    public static string GetProjectFileUri(string filePath)
    {
      return string.Format("file://{0}/{1}", Application.dataPath, filePath);
    }

    public static string GetSystemFileUri(string filePath)
    {
      // Unlike GetProjectFileUri, this returns a plain path with no scheme, which the File methods
      // below accept.
      return string.Format("{0}/{1}", Application.persistentDataPath, filePath);
    }

    public static bool SaveTextToFile(string filePath, string content)
    {
      try
      {
        string directoryPath = Path.GetDirectoryName(filePath);

        // A bare file name has no directory part, so creation is skipped and the file goes to the
        // working directory.
        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
          Directory.CreateDirectory(directoryPath);

        File.WriteAllText(filePath, content);

        return true;
      }
      catch (Exception e)
      {
        Debug.LogError(string.Format("[PersistenceManager.SaveTextToFile] exception {0}", e.Message));
        return false;
      }
    }

    public static string ReadTextFromFile(string filePath)
    {
      try
      {
        return File.ReadAllText(filePath);
      }
      catch (Exception e)
      {
        Debug.LogError(string.Format("[PersistenceManager.ReadTextFromFile] exception {0}", e.Message));
        // Failure returns an empty string, which callers cannot tell apart from an empty file.
        return string.Empty;
      }
    }
  }
}
