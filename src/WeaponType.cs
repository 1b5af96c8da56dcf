/// <summary>
/// The gun's weapons. Blaster to Missile are the values 0..3 that index the gun's weapon states
/// and the HUD's weapon boxes; the cannon is the blaster's shot.
/// </summary>
public enum WeaponType
{
    Invalid = -1,
    Blaster = 0,
    Lightning = 1,
    Beam = 2,
    Missile = 3,
    Cannon = Blaster
}

/// <summary>
/// The gun's abilities shown in the HUD's ability boxes.
/// </summary>
public enum AbilityType
{
    ShieldBlast
}
