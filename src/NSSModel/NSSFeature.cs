using System;
using IxroVo;

namespace NSSModel
{
    public delegate void FeatureStatusChangedEventHandler(object Sender, int oldValue, int newValue);
    public delegate void FeatureIncomingEventHandler(object Sender, NSSFeature.FeatureID id, ref NSSFeature bindingFeature);

    /// <summary>
    /// The values of NSSServer.FeatureStatus.
    /// </summary>
    public enum FeatureState
    {
        kNSSServer_FeatureState_Preparing = 1,
        kNSSServer_FeatureState_Running = 2,
        kNSSServer_FeatureState_Suspend = 3,
        kNSSServer_FeatureState_Stopping = 4,
        kNSSServer_FeatureState_None = 5
    }

    /// <summary>
    /// A feature that a client presents on the receiver. NSSServer calls the hooks as the feature
    /// starts and stops; a hook may refuse through m_nSSServer.CancelOperation.
    /// </summary>
    public class NSSFeature
    {
        public enum FeatureID
        {
            kNSSFeature_None = 0,
            kNSSFeature_ScreenMirror = 1
        }

        public FeatureID m_FeatureID;
        public NSSServer m_nSSServer;

        public NSSFeature(FeatureID id)
        {
            m_FeatureID = id;
        }

        public virtual void OnFeatureStart()
        {
        }

        public virtual void OnFeatureStop()
        {
        }

        public virtual void OnFeatureDidStart()
        {
        }

        public virtual void OnFeatureDidStop()
        {
        }

        public virtual void OnFeatureRestart()
        {
        }

        /// <summary>
        /// The engine's feature type flag for a feature id.
        /// </summary>
        public static UInt32 TranslateFeatureID(FeatureID id)
        {
            if (id == FeatureID.kNSSFeature_ScreenMirror)
                return (UInt32)PMFeatureType.kFeatureTypeDesktopFlag;
            return (UInt32)PMFeatureType.kFeatureTypeNoneFlag;
        }

        /// <summary>
        /// The feature id for the engine's feature name, which is the name of its feature type.
        /// </summary>
        public static FeatureID TranslateFeatureName(String FeatureName)
        {
            if (FeatureName == PMFeatureType.kFeatureTypeDesktopFlag.ToString())
                return FeatureID.kNSSFeature_ScreenMirror;
            return FeatureID.kNSSFeature_None;
        }
    }
}
