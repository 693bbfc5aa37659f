using UnityEngine;

/// <summary>
/// 方便找到骨骼用的，倒没骨骼直接在FaceLive里用名字寻找也行，但是不同版本名字改了就找不到了
/// </summary>
public class Head : MonoBehaviour
{
    public enum Mark
    {
        //头部
        Head,
        //左眼
        LeftEye,
        //右眼
        RightEye
    }

    public Mark mark;
}
