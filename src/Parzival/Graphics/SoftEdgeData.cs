/*
 * A ScriptableObject asset that stores an array of integer lists named hardEdgeVertices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
	public class SoftEdgeData : ScriptableObject
	{
		public List<int>[] hardEdgeVertices;
	}
}
