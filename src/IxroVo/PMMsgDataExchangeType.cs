/*
 * Message data exchange kinds; only one-to-one, value zero, is defined.
 */
namespace IxroVo {
    public enum PMMsgDataExchangeType
    {
        kOne2One = 0,
    };
}
