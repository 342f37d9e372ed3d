/*
 * Groups reflection probes under one object and decides which settings the group hands out, in the
 * editor as well as in play. In Global mode GetSettings loads a shared settings asset from
 * Resources and returns its globalSettings. In Custom mode it returns the group's own
 * customSettings. Probes in Group mode read these settings through GetSettings each time they
 * sync, and the group name follows the game object's name whenever the component is enabled.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Cubemapper {
[ExecuteInEditMode]
public class CubemapperGroup : MonoBehaviour {

    #region Public Variables
    // Public Variables
    public string groupName;

    public enum ProbeActions {
        BakeSelectedToFile,
        SelectAllProbes,
        UnselectAllProbes,
    }
    public ProbeActions probeAction;

    public enum GroupSettings {
        Global,
        Custom,
    }
    public GroupSettings settingsMode;
    #endregion



    #region Private Variables
    // Private Variables
    private CubemapperSettings settingsAsset;
    #endregion



    #region Serialized Variables
    // Serialized Variables
    [SerializeField]
    public ReflectionProbeSettings globalSettings;
    [SerializeField]
    public ReflectionProbeSettings customSettings;
    #endregion



    #region Built-In Methods
    private void OnEnable() {
        groupName = gameObject.name;
    }
    #endregion



    #region Public Methods
    // Public Methods
    public ReflectionProbeSettings GetSettings() {
        // Returned only when Global mode cannot load the asset, so that path gives default values
        // rather than null.
        ReflectionProbeSettings fetchedSettings = new ReflectionProbeSettings();

        if (settingsMode == GroupSettings.Global) {
            // The path is relative to a Resources folder, and the asset is loaded again on every
            // call, replacing settingsAsset.
            settingsAsset = (CubemapperSettings) Resources.Load("Cubemapper/CubemapperSettings", typeof(CubemapperSettings));

            if (settingsAsset == null) {
                Debug.LogError(string.Format("Group \"{0}\" is using Global Settings, but the settings file could not be found or loaded! Probes in this group won't update their settings.", gameObject.name));
            }
            else {
                // ReflectionProbeSettings is a class, so this hands back the asset's own instance
                // rather than a copy.
                fetchedSettings = settingsAsset.globalSettings;
            }
        }
        else {
            fetchedSettings = customSettings;
        }

        return fetchedSettings;
    }
    #endregion
}	  
}
