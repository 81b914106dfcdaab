/// <summary>
/// Three talents that apply a per-level value from an inspector array when enabled and set a
/// neutral value when disabled. The first sets a cooldown factor on every ability of the owner, the
/// second a perk-chance multiplier on every gun with a fire controller, and the third a tower
/// damage modifier set through TowersController. Each clamps level to the array length and reads
/// index level-1, using index 0 for levels of 0 or below.
/// </summary>
public class TalentAbilityCooldownFactor : Talent
{

    public float[] cooldownFactors;


    public override void EnableTalent()
    {
        // With three factors and level 5, level becomes 3 and index 2 is used; the clamp also
        // changes the talent's stored level.
        if (level > cooldownFactors.Length)
            level = cooldownFactors.Length;

        var abilities = talentOwner.GetComponentInChildren<AbilityController>();
        foreach (var item in abilities.abilities)
        {
            item.ability.cooldownFactor = cooldownFactors[ level > 0 ? level - 1 : 0];
        }
    }

    public override void DisableTalent()
    {
        var abilities = talentOwner.GetComponentInChildren<AbilityController>();
        foreach (var item in abilities.abilities)
        {
            // Reset to 1 rather than a saved earlier value, so any other factor on these abilities
            // is overwritten too.
            item.ability.cooldownFactor = 1;
        }
    }

    public override void UpdateTalent()
    {

    }
}

public class TalentIncreaseGunPerkChance : Talent
{



    public float[] chance;

    public override void EnableTalent()
    {
        if (level > chance.Length)
            level = chance.Length;
        var playerGunSystem = talentOwner.GetComponent<PlayerGunController>();
        foreach (var item in playerGunSystem.guns)
        {
            FireCtrlBase fireCtrl = item.fireCtrl;

            // Guns without a fire controller are skipped, both here and when disabling.
            if (fireCtrl == null)
                continue;
            fireCtrl.SetPerkChanceMultiplyer( chance[ level > 0 ? level - 1 : 0 ] );
        }
    }

    public override void DisableTalent()
    {
        var playerGunSystem = talentOwner.GetComponent<PlayerGunController>();
        foreach (var item in playerGunSystem.guns)
        {
            FireCtrlBase fireCtrl = item.fireCtrl;

            if (fireCtrl == null)
                continue;
            fireCtrl.SetPerkChanceMultiplyer( 1f );
        }
    }

    public override void UpdateTalent()
    {

    }
}

public class TalentIncreaseTowerDamage : Talent
{
    public int[] damagePercentage;

    public override void EnableTalent()
    {
        if (level > damagePercentage.Length)
            level = damagePercentage.Length;

        // Goes through a static call on TowersController rather than the owner, and disabling sets
        // the modifier back to 0.
        TowersController.SetDamageModifier( damagePercentage[level > 0 ? level - 1 : 0] );
    }

    public override void DisableTalent()
    {
        TowersController.SetDamageModifier( 0 );
    }

    public override void UpdateTalent()
    {
    }
}
