/*
 * An empty class with no members, fields or behaviour.
 */
using UnityEngine;

namespace Outpost
{
    public class CutsceneLoader
    {
        
    }
}
