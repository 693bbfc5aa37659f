/*
 * Receives JSON commands as strings and decodes each with JsonUtility into one of the small
 * message classes, whose isMy flag picks the user's side (myRole) or the peer's side (myFriend).
 * GameManager, reached through Instance, loads a character from an asset bundle under the chosen
 * parent, sets its layers and adds MyFaceLive or FriendFaceLive. It also sets viewport, depth,
 * colour and position on the camera under each parent. It keeps the two face-data strings that
 * those components read every frame, and sends the user's serialized animation out through an
 * Android activity field or a native plugin call.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// 消息数据对象
/// </summary>
public class Role
{
    public string name;
    public bool isMy = false;
}

public class IsMy
{
    public bool isMy = false;
}

/// <summary>
/// x and y serve as the viewport position in SetMyWindowPosition and as the viewport size in
/// SetMyWindowSize.
/// </summary>
public class Win
{
    public float x;
    public float y;
    public bool isMy = false;
}

public class WinColor
{
    public float r;
    public float g;
    public float b;
    public bool isMy = false;
}

public class CameraPosition
{
    public float x;
    public float y;
    public float z;
    public bool isMy = false;
}

public class FaceData
{
    public string data;
    public bool isMy = false;
}
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// "__Internal" binds to a native function linked into the player itself; it is used whenever
    /// the platform is not Android.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void SendFriendFaceData(string stringValue);

    private AndroidJavaObject activity = null;

    public GameObject myRole = null;

    public GameObject myFriend = null;

    private MyFaceLive myFaceLive = null;

    private FriendFaceLive friendFaceLive = null;

    /// <summary>
    /// Assigned in Awake; the face components read their face data through it each frame.
    /// </summary>
    public static GameManager Instance { get; private set; }

    private bool isAndroid = false;

    // 本地保存的人脸数据
    public string myFaceData = string.Empty;

    // 对方的人脸数据
    public string friendFaceData = string.Empty;

    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Unity's native messaging (UnitySendMessage) finds its receiver by GameObject name, so a
        // native sender must target this fixed name.
        name = "WelvoniaMananger";

        if (Application.platform == RuntimePlatform.Android)
        {
            isAndroid = true;
            // Fetches the running Android activity through UnityPlayer.currentActivity;
            // GetFaceAnimatorData later writes into one of its fields.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        }
    }

    #region  场景相关

    /// <summary>
    /// 加载自己角色
    /// </summary>
    /// <param name="roleJosn"></param>
    private void LoadMyCharacter(string roleJosn)
    {
        var role = JsonUtility.FromJson<Role>(roleJosn);
        // The old character is removed before the download starts, so that side shows no character
        // until loading finishes.
        DeleteCurrentRole(role.isMy);
        StartCoroutine(LoadRole("file://" + role.name + ".unity3d", role.isMy));
    }

    private void SetMyWindowFront(string isMyJosn)
    {
        Camera camera = myRole.GetComponentInChildren<Camera>();
        Camera camera2 = myFriend.GetComponentInChildren<Camera>();
        IsMy isMy = JsonUtility.FromJson<IsMy>(isMyJosn);
        // The camera of the side named by isMy gets depth 0 and draws over the other camera, which
        // gets -1.
        if (isMy.isMy)
        {
            camera.depth = 0;
            camera2.depth = -1;
        }
        else
        {
            camera.depth = -1;
            camera2.depth = 0;
        }
    }

    private void SetMyWindowPosition(string winPoisitionJosn)
    {
        Camera myCamera;
        var winPosition = JsonUtility.FromJson<Win>(winPoisitionJosn);
        if (winPosition.isMy)
        {
            myCamera = myRole.GetComponentInChildren<Camera>();
        }
        else
        {
            myCamera = myFriend.GetComponentInChildren<Camera>();
        }

        // Camera.rect is a struct in normalized viewport units (0 to 1), so it is copied, changed
        // and assigned back; the size is left as it was.
        Rect rect = myCamera.rect;
        rect.position = new Vector2(winPosition.x, winPosition.y);
        myCamera.rect = rect;
    }

    private void SetMyWindowSize(string winSizeJosn)
    {
        Camera myCamera;
        var winSize = JsonUtility.FromJson<Win>(winSizeJosn);
        if (winSize.isMy)
        {
            myCamera = myRole.GetComponentInChildren<Camera>();
        }
        else
        {
            myCamera = myFriend.GetComponentInChildren<Camera>();
        }

        Rect rect = myCamera.rect;
        rect.size = new Vector2(winSize.x, winSize.y);
        myCamera.rect = rect;
    }

    private void SetMyWindowBackColor(string winColorJosn)
    {
        Camera myCamera;
        var winColor = JsonUtility.FromJson<WinColor>(winColorJosn);
        if (winColor.isMy)
        {
            myCamera = myRole.GetComponentInChildren<Camera>();
        }
        else
        {
            myCamera = myFriend.GetComponentInChildren<Camera>();
        }

        myCamera.backgroundColor = new Color(winColor.r, winColor.g, winColor.b);

    }

    /// <summary>
    /// Swaps only the viewport rect and depth between the two cameras; their positions and
    /// background colours stay where they are.
    /// </summary>
    private void SwapWindow()
    {
        Camera cameraR = myRole.GetComponentInChildren<Camera>();
        Camera cameraF = myFriend.GetComponentInChildren<Camera>();

        Rect temporaryRect = cameraR.rect;
        float temporaryDepth = cameraR.depth;

        cameraR.rect = cameraF.rect;
        cameraR.depth = cameraF.depth;

        cameraF.rect = temporaryRect;
        cameraF.depth = temporaryDepth;

    }


    private void SetCameraPosition(string cameraPositionJosn)
    {
        Camera camera;
        var cameraPosition = JsonUtility.FromJson<CameraPosition>(cameraPositionJosn);
        if (cameraPosition.isMy)
        {
            camera = myRole.GetComponentInChildren<Camera>();
        }
        else
        {
            camera = myFriend.GetComponentInChildren<Camera>();
        }

        camera.transform.localPosition = new Vector3(cameraPosition.x, cameraPosition.y, cameraPosition.z);
    }
    #endregion

    #region 人脸动画相关

    public void CloseMouthCheck()
    {
        // Unity's bool test on myFaceLive is false until LoadRole has added the component. The
        // data check matters because calibration parses myFaceData directly.
        if (myFaceLive && myFaceData != string.Empty)
        {
            myFaceLive.CloseMouthCheck();
        }
    }

    public void OpenMouthCheck()
    {
        if (myFaceLive && myFaceData != string.Empty)
        {
            myFaceLive.OpenMouthCheck();
        }
    }

    /// <summary>
    /// True only once both mouth calibrations have run on the user's character.
    /// </summary>
    private bool GetCheckStat()
    {
        if (myFaceLive)
        {
            return myFaceLive.IsCheckDone();
        }
        return false;
    }

    /// <summary>
    /// 获取自己人脸动画数据序列化
    /// </summary>
    /// <returns></returns>
    private void GetFaceAnimatorData()
    {
        if (myFaceLive && isAndroid)
        {
            // AndroidJavaObject.Set writes the Java field friendFaceData on the activity rather
            // than calling a method.
            activity.Set<string>("friendFaceData", myFaceLive.GetAnimatorData());
        }
        else if (myFaceLive && !isAndroid)
        {
            SendFriendFaceData(myFaceLive.GetAnimatorData());
        }
    }

    private void SendMyCharacterDate(string faceDataJson)
    {
        FaceData faceData = JsonUtility.FromJson<FaceData>(faceDataJson);
        // isMy chooses the buffer: MyFaceLive reads myFaceData and FriendFaceLive reads
        // friendFaceData on their next Update.
        if (faceData.isMy)
        {
            myFaceData = faceData.data;
        }
        else
        {
            friendFaceData = faceData.data;
        }
    }


    /// <summary>
    /// 获取AR文件目录
    /// </summary>
    /// <returns></returns>
    public string GetDataPath()
    {
        string dataPath = "file:///" + Application.persistentDataPath;

        if (Application.platform == RuntimePlatform.Android)
        {
            dataPath = "file:///" + Application.persistentDataPath;
        }
        return dataPath;
    }


    #endregion


    #region 3D角色相关
    /// <summary>
    /// 清除当前角色
    /// </summary>
    private void DeleteCurrentRole(bool myself)
    {
        if (myself)
        {
            DestroyChildGameObject(myRole);
        }
        else
        {
            DestroyChildGameObject(myFriend);
        }
    }

    /// <summary>
    /// 销毁子物体 
    /// </summary>
    /// <param name="parentGameObject"></param>
    private void DestroyChildGameObject(GameObject parentGameObject)
    {
        // Walks the children backwards and skips any child holding a Camera, so the side's camera
        // and its viewport settings survive a character swap.
        for (int i = parentGameObject.transform.childCount - 1; i >= 0; i--)
        {
            GameObject childObj = parentGameObject.transform.GetChild(i).gameObject;
            if (childObj.GetComponent<Camera>())
                continue;
            Destroy(childObj);
        }
    }

    /// <summary>
    /// 加载Assetbundle 主角
    /// </summary>
    /// <param name="roleURL"></param>
    /// <param name="myself"></param>
    /// <returns></returns>
    private IEnumerator LoadRole(string roleURL, bool myself)
    {
        var role = new WWW(roleURL);
        // Yielding the WWW suspends the coroutine until the download ends. An error is only
        // logged, and a missing bundle leaves go null, so nothing is placed.
        yield return role;
        if (role.error != null)
        {
            Debug.LogError("下载错误：" + role.error);
        }

        GameObject go = null;

        if (role.assetBundle != null)
        {
            var root = role.assetBundle.LoadAllAssets();
            for (int i = 0; i < root.Length; ++i)
            {
                var typeName = root[i].GetType().ToString();
                switch (typeName)
                {
                    case "UnityEngine.GameObject":
                        // Only GameObjects whose hierarchy contains a Head marker are
                        // instantiated, since FaceLive locates the head and eye bones through
                        // those markers.
                        GameObject gameObj = root[i] as GameObject;

                        //存在骨骼的文件

                        if (gameObj.GetComponentsInChildren<Head>().Length > 0)
                        {
                            go = Instantiate(root[i]) as GameObject;
                            continue;
                        }

 
                        break;
                }
            }
            // Unload(false) releases the bundle while keeping the loaded assets and the instance
            // alive.
            role.assetBundle.Unload(false);
        }
        if (go != null)
        {
            if (myself)
            {
                go.transform.SetParent(myRole.transform);

                SetGameObjectLayer(go, "myRole");

                // AddComponent runs the new component's Awake at once, so FaceLive.Init collects
                // blend shapes and bones right here, on the already-parented hierarchy.
                myFaceLive = go.AddComponent<MyFaceLive>();
            }
            else
            {
                go.transform.SetParent(myFriend.transform);

                SetGameObjectLayer(go, "friend");

                friendFaceLive = go.AddComponent<FriendFaceLive>();
            }

            // Resets the instance relative to its parent: turned 180 degrees about Y, at unit
            // scale and at the parent's origin.
            go.transform.localEulerAngles = new Vector3(0f, 180f, 0f);

            go.transform.localScale = Vector3.one;

            go.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// 切换层级 Layer
    /// </summary>
    /// <param name="go"></param>
    /// <param name="layerName"></param>
    private void SetGameObjectLayer(GameObject go,string layerName)
    {
        // Includes the root object. GetComponentsInChildren skips inactive children by default, so
        // those keep their old layer.
        var transforms = go.GetComponentsInChildren<Transform>();
        for (int i = 0; i < transforms.Length; ++i)
        {
            transforms[i].gameObject.layer = LayerMask.NameToLayer(layerName);
        }
    }

    #endregion
}
