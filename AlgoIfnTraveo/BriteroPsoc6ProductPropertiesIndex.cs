namespace AlgoIfnTraveo
{
  /// <summary>
  /// Key properties sit at 0x00 and 0x40, 64 entries apart. One-entry flag positions follow from
  /// 0x80 upward. A new flag takes 0x87 so no existing position moves.
  /// </summary>
  public enum BriteroPsoc6ProductPropertiesIndex : ushort {

    HSM_SIGNING_KEY         = 0x00, //  HSM Signing key properties
    SIGNING_PUBLIC_KEY      = 0x40, //  HSM Signing public key properties
    JWT_FILES_THRU_OMS      = 0x80, //  JWT files thru OMS flag position
    USE_DIE_ID_AS_SN        = 0x81, //  Use die ID as Serial Number flag position
    OEM_CERT_ONE_AVAILABLE  = 0x82, //  OEM_CERTIFICATE_ONE_AVAILABLE flag position
    OEM_COFT_KEY_AVAILABLE  = 0x83, //  OEM_COFT_KEY_AVAILABLE flag position
    OEM_CERT_TWO_AVAILABLE  = 0x84, //  OEM_CERTIFICATE_TWO_AVAILABLE flag position
    HSM_CERT_AVAILABLE      = 0x85, //  HSM_CERTIFICATE_AVAILABLE flag position
    UPDATE_DEV_CERT_CN      = 0x86, //  UPDATE_DEVICE_CERT_CN flag position
  }
}
