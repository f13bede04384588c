using UnityEngine;

// アイコン等を特別表示することになっているカメラに貼る視点切り替え時にマップのアイコン等を非表示にする
public class HideWhenCloseup : MonoBehaviour
{
	public GameObject hideTarget;
	public BattleCamera battleCamera;

	void Start()
	{
	    // Removes only this component when it is not set up; it is disabled first, since Destroy waits
	    // for the end of the frame, so Update never dereferences null.
	    if ((hideTarget == null) || (battleCamera == null))
	    {
	        enabled = false;
	        Destroy(this);
	    }
    }

    void Update()
    {
        // Shows the target only in bird's-eye view and hides it in close-up, toggling only on a
        // change.
        if (battleCamera.isBirdviewMode) {
            if (!hideTarget.activeSelf) {
                hideTarget.SetActive(true);
            }
        } else {
            if (hideTarget.activeSelf) {
                hideTarget.SetActive(false);
            }
        }
    }
}
