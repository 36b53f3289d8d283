/*
 * Replaces a mesh's UVs with planar coordinates. Each triangle is rotated so its face normal
 * points along z and scaled by the object's world scale. The x and y of its vertices then become
 * their UVs.
 */
using UnityEngine;

namespace Lanneza
{
public static class Meshes
{
	public static void ConvertUvsToWorld(MeshFilter mf)
	{
		Vector2[] uvs = new Vector2[mf.mesh.vertices.Length];
		int[] tris = mf.mesh.triangles;

		Matrix4x4 rotation = new Matrix4x4();

		Vector3 centerPos;
		centerPos = mf.transform.position;

		// For a mesh or object named Cube, vertices are shifted by world position divided by
		// scale, so the UVs depend on where the cube sits; other meshes use plain local positions.
		if (mf.mesh.name == "Cube" || mf.gameObject.name == "Cube") {
			centerPos.x = centerPos.x / mf.transform.lossyScale.x;
			centerPos.y = centerPos.y / mf.transform.lossyScale.y;
			centerPos.z = centerPos.z / mf.transform.lossyScale.z;
		}
		else {
			centerPos = Vector3.zero;
		}

		for (int i = 0; i < tris.Length; i = i + 3) {
			rotation.SetTRS(
				Vector3.zero,
				Quaternion.LookRotation(
					Vector3.Cross(
						mf.mesh.vertices[tris[i]] - mf.mesh.vertices[tris[i+2]],
						mf.mesh.vertices[tris[i+1]] - mf.mesh.vertices[tris[i+2]]).normalized),
				mf.transform.lossyScale);

			Vector3 p1 = rotation.MultiplyPoint3x4(mf.mesh.vertices[tris[i]] + centerPos);
			Vector3 p2 = rotation.MultiplyPoint3x4(mf.mesh.vertices[tris[i+1]] + centerPos);
			Vector3 p3 = rotation.MultiplyPoint3x4(mf.mesh.vertices[tris[i+2]] + centerPos);

			// A vertex shared by several triangles keeps the UV of the last triangle that uses it.
			uvs[tris[i]] = new Vector2(p1.x, p1.y);
			uvs[tris[i+1]] = new Vector2(p2.x, p2.y);
			uvs[tris[i+2]] = new Vector2(p3.x, p3.y);
		}

		mf.mesh.uv = uvs;
	}
}
}
