using System.Collections.Generic;

namespace IxroVo
{
    /// <summary>
    /// What a playback controller reports to its client, from the engine's own thread: the state
    /// of a feature (1002 running, 1004 stopped, 1005 suspended) and of the session (1004 ended).
    /// </summary>
    public interface IPMPBCGUIDelegate
    {
        void OnFeatureStatusChanged(string FeatureName, object FeatureHandle, int State, Dictionary<string, object> Info);
        void OnPBCStatusChanged(object PBCHandle, int State, Dictionary<string, object> Info);
        bool CanFeatureStart(string FeatureName);
    }
}
