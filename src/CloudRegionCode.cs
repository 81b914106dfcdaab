/// <remarks>
/// This enumeration is needed to support Photon's Cloud.
/// </remarks>
public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, au = 5, none = 4 }
