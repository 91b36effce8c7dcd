/// <summary>
/// Tracked player statistics. The values index the stat arrays and the names are save keys; None,
/// at 0, is never saved.
/// </summary>
public enum PlayerStatType
{
	None,
	BarrelRolls,
	BarrelRolls_Region,
	CloudsTouched,
	CoinsCollected,
	CoinsCollected_InAir,
	CoinsCollected_Region,
	Collisions,
	DistanceTraveled,
	DistanceTraveled_InAir,
	DoubleJumps,
	JumpPowerupsUsed,
	MultiplierReached,
	RegionsCleared,
	RegionsCleared_Apocalypse,
	RegionsCleared_TurnLeft,
	RegionsCleared_TurnRight,
	Regions_NoCollisions,
	Regions_NoTris,
	RoundsPlayed,
	Score,
	Score_NoAttachments,
	Score_Region,
	SecondsPlayed,
	ShieldsUsed,
	SpeedBoostsCollected_InAir,
	SpeedBoostsCollected_Region,
	SpeedBoosts_Collected,
	SunsetsReached,
	UserPortalsUsed,
	WarpsUsed
}
