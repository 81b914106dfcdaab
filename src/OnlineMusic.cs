/*
 * Callback type that takes no arguments and returns nothing, invoked when something ends.
 */
#pragma warning disable

public delegate void OnEndCallback();
