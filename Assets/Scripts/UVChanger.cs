/*
 * Controls how the two eye renderers sample a video texture, switching through material scale and
 * offset between full-frame mono mapping and top/bottom stereo halves. It can also mirror mesh UV
 * coordinates vertically or horizontally. Material changes and mesh UV flips act independently of
 * each other.
 */
using UnityEngine;

public class UVChanger : Manager<UVChanger> {
    // this class will set the UV Coordinates of a mesh


    static UVChanger uvChanger;
    public bool IsFlipped=false;

    public MeshFilter[] TargetUVs;
    public MeshRenderer LeftEye;
    public MeshRenderer RightEye;

    /// <summary>
    /// Resets both eye materials to sample the whole texture, the same state MonoUV sets.
    /// </summary>
    public override void InitializeOnAwake() {
        //Initialize the Material that was changed by the StereoUV and MonoUV
        LeftEye.material.mainTextureScale = Vector2.one;
        LeftEye.material.mainTextureOffset = Vector2.zero;
        RightEye.material.mainTextureScale = Vector2.one;
        RightEye.material.mainTextureOffset = Vector2.zero;

        
    }

    public static void FlipUV(MeshFilter meshFilter)
    {
        if (meshFilter != null )
        {
            // mesh.uv returns a copy, so the mirrored array must be assigned back; each v becomes
            // 1 - v, turning 0.25 into 0.75.
            Vector2[] uvs = meshFilter.mesh.uv;
            for (int i = 0; i < uvs.Length; i++)
            {
                uvs[i] = new Vector2(uvs[i].x, 1 - uvs[i].y);
            }
            meshFilter.mesh.uv = uvs;
        }
        else
        {
            Debug.LogError("Can't flip UV's because parameter is null");
        }
    }
    public static void FlipUVX(MeshFilter meshFilter)
    {
        if (meshFilter != null)
        {
            Vector2[] uvs = meshFilter.mesh.uv;
            for (int i = 0; i < uvs.Length; i++)
            {
                // Mirrors horizontally: each u becomes 1 - u.
                uvs[i] = new Vector2(1 - uvs[i].x, uvs[i].y);
            }
            meshFilter.mesh.uv = uvs;
        }
        else
        {
            Debug.LogError("Can't flip UV's because parameter is null");
        }
    }

    public void FlipUV()
    {
        if (TargetUVs != null)
        {
            int length = TargetUVs.Length;
            for (int j = 0; j < length; j++)
            {
                MeshFilter meshFilter = TargetUVs[j];
                if (meshFilter == null) continue;
                
                Vector2[] uvs = meshFilter.mesh.uv;
                for (int i = 0; i < uvs.Length; i++)
                {
                    uvs[i] = new Vector2(uvs[i].x, 1 - uvs[i].y);
                }
                meshFilter.mesh.uv = uvs;
            }


            // Toggled once per call, not per mesh, so two calls restore both the original mapping
            // and the flag.
            IsFlipped = !IsFlipped;
        }
        else
        {
            Debug.LogError("Can't flip UV's because TargetUVs is null");
        }
    }

    /// <summary>
    /// Make this scene stereo
    /// </summary>
    public void StereoUV()
    {
        // Each eye samples half the texture height: the left eye covers v from 0.5 to 1, the right
        // eye v from 0 to 0.5.
        LeftEye.material.mainTextureScale = new Vector2(1, 0.5f);
        LeftEye.material.mainTextureOffset = new Vector2(0, 0.5f);
        RightEye.material.mainTextureScale = new Vector2(1, 0.5f);
        RightEye.material.mainTextureOffset = new Vector2(0, 0.0f);
    }

    /// <summary>
    /// Make this scene mono
    /// </summary>
    public void MonoUV()
    {
        LeftEye.material.mainTextureScale = new Vector2(1, 1);
        LeftEye.material.mainTextureOffset = new Vector2(0, 0);
        RightEye.material.mainTextureScale = new Vector2(1, 1);
        RightEye.material.mainTextureOffset = new Vector2(0, 0);
    }
}
