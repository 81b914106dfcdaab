/// <remarks>
/// This enumeration is needed to support Photon's Cloud.
/// </remarks>
[System.Flags]
public enum CloudRegionFlag { eu = 1, us = 2, asia = 4, jp = 8, au = 16 }
