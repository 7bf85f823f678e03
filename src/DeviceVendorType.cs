// The device vendor a save was made on (PersistedData.platform).
public enum DeviceVendorType
{
  Intel,
}
