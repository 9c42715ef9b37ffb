/*
 * Feature kinds as bit values: each is a distinct power of two from 0x01 to 0x400, so several
 * combine by OR, e.g. Desktop|Cam = 0x03.
 */
namespace IxroVo {
    public enum PMFeatureType : uint
    {
        /// <summary>
        /// Zero sets no bit, so it means no feature.
        /// </summary>
        kFeatureTypeNoneFlag = 0,
        kFeatureTypeDesktopFlag = 0x01,
        kFeatureTypeCamFlag = 0x02,
        kFeatureTypePushDesktopFlag = 0x04,
        kFeatureTypePushCamFlag = 0x08,       
        kFeatureTypeDTVFlag = 0x10,
        kFeatureTypeGrabberFlag = 0x20,
        kFeatureTypeImageCastFlag = 0x040,
        kFeatureTypeConferenceInfoFlag = 0x080,
        kFeatureTypeFileTransporterFlag = 0x100,
        kFeatureTypeOnlyRXFlag = 0x200,
        kFeatureTypePhotoSessionFlag = 0x400,
    };
}
