/*
 * Builds one textured quad mesh from a sprite and hands it to a mesh filter and renderer, so a
 * sprite can be drawn as an ordinary mesh.
 */
using UnityEngine;

public static class YMeshUtilities
{
	// A quad the sprite's size in world units (times scale), pivoted like the sprite, showing the sprite's part of its texture.
	public static void GetAndApplyMeshFromSprite(Sprite s, float scale, MeshRenderer mr, MeshFilter mf)
	{
		if (s == null) {
			ArborDebug.LogError("[YMeshUtilities.GetAndApplyMeshFromSprite] No sprite given.");
			return;
		}

		float ppu = s.pixelsPerUnit;
		// The pivot is in pixels from the rect's bottom-left: a 100-pixel-wide sprite with pivot x
		// 50, 100 ppu and scale 2 spans x from -1 to 1.
		float x0 = -s.pivot.x / ppu * scale, x1 = (s.rect.width - s.pivot.x) / ppu * scale;
		float y0 = -s.pivot.y / ppu * scale, y1 = (s.rect.height - s.pivot.y) / ppu * scale;

		// Dividing by the whole texture size turns the sprite's atlas rect into 0..1 UVs.
		float tex_w = s.texture != null ? s.texture.width : s.rect.width;
		float tex_h = s.texture != null ? s.texture.height : s.rect.height;
		Rect r = s.textureRect;

		Mesh mesh = new Mesh();
		mesh.name = s.name + "_quad";
		mesh.vertices = new Vector3[] { new Vector3(x0, y0, 0), new Vector3(x1, y0, 0), new Vector3(x0, y1, 0), new Vector3(x1, y1, 0) };
		mesh.uv = new Vector2[] {
			new Vector2(r.x / tex_w, r.y / tex_h), new Vector2((r.x + r.width) / tex_w, r.y / tex_h),
			new Vector2(r.x / tex_w, (r.y + r.height) / tex_h), new Vector2((r.x + r.width) / tex_w, (r.y + r.height) / tex_h)
		};
		// The 0-2-1 and 2-3-1 winding makes the quad's front face a camera looking down +z.
		mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();

		mf.mesh = mesh;
		// Renderer.material gives this renderer its own material instance, so the shared material
		// keeps its texture.
		mr.material.mainTexture = s.texture;
	}
}
