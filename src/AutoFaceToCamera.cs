/*
 * Turns the object each frame, after Update, to face the battle camera's main camera.
 */
using UnityEngine;

public class AutoFaceToCamera : MonoBehaviour
{
    void LateUpdate()
    {
        transform.LookAt(BattleManager.instance.battleCamera.mainCamera.transform);
    }
}
