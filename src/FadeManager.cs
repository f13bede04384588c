/*
 * Draws a full-screen colour fade with IMGUI through a single persistent instance that is created
 * on first use. Fade records a move from the last target colour to a new one, timed in real time,
 * so timeScale does not affect it. OnGUI blends between the two colours each frame and paints a
 * screen-sized texture while the result has any alpha. isFading and isFaded let other code check
 * progress.
 */
using UnityEngine;

public sealed class FadeManager : MonoBehaviour {
    static private FadeManager instance_;
    static private FadeManager instance {
        get {
            if (instance_ == null) {
                // AddComponent runs Awake at once, which registers this new object as instance_
                // and keeps it across scene loads.
                instance_ = new GameObject("Fade Manager")
                    .AddComponent<FadeManager>();
                instance_.gameObject.layer = LayerMask.NameToLayer("Manager");
				instance_.gameObject.isStatic = true;
            }
            return instance_;
        }
    }
    
    static public void Fade(Color color) {
        Fade(color, defaultFadeTime);
    }
    
    static public void Fade(Color color, float time) {
        // The fade begins from the previous target colour, not from the colour blended mid-fade.
        instance.startColor = instance.endColor;
        instance.endColor = color;
        instance.startTime = Time.realtimeSinceStartup;
        instance.fadeTime = time;
    }
    
    static public void SetTexture(Texture2D texture) {
        instance.texture = texture;
    }
    
    static public bool isFading {
        get {
            // True for fadeTime seconds of real time after the last Fade call, end inclusive.
            return Time.realtimeSinceStartup - instance.startTime <= instance.fadeTime;
        }
    }
    
    static public bool isFaded {
        get {
            // True whenever the target colour is visible at all, even before the fade reaches it.
            return instance.endColor.a > 0.0f;
        }
    }
    
    public Texture2D texture;
    
    public const float defaultFadeTime = 0.5f;
    
    GUIStyle guiStyle = new GUIStyle();
    Color startColor = Color.clear;
    Color endColor = Color.clear;
    float startTime = 0.0f;
    float fadeTime = 0.0f;
    
    void Awake() {
        if (instance_ == null) {
            instance_ = this;
        }
        else if (instance_ != this) {
            // A later scene copy passes its texture on to the existing instance and then destroys
            // itself.
            if (texture != null) {
                instance_.texture = texture;
            }
            DestroyImmediate(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }
    
    void OnGUI() {
        var dt = Time.realtimeSinceStartup - startTime;
        if (dt >= fadeTime) {
            GUI.color = endColor;
        }
        else {
            GUI.color = Color.Lerp(startColor, endColor, dt / fadeTime);
        }
        // Nothing is drawn while fully transparent; the fallback 1x1 white texture takes its tint
        // from GUI.color.
        if (GUI.color.a > 0.0f) {
            if (texture == null) {
                texture = new Texture2D(1, 1);
                texture.SetPixel(0, 0, Color.white);
                texture.Apply(false, true);
            }
            guiStyle.normal.background = texture;
            // An area drawn with this style covers the whole screen with its background texture.
            GUILayout.BeginArea(new Rect(0.0f, 0.0f, Screen.width, Screen.height), guiStyle);
            GUILayout.EndArea();
        }
    }
}
