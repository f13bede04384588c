// Stand-in for NGUI's widgets (UIRect, UIWidget, UIDrawCall, UILabel, UIBasicSprite, UISprite,
// UITexture, UIPanel): they keep their state and draw nothing.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight
    }

    public Color color = Color.white;
    public int depth;
    /// <summary>
    /// Width and height take any value here, whereas NGUI's UIWidget raises them to its minimum
    /// size and redraws.
    /// </summary>
    public int width = 100;
    public int height = 100;
    public Pivot pivot = Pivot.Center;

    [System.NonSerialized] UIDrawCall mDrawCall;

    public override float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    // Made on first use, as if the panel had built it; holds the material a caller tints.
    public UIDrawCall drawCall
    {
        get
        {
            if (mDrawCall == null)
            {
                mDrawCall = new UIDrawCall();
            }
            return mDrawCall;
        }
    }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }
}

/// <summary>
/// A plain class here; NGUI's UIDrawCall is a MonoBehaviour that its UIPanel creates.
/// </summary>
public class UIDrawCall
{
    public Material dynamicMaterial = new Material();

    public static implicit operator bool(UIDrawCall dc)
    {
        return dc != null;
    }
}

public class UILabel : UIWidget
{
    public string text = "";
    public int fontSize = 16;
    public Color effectColor = Color.black;
    public bool applyGradient;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
}

public class UIBasicSprite : UIWidget
{
    float mFillAmount = 1f;

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}

public class UISprite : UIBasicSprite
{
    public string spriteName;
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIPanel : UIRect
{
    public int depth;

    float mAlpha = 1f;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }
}
