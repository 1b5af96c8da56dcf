/*
 * Builds the vertex data for batched sprite quads and owns the meshes and renderer that draw one
 * batch. SpriteBatchMeshData keeps five parallel lists: AddQuad appends four vertices and six
 * indices per sprite, and ClearMeshData empties them before the next fill. SpriteBatchInfo adds a
 * MeshFilter and a MeshRenderer to the given object and creates two dynamic meshes, showing MeshA
 * first. It also sets up the material from an enemy config and reserves list capacity for
 * NumSprites quads.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteBatchMeshData
{
	public List<Vector3> verts = new List<Vector3>();
	public List<Vector4> uv0 = new List<Vector4>();
	public List<Vector4> uv1 = new List<Vector4>();
	public List<Color> colors = new List<Color>();
	public List<int> indices = new List<int>();

	/// <summary>
	/// Capacity is sized at four vertices and six indices per quad, so 128 sprites reserves 512
	/// vertex slots and 768 index slots. A List throws if its capacity is set below its current
	/// Count, so call this while the lists are empty or small.
	/// </summary>
	public void SetMeshDataCapacity( int maxSprites )
	{
		verts.Capacity = maxSprites * 4;
		uv0.Capacity = maxSprites * 4;
		uv1.Capacity = maxSprites * 4;
		colors.Capacity = maxSprites * 4;
		indices.Capacity = maxSprites * 6;
	}
	
	public void ClearMeshData()
	{
		verts.Clear();
		uv0.Clear();
		uv1.Clear();
		colors.Clear();
		indices.Clear();
	}
	
	/// <summary>
	/// Corners are expected in the order p00, p10, p11, p01. The xy of uv0 gives each corner its
	/// 0..1 texture coordinate in that same order, and zw carry the distance pair. uv1 repeats
	/// position, rotation and white strength on all four vertices so a shader gets per-sprite
	/// values at every vertex.
	/// </summary>
	public void AddQuad( Vector3 p00, Vector3 p10, Vector3 p11, Vector3 p01, SpriteBatchParameters customParameters )
	{
		// The base index is the vertex count before this quad is added. With 8 vertices already
		// present, the quad uses vertices 8..11 and triangles (8,9,10) and (8,10,11).
		int indiceCounter = verts.Count;
		verts.Add( p00);
		verts.Add( p10);
		verts.Add( p11);
		verts.Add( p01);
		uv0.Add(new Vector4(0,0,customParameters._MinDist,customParameters._MaxDist));
		uv0.Add(new Vector4(1,0,customParameters._MinDist,customParameters._MaxDist));
		uv0.Add(new Vector4(1,1,customParameters._MinDist,customParameters._MaxDist));
		uv0.Add(new Vector4(0,1,customParameters._MinDist,customParameters._MaxDist));
		uv1.Add(new Vector4(customParameters._QuadPosition.x,customParameters._QuadPosition.y,customParameters._ZRotation,customParameters._WhiteStrength));
		uv1.Add(new Vector4(customParameters._QuadPosition.x,customParameters._QuadPosition.y,customParameters._ZRotation,customParameters._WhiteStrength));
		uv1.Add(new Vector4(customParameters._QuadPosition.x,customParameters._QuadPosition.y,customParameters._ZRotation,customParameters._WhiteStrength));
		uv1.Add(new Vector4(customParameters._QuadPosition.x,customParameters._QuadPosition.y,customParameters._ZRotation,customParameters._WhiteStrength));
		colors.Add( customParameters._Color);
		colors.Add( customParameters._Color);
		colors.Add( customParameters._Color);
		colors.Add( customParameters._Color);
		indices.Add( indiceCounter);
		indices.Add( indiceCounter + 1);
		indices.Add( indiceCounter + 2);
		indices.Add( indiceCounter);
		indices.Add( indiceCounter + 2);
		indices.Add( indiceCounter + 3);
	}
}

public class SpriteBatchInfo
{
	public MeshFilter BatchMeshFilter;
	public MeshRenderer BatchMeshRenderer;
	/// <summary>
	/// Two dynamic meshes, with useMeshA recording which one the filter shows; the constructor
	/// starts on MeshA.
	/// </summary>
	public Mesh MeshA;
	public Mesh MeshB;

	public int NumSprites = 128; // Number of sprites batched into one mesh, for one draw call
	public List<enemy> BatchList = new List<enemy>();
	public SpriteBatchMeshData BatchMeshData = new SpriteBatchMeshData();
	public float SpriteScale = 1;

	public bool useMeshA = true;

	public SpriteBatchInfo(int numSprites, GameObject obj, Material material, EnemyConfig enemyconfig)
	{
		NumSprites = numSprites;
		// setup capacity
		BatchMeshData.SetMeshDataCapacity( NumSprites );
		// add in the components this thing needs
		BatchMeshFilter = obj.AddComponent<MeshFilter>();
		//setup our meshes
		MeshA = new Mesh();
		MeshA.MarkDynamic();
		MeshB = new Mesh();
		MeshB.MarkDynamic();
		//setup our initial mesh filter mesh
		useMeshA = true;
		BatchMeshFilter.mesh = MeshA;
		//setup the renderer for this object
		BatchMeshRenderer = obj.AddComponent<MeshRenderer>();
		// Reading .material after assigning it gives this renderer its own material instance, so
		// the keyword and colours set below apply only to this batch.
		BatchMeshRenderer.material = material;
		BatchMeshRenderer.material.EnableKeyword( "SPRITE_BATCH" );
		
		// A map colour is applied only when its alpha is zero or more, so a negative alpha in the
		// config leaves the material's existing colour.
		if (enemyconfig.colour_1.a >= 0)
			BatchMeshRenderer.material.SetColor("_RedMap", enemyconfig.colour_1);
		if (enemyconfig.colour_2.a >= 0)
			BatchMeshRenderer.material.SetColor("_GreenMap", enemyconfig.colour_2);
		if (enemyconfig.colour_3.a >= 0)
			BatchMeshRenderer.material.SetColor("_BlueMap", enemyconfig.colour_3);
		// get the default sprite scale from the size of the sprite
		SpriteScale = material.mainTexture.width/100f;
	}
}
