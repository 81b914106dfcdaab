/*
 * Gives a scene object its own sprite on the minimap and keeps that sprite in step with the
 * object's state. Start creates or reuses the sprite through NGUIMiniMapController, colors or
 * turns it by object type relative to the local player's team, and registers the object in the
 * static allMapObjects list. OnDestroy removes the object from the list and destroys the sprite.
 * SpriteUpdate reports whether the sprite is shown and toggles it: fog of war hides it, an active
 * bridge hides it, and capture points fade in or out with their capture state.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinimapObjectShower : MonoBehaviour
{
    /// <summary>
    /// Shared registry of live instances: Start adds to it and OnDestroy removes from it. Being
    /// static, it is shared by every instance.
    /// </summary>
    public static List<MinimapObjectShower> allMapObjects = new List<MinimapObjectShower>();

    public enum minimapObjetType
    {
        none = 0,
        player = 10,
        monster = 20,
        tower = 30,
        reinforcement = 40,
        boss = 50,
        capturePoint = 60,
        bridge = 70,
        wall = 80,
        camera = 90,
    }

    public minimapObjetType type;
    public bool clampPosition = true;

    [HideInInspector]
    public bool updatePosition = true;

    public GameObject spriteTemplate;
    public string predefinedSprite;
    public int spriteDepth;
    /// <summary>
    /// Offset of the map sprite. For the camera type it is negated when the local player is not on
    /// team 0.
    /// </summary>
    public Vector2 offcet;


    [HideInInspector]
    public UISprite sprite;
    public bool resizeToBounds;
    public bool useFogOfWar = true;

    IInvisible invisibleCtrl;
    private Bridge bridge;
    private CapturePoint capturePoint;
    private TowersController.BuiltTower builtTower;

    void Start()
    {
        SpriteInit();
        allMapObjects.Add(this);
    }


    protected void SpriteInit()
    {
        GameObject obj;
        // An empty predefinedSprite adds a fresh copy of spriteTemplate to the map; a non-empty
        // one reuses the existing sprite with that name.
        if (string.IsNullOrEmpty(predefinedSprite))
        {
            obj = NGUIMiniMapController.AddChildToMap(spriteTemplate);
        }
        else
            obj = NGUIMiniMapController.GetPredefinedSprite(predefinedSprite).sprite.gameObject;

        sprite = obj.GetComponent<UISprite>();
        sprite.depth = spriteDepth;
        if (resizeToBounds)
        {
            NGUIMiniMapController.ResizeMapObjectsByBounds(this);
        }

        if (useFogOfWar)
        {
            // Looked up once here. When no child implements IInvisible it stays null, and fog of
            // war then never hides the sprite.
            invisibleCtrl = GetComponentInChildren(typeof(IInvisible)) as IInvisible;
        }

        // Colors are relative to the viewer: green for the local player, the local team's units
        // and the player's own towers; cyan for allied players and towers; red for the other side.
        switch (type)
        {
            case minimapObjetType.none: break;
            case minimapObjetType.player:
                if (Player.IsLocalPlayer(gameObject))
                {
                    sprite.color = Color.green;
                }
                else
                {
                    var healthOfObj = Health.FindHealth(gameObject);
                    // A player without Health keeps the template's color.
                    if (healthOfObj != null)
                    {
                        if (healthOfObj.teamId == Player.localPlayer.teamID)
                        {
                            sprite.color = Color.cyan;
                        }
                        else
                        {
                            sprite.color = Color.red;
                        }
                    }
                }
                break;

            case minimapObjetType.monster:
            case minimapObjetType.reinforcement:
            case minimapObjetType.boss:

                var health = Health.FindHealth(gameObject);
                if (health != null)
                {
                    if (health.teamId == Player.localPlayer.teamID)
                    {
                        sprite.color = Color.green;
                    }
                    else
                    {
                        sprite.color = Color.red;
                    }
                }
                else
                {
                    // Objects typed as monster, reinforcement or boss are expected to have Health.
                    // Without it, the error is logged and the sprite keeps its color.
                    Debug.LogError("Ай-ай-ай, поставил на объект [" + gameObject.name + "] тайп а хэлсов нет... ну кто ж так делает");
                }
                break;

            case minimapObjetType.tower:
                builtTower = TowersController.GetBuiltTower(gameObject);
                // Without a registered built tower the sprite keeps its color, and SpriteUpdate
                // skips the tower visibility check.
                if ( builtTower == null)
                    break;
                if (builtTower.playerId == Player.localPlayer.playerId)
                {
                    sprite.color = Color.green;
                }
                else
                    if (builtTower.towerHealth.teamId == Player.localPlayer.teamID)
                    {
                        sprite.color = Color.cyan;
                    }
                    else
                    {
                        sprite.color = Color.red;
                    }
                break;

            case minimapObjetType.capturePoint:
                capturePoint = GetComponentInChildren<CapturePoint>();
                // For any team other than 0 the map is mirrored: capture point and wall sprites
                // turn 180 degrees and the camera offset changes sign.
                if (Player.localPlayer.teamID != 0)
                {
                    var newEuler = sprite.transform.eulerAngles;
                    newEuler.z += 180;
                    sprite.transform.eulerAngles = newEuler;
                }
                break;

            case minimapObjetType.bridge:
                bridge = GetComponent<Bridge>();
                break;

            case minimapObjetType.wall:
                var wallHealth = Health.FindHealth(gameObject);
                if (wallHealth != null)
                {
                    if (Player.localPlayer.teamID != 0)
                    {
                        var newEuler = sprite.transform.eulerAngles;
                        newEuler.z += 180;
                        sprite.transform.eulerAngles = newEuler;
                    }
                }
                break;

            case minimapObjetType.camera:
                if (Player.localPlayer.teamID != 0)
                {
                    offcet = -offcet;
                }
                break;
        }
    }


    public bool SpriteUpdate()
    {
        bool show = true;
        // Starts from the fog-of-war state. The bridge case below replaces this result in both
        // directions.
        if (useFogOfWar && invisibleCtrl != null && invisibleCtrl.isFogOfWarInvisible)
        {
            show = false;
        }

        switch (type)
        {
            case minimapObjetType.none: break;
            case minimapObjetType.player: break;
            case minimapObjetType.tower:
                // Returns before the enable step at the end, so the sprite's enabled state is left
                // as it was.
                if (builtTower != null && builtTower.tower.showOnMinimap == false)
                {
                    return false;
                }
                break;

            case minimapObjetType.monster: 
            case minimapObjetType.reinforcement: 
            case minimapObjetType.boss:
                break;
            case minimapObjetType.capturePoint:
                // A captured point fades its sprite in with TweenAlpha and shows the capturing
                // team's sprite, 0 or else 1; an uncaptured point fades out. The alpha checks keep
                // the tween from being started again once the sprite is already fully visible or
                // fully hidden.
                if (capturePoint.IsCaptured())
                {
                    if (sprite.alpha < 1f)
                    {
                        var tween = sprite.GetComponent<TweenAlpha>();
                        tween.enabled = true;
                        tween.PlayForward();
                    }
                    sprite.GetComponent<MiniMapTeamObject>().SetTeam(capturePoint.IsCapturedByTeam(0) ? 0 : 1);
                }
                else
                {
                    if (sprite.alpha > 0)
                    {
                        var tween = sprite.GetComponent<TweenAlpha>();
                        tween.enabled = true;
                        tween.PlayReverse();
                    }
                }
                break;
            case minimapObjetType.bridge:
                // An active bridge hides its sprite and an inactive one shows it, whatever fog of
                // war says.
                if (bridge.isActive)
                {
                    show = false;
                }
                else
                {
                    show = true;
                }
                break;
            case minimapObjetType.wall: break;
            case minimapObjetType.camera: break;
        }
        
        // Writes only on a change, so an unchanged state does not reassign the widget each frame.
        if (sprite.enabled != show)
        {
            sprite.enabled = show;
        }
        return show;
    }

    void OnDestroy()
    {
        allMapObjects.Remove(this);
        // The sprite lives on the map outside this object, so it has to be destroyed here along
        // with the object.
        NGUITools.Destroy(sprite);
    }
}
