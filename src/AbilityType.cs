// An ability is named by its id string (Equipment.Abilities, GameButtonPrefabs.AbilityIdToButton),
// so AbilityType is that string, as PlayerId is an int in CapturePoint.
global using AbilityType = System.String;
