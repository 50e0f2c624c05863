/*
 * Stores a named counter per roosterId in PlayerPrefs and dispatches an event whenever its value
 * changes. The PlayerPrefs key doubles as the event id, "RoosterManager.RoosterUpdated:" followed
 * by the id, so listeners subscribe per rooster.
 */
using Pellabex.Parzival.Event;
using UnityEngine;

namespace Pellabex.Parzival.Rooster
{
  public static class RoosterManager
  {
    private const string EventRoosterUpdatedPrefix = "RoosterManager.RoosterUpdated";

    public static string GetRoosterPlayerPrefKey(string roosterId)
    {
      return string.Format("{0}:{1}", EventRoosterUpdatedPrefix, roosterId);
    }

    public static void UpdateRooster(string roosterId, int count)
    {
      // Writing the same value stores nothing and sends no event.
      if (GetRoosterCount(roosterId) == count)
        return;

      string eventId = GetRoosterPlayerPrefKey(roosterId);

      PlayerPrefs.SetInt(eventId, count);
      PlayerPrefs.Save();

      EventManager.Dispatch(null, eventId, roosterId, count);
    }

    public static void ConsumeRooster(string roosterId)
    {
      int count = GetRoosterCount(roosterId);

      // A count of 0 is not lowered further, so this never takes a zero count negative.
      if (count == 0) return;

      UpdateRooster(roosterId, count - 1);
    }

    public static int GetRoosterCount(string roosterId)
    {
      // A missing key reads as 0.
      return PlayerPrefs.GetInt(string.Format("{0}:{1}", EventRoosterUpdatedPrefix, roosterId));
    }
  }
}
