/*
 * Ownership modes: fixed, taken over, or granted on request.
 */
#pragma warning disable

public enum OwnershipOption { Fixed, Takeover, Request }
