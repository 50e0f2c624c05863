/*
 * A MonoBehaviour that declares no members of its own.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class MatchmakingView : MonoBehaviour
    {
    }
}
