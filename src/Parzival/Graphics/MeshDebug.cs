/*
 * Exposes inspector toggles for back faces, normals, tangents and soft normals, plus a length, on
 * an edit-mode component that has no methods.
 */
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
	[ExecuteInEditMode]
	public class MeshDebug : MonoBehaviour
	{
		[SerializeField]
		private bool drawBackFacing;
		[SerializeField]
		private bool drawNormals;
		[SerializeField]
		private bool drawTangents;
		[SerializeField]
		private bool drawSoftNormals;

		[SerializeField]
		private float length = 0.1f;
	}
}
