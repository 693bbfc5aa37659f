/*
 * Gathers every blend shape on the character's skinned meshes into a table keyed by shape name,
 * and finds the head and eye bones through Head markers. It then gives subclasses a per-frame hook
 * and an eased weight setter. Awake builds the table and bone references through Init before any
 * Update runs, and Update only forwards to the virtual OnUpdate. Each table entry records a
 * position in skinnedMeshRenderers plus a shape slot, so SetBlendShapeValue can reach the right
 * renderer from a name alone.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Value type: a copy read from the dictionary must be stored back for a changed blendValue to
/// stick.
/// </summary>
public struct BlendShape
{
    public string blendName;
    public int meshIndex;
    public int blendIndex;
    public float blendValue;
}

public class FaceLive : MonoBehaviour
{

    public List<SkinnedMeshRenderer> skinnedMeshRenderers; // 角色上所有的网格

    public Dictionary<string, BlendShape> blendShapes; // 义 blendShape 合集，保存所有会用到的BlendShape Name

    public Transform headTransform;

    public Transform leftEyeTransform;

    public Transform rightEyeTransform;

    // Use this for initialization
    void Awake()
    {
        Init();
    }
    
    void Update()
    {
        OnUpdate();
    }

    public virtual void OnUpdate()
    {

    }

    void Init()
    {
        blendShapes = new Dictionary<string, BlendShape>();
        skinnedMeshRenderers = new List<SkinnedMeshRenderer>();
        GetAllBlendShapes(transform.gameObject);
        // When several markers carry the same Mark, the one found last in the array wins.
        var heads = GetComponentsInChildren<Head>();
        for (int i=0;i<heads.Length;++i)
        {
            if(heads[i].mark==Head.Mark.Head)
            {
                Debug.Log("已经找到头部骨骼");
                headTransform = heads[i].transform;
            }else if(heads[i].mark==Head.Mark.LeftEye)
            {
                Debug.Log("已经找到左眼骨骼");
                leftEyeTransform= heads[i].transform;
            }else if (heads[i].mark == Head.Mark.RightEye)
            {
                Debug.Log("已经找到右眼骨骼");
                rightEyeTransform = heads[i].transform;
            }
        }
    }

    /// <summary>
    /// 获取角色身上所有的网格
    /// </summary>
    /// <param name="go"></param>
    public void GetAllBlendShapes(GameObject go)
    {
        blendShapes.Clear();
        skinnedMeshRenderers.Clear();

        var smrs = go.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int i = 0; i < smrs.Length; ++i)
        {
            Mesh mesh = smrs[i].sharedMesh;
            // Renderers without blend shapes are left out, so meshIndex counts only renderers that
            // have shapes: with renderer A (no shapes) and then B, B gets index 0.
            if (mesh.blendShapeCount > 0)
            {
                skinnedMeshRenderers.Add(smrs[i]);
                //使用的时候大概就是这样操作    
                for (int j = 0; j < mesh.blendShapeCount; j++)
                {
                    BlendShape curBlendShape = new BlendShape();
                    var n = mesh.GetBlendShapeName(j);
                    // Keeps the text after the first dot, so "face.JawOpen" becomes "JawOpen";
                    // with no dot IndexOf gives -1 and Substring(0) keeps the whole name.
                    var index = n.IndexOf(".");
                    curBlendShape.blendName = n.Substring(index + 1);
                    // meshIndex is the renderer's position in skinnedMeshRenderers, added just above.
                    curBlendShape.meshIndex = skinnedMeshRenderers.Count - 1;
                    curBlendShape.blendIndex = j;
                    curBlendShape.blendValue = smrs[i].GetBlendShapeWeight(j);
                    // A name already taken by an earlier mesh is ignored, so only the first mesh
                    // carrying that name is driven by it.
                    if (!blendShapes.ContainsKey(curBlendShape.blendName))
                        blendShapes.Add(curBlendShape.blendName, curBlendShape);
                }
            }
        }
    }

    /// <summary>
    /// 设置 BlendShap 值
    /// </summary>
    /// <param name="blendShapeName"></param>
    /// <param name="value"></param>
    public void SetBlendShapeValue(string blendShapeName, float value)
    {
        if (!blendShapes.ContainsKey(blendShapeName))
            return;
        BlendShape blendShape = blendShapes[blendShapeName];
        SkinnedMeshRenderer skin = skinnedMeshRenderers[blendShape.meshIndex];
        float val = skin.GetBlendShapeWeight(blendShape.blendIndex);
        // Moves 30% of the way toward the target on each call instead of jumping: from 0 toward
        // 100 the weight goes 30, 51, 65.7 over three frames. The target itself is not clamped.
        val = Mathf.Lerp(val, value, 0.3f);
        skin.SetBlendShapeWeight(blendShape.blendIndex, val);

    }
}
