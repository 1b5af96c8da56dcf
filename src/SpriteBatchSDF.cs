/*
 * Draws enemy sprites as one mesh per batch type. Start builds a SpriteBatchInfo for each config,
 * keyed by sprite_batch_name. During a frame, enemies register through AddToBatch, at most once
 * between clears. UpdateMeshes then either re-enables the enemies' own sprite renderers or writes
 * one quad per enemy into the batch mesh, and it clears the lists unless the game is paused. The
 * static calls all go through Instance, which is set in Start, so Start must run before them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using UnityEngine.UI;

public class SpriteBatchSDF : MonoBehaviour
{
    /// <summary>
    /// The three inspector lists are parallel: entry i of each list describes the same batch.
    /// </summary>
    public List<EnemyConfig> SpriteBatchEnemyConfigList;
    public List<int> SpriteBatchSizeList;
    public List<Material> SpriteBatchMaterialList;

    // currently enabled Batches 
    Dictionary <string, SpriteBatchInfo> SpriteBatches = new Dictionary<string, SpriteBatchInfo>();

    /// <summary>
    /// Holds the frame of the last update that cleared the lists; AddToBatch compares against it to
    /// refuse a second add before the next clear.
    /// </summary>
    private int LastUpdatedFrame;

    List<MeshFilter> MeshFilterList = new List<MeshFilter>();

    /// <summary>
    /// Holds the same batches as the dictionary, in config order, for the index loops in
    /// UpdateMeshesInternal.
    /// </summary>
    List<SpriteBatchInfo> QuickRefSpriteBatchInfoList = new List<SpriteBatchInfo>();

    bool BatchesEnabled = true;

    static SpriteBatchSDF Instance;

    void Start()
    {
        Instance = this;

        // validate input lengths
        if(SpriteBatchEnemyConfigList.Count != SpriteBatchSizeList.Count || SpriteBatchSizeList.Count != SpriteBatchMaterialList.Count)
        {
            // A length mismatch is only logged, and the loop below still runs over the config
            // list's count.
            Debug.LogError("RB: Sprite Batch Data has different lengths!  This is a problem for creating batches!  Check the input!");
        }

        for (int i=0; i<SpriteBatchEnemyConfigList.Count; ++i)
        {
            // need a valid name from here on, no spaces allowed
            string RenormalizedString = string.Format("SpriteBatch{0}", Regex.Replace(SpriteBatchEnemyConfigList[i].sprite_batch_name, @"\s+", string.Empty));
            GameObject newBatchObject = new GameObject(RenormalizedString);
            // sprite batch go is the parent
            newBatchObject.transform.parent = this.gameObject.transform;
            // set up the layering for these sprites.  they will be on the enemies layer
            newBatchObject.layer = LayerMask.NameToLayer("Enemy");;

            SpriteBatchInfo newBatch = new SpriteBatchInfo(SpriteBatchSizeList[i], newBatchObject, SpriteBatchMaterialList[i], SpriteBatchEnemyConfigList[i]);

            // The key is the raw name with any spaces, matching the lookup in
            // GetAssociatedSpriteBatch; a second config with the same name makes Dictionary.Add
            // throw.
            SpriteBatches.Add(SpriteBatchEnemyConfigList[i].sprite_batch_name, newBatch);

            QuickRefSpriteBatchInfoList.Add(newBatch);
        }
    }

    void UpdateMeshesInternal()
    {
        // we aren't using batching so just re-enable all the renderers for all the enemy parts
        if(!BatchesEnabled)
        {
            for (int i = 0; i < QuickRefSpriteBatchInfoList.Count; ++i)
            {
                SpriteBatchInfo currentBatchInfo = QuickRefSpriteBatchInfoList[i];
                // The batch mesh is hidden so the sprites are not drawn twice.
                currentBatchInfo.BatchMeshRenderer.enabled = false;

                for (int j = 0; j < currentBatchInfo.BatchList.Count; ++j)
                {

                    currentBatchInfo.BatchList[j].body_sprite_renderer.enabled = true;
                }                
            }
        }
        else // we are using batching - create a mesh for each batch type
        {
            for (int i = 0; i < QuickRefSpriteBatchInfoList.Count; ++i)
            {
                SpriteBatchInfo currentBatchInfo = QuickRefSpriteBatchInfoList[i];
                // The mesh data is cleared first so the mesh holds only the enemies registered
                // since the last clear.
                currentBatchInfo.BatchMeshData.ClearMeshData();

                MeshFilter quickRefMeshFilter = currentBatchInfo.BatchMeshFilter;

                for (int j = 0; j < currentBatchInfo.BatchList.Count; ++j)
                {
                    // disable the part renderer
                    currentBatchInfo.BatchList[j].body_sprite_renderer.enabled = false;

                    // add a quad
                    SpriteBatchParameters Params; 
                    // The enemy's sdf_setter fills the per-quad parameters from the transform of
                    // its sprite renderer.
                    currentBatchInfo.BatchList[j].sdf_setter.BuildSpriteBatchParameters(currentBatchInfo.BatchList[j].body_sprite_renderer.transform, out Params);
                    // For example, a SpriteScale of 2 and a _QuadScale of (1.5, 1) put the corners
                    // at x ±1.5 and y ±1.
                    float halfWidth = 0.5f * currentBatchInfo.SpriteScale;

                    // Corners are listed bottom-left, bottom-right, top-right, top-left, centred
                    // on the origin.
                    Vector3 zeroToThreeCornerLocal = new Vector3(-halfWidth * Params._QuadScale.x, -halfWidth * Params._QuadScale.y, 0.0f);
                    Vector3 oneToThreeCornerLocal = new Vector3( halfWidth * Params._QuadScale.x, -halfWidth * Params._QuadScale.y, 0.0f);
                    Vector3 twoToThreeCornerLocal = new Vector3( halfWidth * Params._QuadScale.x,  halfWidth * Params._QuadScale.y, 0.0f);
                    Vector3 threeToThreeCornerLocal = new Vector3(-halfWidth * Params._QuadScale.x, halfWidth * Params._QuadScale.y, 0.0f);

                    currentBatchInfo.BatchMeshData.AddQuad(zeroToThreeCornerLocal, oneToThreeCornerLocal, twoToThreeCornerLocal, threeToThreeCornerLocal, Params);
                }

                // An empty batch only has its renderer turned off, and its mesh is left as it was.
                if (currentBatchInfo.BatchList.Count > 0)
                {
                    currentBatchInfo.BatchMeshRenderer.enabled = true;
                    // Each drawing update switches between MeshA and MeshB and rebuilds the chosen
                    // one from scratch.
                    quickRefMeshFilter.mesh = currentBatchInfo.useMeshA ? currentBatchInfo.MeshA : currentBatchInfo.MeshB;
                    currentBatchInfo.useMeshA = !currentBatchInfo.useMeshA;
                    quickRefMeshFilter.mesh.Clear();
                    quickRefMeshFilter.mesh.SetVertices(currentBatchInfo.BatchMeshData.verts);
                    quickRefMeshFilter.mesh.SetUVs(0, currentBatchInfo.BatchMeshData.uv0);
                    quickRefMeshFilter.mesh.SetUVs(1, currentBatchInfo.BatchMeshData.uv1);
                    quickRefMeshFilter.mesh.SetColors(currentBatchInfo.BatchMeshData.colors);
                    quickRefMeshFilter.mesh.SetIndices(currentBatchInfo.BatchMeshData.indices.ToArray(), MeshTopology.Triangles, 0);
                    // Passing false keeps the mesh data readable after the upload.
                    quickRefMeshFilter.mesh.UploadMeshData(false);
                }
                else
                {
                    currentBatchInfo.BatchMeshRenderer.enabled = false;
                }
                
            }
        }


        // don't clear if the game is paused
        if (Time.timeScale > 0.0f)
        {
            for (int i = 0; i < QuickRefSpriteBatchInfoList.Count; ++i)
            {
                SpriteBatchInfo currentBatchInfo = QuickRefSpriteBatchInfoList[i];
                // While paused, the lists and LastUpdatedFrame are kept. For example, if the lists
                // were last cleared at frame 100 and an enemy was added at frame 101, then at
                // frame 102 the check 101 > 100 refuses the re-add, so the same set is redrawn.
                currentBatchInfo.BatchList.Clear();
            }

            LastUpdatedFrame = Time.frameCount;
        }

    }

    // static interface functions
    public static void UpdateMeshes()
    {
        Instance.UpdateMeshesInternal();
    }

    public static SpriteBatchInfo GetAssociatedSpriteBatch(EnemyConfig config)
    {
        SpriteBatchInfo NewBatchInfo = null;
        // Returns null when no batch has this config's sprite_batch_name.
        if (Instance.SpriteBatches.TryGetValue(config.sprite_batch_name, out NewBatchInfo))
        {
            return NewBatchInfo;
        }
        else
        {
            return null;
        }
    }

    public static void AddToBatch(enemy _enemy, SpriteBatchInfo batchInfo)
    {
        // this enemy has already been added to the batch for this frame, we're done
        if(_enemy.frame_added_to_batch_renderer > Instance.LastUpdatedFrame)
        {
            return;
        }

        // The frame is stamped even when batchInfo is null, so a later call in the same frame also
        // returns early.
        _enemy.frame_added_to_batch_renderer = Time.frameCount;

        if(batchInfo != null)
        {
            batchInfo.BatchList.Add(_enemy);
        }
    }

    public void OnPauseClicked()
    {
        // Switches timeScale between 0 and 1; any value other than 0 goes to 0.
        if(Time.timeScale == 0.0f)
        {
            Time.timeScale = 1.0f;
        }
        else
        {
            Time.timeScale = 0.0f;
        }
    }

    public void OnToggleStreamsClicked(Image buttonImage)
    {
        BatchesEnabled = !BatchesEnabled;

        // The button shows green while batching is on and red while it is off.
        buttonImage.color = BatchesEnabled ? Color.green : Color.red;
    }
}
