/*
 * Defines the serializable bundle of reflection probe values that groups and probes pass around.
 * It also defines a ScriptableObject that stores editor preferences and one global bundle.
 * CubemapperGroup loads that asset in Global mode and hands out its globalSettings, and
 * CubemapperProbe copies a bundle's fields onto a ReflectionProbe. The field defaults here apply
 * to each new bundle.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Cubemapper {
[Serializable]
public class ReflectionProbeSettings {
    public enum ReflectionMode {
        Baked,
        Custom,
        Realtime
    }

    /// <summary>
    /// CubemapperProbe maps each value to the Unity ReflectionProbeMode of the same name.
    /// </summary>
    public ReflectionMode mode;

    // Cubemap
    public Cubemap customBakedTexture;

    // Probe
    public bool boxProjection;
    public bool customIncludeDynamicObjects;
    public ReflectionProbeRefreshMode refreshMode;
    public ReflectionProbeTimeSlicingMode timeSlicingMode;

    [HideInInspector]
    public int m_ClearFlagSelected;

    [HideInInspector]
    public string[] m_Resolutions = new string[] { "32x32", "64x64", "128x128", "256x256", "512x512", "1024x1024", "2048x2048" };
    [HideInInspector]
    public int[] m_ResSizes = new int[] { 32, 64, 128, 256, 512, 1024, 2048 };
    [HideInInspector]
    public string[] m_ClearFlagOptions = new string[] { "Skybox", "Solid Color" };

    // General
    public int importance = 1;
    public float intensity = 1.0f;
    /// <summary>
    /// Copied directly to the probe; the default of 128 is one of the m_ResSizes entries.
    /// </summary>
    public int resolution = 128;
    public bool hdr = true;
    public float shadowDistance = 100.0f;
    public ReflectionProbeClearFlags clearFlags = ReflectionProbeClearFlags.Skybox;
    public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
    /// <summary>
    /// -1 has every bit set, so every layer is included.
    /// </summary>
    public LayerMask cullingMask = -1;

    // Advanced
    public bool useOcclusionCulling = true;
    public float nearClipPlane = 0.3f;
    public float farClipPlane = 1000;
}

public class CubemapperSettings : ScriptableObject {
    public string currentMenu = "Build";

    public bool showBoundingBox;
    public bool centerNewNodes = true;

    public float newNodeDistance = 2.0f;

    public string outputPathCubemaps = "Assets/Cubemapper/Generated Cubemaps";
    public string outputPathPNG = "Cubemapper/Generated Cubemap Textures";

    /// <summary>
    /// CubemapperGroup.GetSettings returns this bundle for groups in Global mode.
    /// </summary>
    public ReflectionProbeSettings globalSettings;
}  
}
