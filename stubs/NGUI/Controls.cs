// Stand-in for NGUI's input controls (UIButtonColor, UIButton, UIInput, UIToggle, UIProgressBar,
// UISlider, UIPopupList, UIEventTrigger): they keep their values and run their EventDelegate
// lists. Input arrives as NGUI's messages (OnClick, OnHover, OnSubmit) or as values set by the host.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public Color defaultColor = Color.white;
    public Color hover = new Color(0.88f, 0.78f, 0.6f);
    public Color pressed = new Color(0.72f, 0.64f, 0.5f);
}

public class UIButton : UIButtonColor
{
    public bool isEnabled = true;
    public string hoverSprite;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    string mNormalSprite;

    // Also shown on the UISprite of the same object; until set, it is that sprite's name.
    public string normalSprite
    {
        get
        {
            if (string.IsNullOrEmpty(mNormalSprite))
            {
                UISprite sprite = GetComponent<UISprite>();
                if (sprite != null)
                {
                    return sprite.spriteName;
                }
            }
            return mNormalSprite;
        }
        set
        {
            mNormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null)
            {
                sprite.spriteName = value;
            }
        }
    }

    void OnClick()
    {
        if (isEnabled && enabled)
        {
            EventDelegate.Execute(onClick);
        }
    }
}

public class UIInput : MonoBehaviour
{
    public string value = "";
    public bool isSelected;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    // The host sends this when the player presses Enter in the field.
    void OnSubmit()
    {
        if (enabled)
        {
            EventDelegate.Execute(onSubmit);
        }
    }
}

public class UIToggle : MonoBehaviour
{
    // Toggles sharing a non-zero group act as radio buttons.
    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mValue;

    public bool value
    {
        get { return mValue; }
        set
        {
            if (mValue == value)
            {
                return;
            }
            mValue = value;
            if (value && group != 0)
            {
                foreach (UIToggle other in FindObjectsOfType<UIToggle>())
                {
                    if (other != this && other.group == group)
                    {
                        other.value = false;
                    }
                }
            }
            EventDelegate.Execute(onChange);
        }
    }

    void OnClick()
    {
        if (enabled && !(group != 0 && mValue))
        {
            value = !mValue;
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue != v)
            {
                mValue = v;
                EventDelegate.Execute(onChange);
            }
        }
    }
}

public class UISlider : UIProgressBar
{
}

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    List<object> itemData = new List<object>();
    string mValue;
    object mData;

    // Setting it picks that item: data follows and onChange runs, even when picked again.
    public string value
    {
        get { return mValue; }
        set
        {
            int index = items.IndexOf(value);
            mValue = value;
            mData = index >= 0 ? itemData[index] : null;
            EventDelegate.Execute(onChange);
        }
    }

    public object data
    {
        get { return mData; }
    }

    public void Clear()
    {
        items.Clear();
        itemData.Clear();
    }

    public void AddItem(string text, object data)
    {
        items.Add(text);
        itemData.Add(data);
    }
}

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onHoverOver = new List<EventDelegate>();
    public List<EventDelegate> onHoverOut = new List<EventDelegate>();

    void OnHover(bool isOver)
    {
        if (enabled)
        {
            EventDelegate.Execute(isOver ? onHoverOver : onHoverOut);
        }
    }
}
