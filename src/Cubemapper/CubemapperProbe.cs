/*
 * Keeps a Unity ReflectionProbe on the same object in step with Cubemapper settings while the
 * editor is not playing. Outside play mode, every OnRenderObject call runs SyncProbeSettings. That
 * method uses the group's settings when in Group mode with a group assigned, and the probe's own
 * customSettings otherwise. It then adds a ReflectionProbe if none exists and copies the mode and
 * probe values onto it. OnDrawGizmos can outline the probe's box in the scene view.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Cubemapper {
[ExecuteInEditMode]
public class CubemapperProbe : MonoBehaviour {

    #region Public Variables
    // Public Variables
    public string probeName;
    public enum ProbeSettingsMode {
        Group,
        Custom,
    }
    public ProbeSettingsMode settingsMode;
    public CubemapperGroup group;

    public bool showBoundingBoxGizmo;
    #endregion



    #region Private Variables
    // Private Variables
    private ReflectionProbe probe;
    #endregion



    #region Serialized Variables
    // Serialized Variables
    [SerializeField]
    public ReflectionProbeSettings customSettings;

    /// <summary>
    /// Holds whichever settings SyncProbeSettings last chose; each sync overwrites it, so edits
    /// made here do not last.
    /// </summary>
    [SerializeField]
    public ReflectionProbeSettings settings;
    #endregion



    #region Built-In Methods
    private void OnDrawGizmos() {
        if (!showBoundingBoxGizmo) return;

        // Looked up on each draw, so a ReflectionProbe added or removed since the last frame is
        // picked up.
        probe = GetComponent<ReflectionProbe>();
        // Nothing is drawn until a ReflectionProbe exists and has a nonzero size.
        if (probe == null || probe.size == Vector3.zero) return;

        Gizmos.color = new Color32(255, 229, 148, 128);
        // The box is placed at the probe centre offset by the object's position; the transform's
        // rotation and scale are not applied.
        Gizmos.DrawWireCube(probe.center + transform.position, probe.size);
    }

    private void OnEnable() {
        probeName = gameObject.name;
    }

    private void OnRenderObject() {
        // Syncing only outside play mode means that in play the probe keeps the values from its
        // last editor sync.
        if (!Application.isPlaying) {
            SyncProbeSettings();
        }
    }
    #endregion

    
    # region Public Methods
    public void SyncProbeSettings() {
        // Get settings from group if set to Group
        if (settingsMode == ProbeSettingsMode.Group && group != null) {
            // A probe in Group mode with no group assigned falls back to its customSettings.
            settings = group.GetSettings();
        }
        else {       // Otherwise use the individual probes settings
            settings = customSettings;
        }

        // Create ReflectionProbe component if not already present
        ReflectionProbe tempProbe = GetComponent<ReflectionProbe>();
        // Adding the component here lets a probe object start out without a ReflectionProbe.
        if (tempProbe == null) {
            tempProbe = gameObject.AddComponent<ReflectionProbe>();
        }

        // Set settings
        if (settings.mode == ReflectionProbeSettings.ReflectionMode.Baked) {
            // Each settings mode maps to the Unity probe mode of the same name; the custom cubemap
            // is only assigned in Custom mode.
            tempProbe.mode = UnityEngine.Rendering.ReflectionProbeMode.Baked;
        }
        else if (settings.mode == ReflectionProbeSettings.ReflectionMode.Realtime) {
            tempProbe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
        }
        else if (settings.mode == ReflectionProbeSettings.ReflectionMode.Custom) {
            tempProbe.mode = UnityEngine.Rendering.ReflectionProbeMode.Custom;
            tempProbe.customBakedTexture = settings.customBakedTexture;
        }

        tempProbe.boxProjection = settings.boxProjection;
        tempProbe.refreshMode = settings.refreshMode;
        tempProbe.timeSlicingMode = settings.timeSlicingMode;
        tempProbe.importance = settings.importance;
        tempProbe.intensity = settings.intensity;
        tempProbe.resolution = settings.resolution;
        tempProbe.hdr = settings.hdr;
        tempProbe.shadowDistance = settings.shadowDistance;
        tempProbe.clearFlags = settings.clearFlags;
        tempProbe.backgroundColor = settings.backgroundColor;
        // The LayerMask converts to its int bit mask, so the default of -1 includes every layer.
        tempProbe.cullingMask = (int) settings.cullingMask;
        tempProbe.nearClipPlane = settings.nearClipPlane;
        tempProbe.farClipPlane = settings.farClipPlane;
    }
    #endregion
}
}
