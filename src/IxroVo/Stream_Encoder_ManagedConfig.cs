/*
 * Encoder settings as bit values grouped by rate-control mode, plus a numbered set of stream
 * attribute kinds.
 */
namespace IxroVo {
    public enum PMEncoderConfigFlag
    {
        /// <summary>
        /// Each setting has its own bit up to 0x4000, so 0x02|0x40 = 0x42 selects bitrate and VBV
        /// buffer size.
        /// </summary>
        kVEConfigNone = 0x00, kVEConfigRateControlMode = 0x01,

        //-----------For CBR/None Quality Mode --------------------

        kVEConfig_bitrate = 0x02,

        //-----------For CQ/Constant QP Quality Mode--------------

        kVEConfig_qp_constant = 0x04,
        kVEConfig_ip_factor = 0x08,
        kVEConfig_pb_factor = 0x10,

        //-----------For VBR - cbr/vbr ------------------------------

        kVEConfig_rf_constant = 0x20,
        kVEConfig_vbv_buffer_size = 0x40,
        kVEConfig_vbv_max_bitrate = 0x80,

        //-----------Mixed with above cbr/vbr/CQmode----------------------

        kVEConfig_intra_refresh = 0x100,
        kVEConfig_deblocking = 0x200,
        kVEConfig_bSliceThread = 0x400,
        kVEConfig_nThread = 0x800,
        kVEConfig_TuneType = 0x1000,
        kVEConfig_SpeedType = 0x2000,
        kVEConfig_ProfileType = 0x4000
    };

    /// <summary>
    /// These are sequential numbers, not bits: 1|2 gives 3, which equals VideoDimension.
    /// </summary>
    public enum PMStream_AttributeSet
    {
        kStreamAS_Presentation = 1,
        kStreamAS_Video = 2,
        kStreamAS_VideoDimension = 3
    };
}
