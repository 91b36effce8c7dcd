/// <summary>
/// Unlockable items, abilities and features. The values index the unlock arrays and are saved, so
/// keep the order; the names are also string keys. Undefined is the no-item value.
/// </summary>
public enum ItemID
{
	Undefined = 0,
	Ability_Battery,
	Ability_Battery2,
	Ability_JumpMaster,
	Ability_JumpMaster2,
	Ability_Magnet,
	Ability_Magnet2,
	Ability_ShieldMaster,
	Ability_ShieldMaster2,
	Ability_TurningJets,
	Feature_ApocalypseMode,
	Feature_BadgeArea1,
	Feature_BadgeArea2,
	Feature_LabyrinthMode,
	Feature_Multiplier,
	Hint_IOSControls,
	Item_AbilitySlot2,
	Item_AbilitySlot3,
	Level_tri_reward,
	Pickup_Jump,
	Pickup_RegionWarp,
	Pickup_Shield,
	Pickup_SpeedBoost,
	StartingMultiplier1,
	StartingMultiplier2,
	StartingMultiplier3,
	StartingMultiplier4,
	StartingMultiplier5,
	Decal_Sun,
	Decal_Star,
	Decal_Bolt,
	Decal_Tri
}
