/*
 * Melee weapon: while firing, at most once per 1/frequency seconds, it uses one magazine round. It
 * damages each unit given to the DoDamage callback that lies in the sector along a shot direction,
 * applying affectors when Damage returns true. The marker drawing and sector test follow the
 * stamina variant, but damage is always immediate and the height check only rejects units above.
 */
using System;
using UnityEngine;
using System.Collections;

public class FireCtrlMelee : FireCtrlBase
{
    public LevelingFloat sectorRadius;
    public LevelingFloat sectorAngle;
    public bool showSector;
    public bool normalizeSectorSirectionByY;
    public Vector3 SectorDrawingOffcet;

    protected GameObject _sectorObject;
    protected float showSectorTime = -1;

    public override void PlayAnims()
    {
        base.PlayAnims();

        if (showSector)
        {
            ShowInGameSector();
        }

		// The marker hides 0.1 s after the last swing, even when showSector is off.
		showSectorTime = Time.time + 0.1f;
    }

    public override void UpdateImpl()
    {
        if ( showSectorTime < Time.time && _sectorObject != null && _sectorObject.activeSelf )
            HideInGameSector();

        base.UpdateImpl();

        if (disabled)
            return;

        if (!firing)
            return;

        if (Time.time > lastFireTime + 1.0f / frequency)
        {
            lastFireTime = Time.time;
            // One round per swing, however many shot directions there are.
            magazineBulletCount --;

            for (int i = 0; i < shotDirs.Count; i++)
            {
                DoDamage((target) =>
                {
                    // Each unit passed to the callback is checked against the sector of this
                    // direction.
                    if (!AceptTarget(target, shotDirs[i]))
                        return;
                    Hashtable custom = null;
                    float damage = CalculateDamage(target.health, ref custom); 
                    
                    if ( target.Damage(damage, owner, custom))
                    {
                        ApplyAffectorsTo(target.gameObject);
                    }

                    if (target != null)
                    {
                        PlayHitSound(target);
                    }
                });
            }

            PlayAnims();
            PlayFx();
            PlaySounds();

        }
    }

    /// <summary>
    /// Rejects units more than twice (target radius + sectorRadius) away, or higher above the spawn
    /// point than a quarter of that sum; units below pass. For example, with radius 1 and
    /// sectorRadius 3, the limits are 8 away and 1 above. It then runs the flat XZ sector test and
    /// the target's permission check.
    /// </summary>
    protected bool AceptTarget(UnitBase target, Vector3 direction)
    {
        var distVect = target.gameObject.transform.position - spawnPoint.position;
        if (distVect.magnitude > (target.radius + sectorRadius) * 2 || distVect.y > (target.radius + sectorRadius) / 4)
            return false;

        Vector2 pos = new Vector2(spawnPoint.position.x, spawnPoint.position.z);
        Vector2 dir = new Vector2(direction.x, direction.z);
        Vector2 cPos = new Vector2(target.gameObject.transform.position.x, target.gameObject.transform.position.z);
        if (!MathFS.IntersectSectorAndCircle(pos, dir, sectorRadius, sectorAngle, cPos, target.radius))
            return false;
        if (!target.CanDamageFrom(ownerUnit))
            return false;
        return true;
    }

    /// <summary>
    /// The first call creates the marker and colours it; later calls reactivate it and re-aim it
    /// along shotDirs[0], which must exist.
    /// </summary>
    protected void ShowInGameSector()
    {
        if (_sectorObject == null)
        {
            _sectorObject = new GameObject("Sector Object");
            _sectorObject.transform.position = spawnPoint.position + SectorDrawingOffcet;
            var tmp = _sectorObject.transform.position + shotDirs[0];
            if (normalizeSectorSirectionByY)
                tmp.y = _sectorObject.transform.position.y;
            _sectorObject.transform.LookAt(tmp);
            var sector = _sectorObject.AddComponent<Sector>();
            sector.Draw(sectorRadius, sectorAngle);
            sector.color = new Color(0, 0, 1, 0.5f);
        }
        else
        {
            _sectorObject.SetActive(true);
            _sectorObject.transform.position = spawnPoint.position + SectorDrawingOffcet;
            var tmp = _sectorObject.transform.position + shotDirs[0];
            if (normalizeSectorSirectionByY)
                tmp.y = _sectorObject.transform.position.y;
            _sectorObject.transform.LookAt(tmp);
            var sector = _sectorObject.GetComponent<Sector>();
            sector.Draw(sectorRadius, sectorAngle);
        }
    }

    protected void HideInGameSector()
    {
        if (_sectorObject != null)
        {
            _sectorObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // The marker is a separate root object, so it is destroyed along with this component.
        Destroy(_sectorObject);
    }
}
