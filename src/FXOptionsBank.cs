/*
 * Holds inspector-set visual effect settings for affectors and abilities, and plays or stops their
 * particle prefabs at attachment points on the owner. Init passes the owner's typed positions and
 * animator to each option, and each effect's Transform is resolved once at that point. After that,
 * OnCreation plays the effects whose creation time matches the phase, and OnAfterEnd stops or
 * destroys them according to their destroy type. Affector effects count overlapping plays, so only
 * the last stop ends them. Ability effects can be replayed on other clients through an
 * FXSynchUnit. An option is found by affector unique name or script name, or by ability id.
 */
using UnityEngine;
using System;


public class FXOptionsBank : MonoBehaviour
{
    #region public class

    /// <summary>
    /// Values are grouped in hundreds by body part, with +1 for a bone variant; FindTypedPosition
    /// only tests them for equality.
    /// </summary>
    public enum PositionType
    {
        Root = 0 ,
        Boady = 100 ,
        BoadyBone = 101,
        Gun = 200 ,
        Head = 300 ,
        HeadBone = 301,
        overHead = 400,
        LeftHandBone = 500,
        RightHandBone = 600


    }

    [Serializable]
    public class TypedPosition
    {
        public PositionType type;
        public Transform pos;
    }

    [Serializable]
    public struct AnimatorParametrChanger
    {
        #region  animator strings

        public const string FX_PLAY_COUNTER = "FX_Play_Counter";
        public const string FX_TRIGER = "FX_triger";
        public const string FX_INDEX = "FX_index";

        #endregion

        public bool changePlayCounter;
        public bool setTriger;
        public bool setIndex;

        public int indexValue;

        /// <summary>
        /// Raises the play counter, fires the trigger and writes the index, each only when its flag
        /// is set; a null animator is ignored. Paired with StopOn, the counter goes up by one per
        /// play and down by one per stop.
        /// </summary>
        public void PlayOn(Animator anim)
        {
            if (anim == null)
            {
                return;
            }
            if (changePlayCounter)
            {
                try
                {
                    // Exceptions from the animator are logged, not passed on, so the remaining
                    // parameters are still set.
                    anim.SetInteger(FX_PLAY_COUNTER, Mathf.Clamp(anim.GetInteger(FX_PLAY_COUNTER)+1, 0, Int32.MaxValue));
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            if (setTriger)
            {
                anim.SetTrigger(FX_TRIGER);
            }
            if (setIndex)
            {
                anim.SetInteger(FX_INDEX, indexValue);
            }
        }

        /// <summary>
        /// Only undoes the counter; the trigger and index are left as they are.
        /// </summary>
        public void StopOn(Animator anim)
        {

            if (anim == null)
            {
                return;
            }

            if (changePlayCounter)
            {
                try
                {
                    // The clamp keeps the counter at or above zero, so an extra stop at 0 leaves
                    // it at 0.
                    anim.SetInteger(FX_PLAY_COUNTER, Mathf.Clamp(anim.GetInteger(FX_PLAY_COUNTER)-1, 0, Int32.MaxValue));
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }

    [Serializable]
    public class AffectorOption
    {
        [Serializable]
        public class AffectorFxOptions
        {
            /// <summary>
            /// Phase in which an effect starts; OnCreation plays only the effects whose value
            /// matches the phase passed in.
            /// </summary>
            public enum CreationTime
            {
                BeforeStart = 0,
                AfterStart = 100,
                BeforeEnd = 200,
            }

            /// <summary>
            /// Decides what StopFx does to the instance once its play count reaches zero.
            /// </summary>
            public enum DestroyType
            {
                StopWithAffector = 0,
                DestroyWithAffector  = 100,
                DoNothing = 200,
            }

            public GameObject fxPrefab;
            public PositionType fxPositionType;
            public CreationTime creationTime;
            public DestroyType destroyType;
            /// <summary>
            /// When set, the instance is parented to the resolved position and follows it;
            /// otherwise it is moved there on each replay.
            /// </summary>
            public bool linkToOwner;
            /// <summary>
            /// Stops the instance before Play so that it starts again from the beginning.
            /// </summary>
            public bool restartOnPlay;
            public AnimatorParametrChanger[] animatorParams;

            #region private stuff

            /// <summary>
            /// One instance per effect, created on the first play and reused afterwards.
            /// </summary>
            protected ParticleSystem _fxInstance;
            /// <summary>
            /// Number of plays not yet matched by a stop.
            /// </summary>
            protected int _fxPlayCounter;
            protected Transform _fxPosition;
            protected Animator _animator;

            #endregion

            #region public methods

            /// <summary>
            /// Must run before PlayFx, which uses the _fxPosition and _animator set here.
            /// </summary>
            public void Init(TypedPosition[] positions, Transform defaultPos , Animator animator)
            {
                _fxPosition = FindTypedPosition(fxPositionType, positions, defaultPos);
                _animator = animator;
            }

            /// <summary>
            /// Updates the animator and counts the play. It then either instantiates the prefab at
            /// the resolved position or, for an existing unlinked instance, moves that instance
            /// there before playing it. For a hidden play, the first IInvisibleChild under the
            /// instance is made invisible.
            /// </summary>
            public void PlayFx(bool invisible)
            {
                if(animatorParams != null)
                {
                    foreach (var param in animatorParams)
                    {
                        param.PlayOn(_animator);
                    }
                }

                _fxPlayCounter++;
                if (_fxInstance == null)
                {
                    
                    // With no prefab or no position nothing is created, but the play has already
                    // been counted.
                    if (fxPrefab != null && _fxPosition != null)
                    {
                        GameObject newObj = Instantiate(fxPrefab, _fxPosition.position, _fxPosition.rotation) as GameObject;

                        if(linkToOwner)
                        {
                            newObj.transform.parent = _fxPosition;
                        }

                        // If the prefab root has no ParticleSystem, _fxInstance stays null and the
                        // next play instantiates again.
                        _fxInstance = newObj.GetComponent<ParticleSystem>();
                    }
                }
                else
                {

                    if (!linkToOwner)  {
                        _fxInstance.transform.position = _fxPosition.position;
                        _fxInstance.transform.rotation = _fxPosition.rotation;
                    }
                }

                if (_fxInstance != null)
                {
                    if(restartOnPlay)
                    {
                        _fxInstance.Stop();
                    }
                    _fxInstance.Play();
                    if (invisible)
                    {
                        var invc = _fxInstance.GetComponentInChildren<IInvisibleChild>();
                        if (invc != null)
                        {
                            invc.MakeInvisible(true);
                        }
                    }
                }
            }

            /// <summary>
            /// Reverses the animator changes, then acts on the instance only when this stop matches
            /// the last outstanding play. Example: two overlapping plays raise the count to 2; the
            /// first stop leaves 1 and returns, and the second reaches 0 and stops or destroys the
            /// instance.
            /// </summary>
            public void StopFx()
            {
                if (animatorParams != null)
                {
                    foreach (var param in animatorParams)
                    {
                        param.StopOn(_animator);
                    }
                }

                _fxPlayCounter--;
                if (_fxPlayCounter > 0)
                {
                    return;
                }
                {
                    // An unmatched stop would leave -1; resetting it to 0 keeps the count right
                    // for the next play.
                    if (_fxPlayCounter < 0)
                    {
                        _fxPlayCounter = 0;
                    }
                    if (destroyType == DestroyType.DoNothing)
                    {
                        return;
                    }
                    if (_fxInstance != null)
                    {
                        if (destroyType == DestroyType.StopWithAffector)
                        {
                            _fxInstance.Stop();
                        }
                        else if (destroyType == DestroyType.DestroyWithAffector)
                        {
                            // Once the destruction has happened, Unity's null check treats
                            // _fxInstance as null, so the next play creates a new instance.
                            Destroy(_fxInstance.gameObject);
                        }
                    }
                }
            }
            #endregion
        }

        [Tooltip("element name in array")]
        public string arrayName;
        public string affectorUniqueName;
        public TextAsset affectorScript;
        public AffectorFxOptions[] particles;

        /// <summary>
        /// Passes the owner's positions and animator to every effect; it must run before
        /// OnCreation.
        /// </summary>
        public void Init(TypedPosition[] positions, Transform defaultPos, Animator animator)
        {
            foreach (AffectorFxOptions af in particles)
            {
                af.Init(positions, defaultPos, animator);
            }
        }

        /// <summary>
        /// Plays only the effects registered for the given phase.
        /// </summary>
        public void OnCreation(bool invisible, AffectorFxOptions.CreationTime creationTime)
        {
            foreach (AffectorFxOptions af in particles)
            {
                if (af.creationTime == creationTime)
                {
                    af.PlayFx(invisible);
                }   
            }
        }

        /// <summary>
        /// Stops every effect, whatever phase it was created in.
        /// </summary>
        public void OnAfterEnd(bool invisible)
        {
            foreach (AffectorFxOptions af in particles)
            {
                af.StopFx();
            }
        }
    }

    [Serializable]
    public class AbilityOption
    {
        [Serializable]
        public class AbilityFxOptions
        {
            public enum CreationTime
            {
                BeforeAbility = 0,
                AfterAbility = 100,
                BeforePrecastStart = 200,
                AfterPrecastStart = 300,
            }

            /// <summary>
            /// Unlike affector effects there is no play counter, so every StopFx applies this
            /// setting directly.
            /// </summary>
            public enum DestroyType
            {
                DoNothing = 0,
                StopWithAbility = 100,
                DestroyWithAbility = 200,
            }
            public GameObject fxPrefab;
            public PositionType fxPositionType;
            public CreationTime creationTime;
            public DestroyType destroyType;
            public bool linkToOwner;
            /// <summary>
            /// With this flag, only the owner plays the effect locally, and FXSynchUnit then
            /// replays it on other clients at the owner's position.
            /// </summary>
            public bool netSynch;
            public AnimatorParametrChanger[] animatorParams;

            #region private stuff
            
            protected ParticleSystem _fxInstance;
            protected Transform _fxPosition;
            protected Animator _animator;

            #endregion

            #region public methods

            public void Init(TypedPosition[] positions, Transform defaultPos, Animator animator)
            {
                _fxPosition = FindTypedPosition(fxPositionType, positions, defaultPos);
                _animator = animator;
            }

            /// <summary>
            /// Plays at a position and rotation received over the network; _fxPosition is still the
            /// parent when linkToOwner is set.
            /// </summary>
            public void PlaySynchFx(bool invisible, Vector3 pos, Quaternion rot)
            {
                PlayFxImpl(invisible, pos, rot, _fxPosition);
            }

            /// <summary>
            /// Reads the position and rotation of _fxPosition, so Init must have resolved it to a
            /// non-null Transform.
            /// </summary>
            public void PlayFx(bool invisible)
            {
                PlayFxImpl(invisible, _fxPosition.position, _fxPosition.rotation, _fxPosition);
            }


            /// <summary>
            /// Follows the same steps as the affector PlayFx, except that it always restarts the
            /// instance with Stop then Play, and ownerTransform only decides creation and acts as
            /// parent.
            /// </summary>
            protected void PlayFxImpl(bool invisible, Vector3 pos, Quaternion rot, Transform ownerTransform)
            {
                if (animatorParams != null)
                {
                    foreach (var param in animatorParams)
                    {
                        param.PlayOn(_animator);
                    }
                }

                if (_fxInstance == null)
                {
                    if (fxPrefab != null && ownerTransform != null)
                    {
                        GameObject newObj = Instantiate(fxPrefab, pos, rot) as GameObject;
                        
                        if(linkToOwner)
                        {
                            newObj.transform.parent = ownerTransform;
                        }

                        _fxInstance = newObj.GetComponent<ParticleSystem>();
                    }
                }
                else
                {

                    if (!linkToOwner)
                    {
                        _fxInstance.transform.position = pos;
                        _fxInstance.transform.rotation = rot;
                    }
                }

                if (_fxInstance != null)
                {
                    _fxInstance.Stop();
                    _fxInstance.Play();
                    if (invisible)
                    {
                        var invc = _fxInstance.GetComponentInChildren<IInvisibleChild>();
                        if (invc != null)
                        {
                            invc.MakeInvisible(true);
                        }
                    }
                }
            }

            /// <summary>
            /// Reverses the animator changes, then applies the destroy type at once, whatever the
            /// number of earlier plays.
            /// </summary>
            public void StopFx()
            {
                if (animatorParams != null)
                {
                    foreach (var param in animatorParams)
                    {
                        param.StopOn(_animator);
                    }
                }

                if (destroyType == DestroyType.DoNothing)
                {
                    return;
                }

                if (_fxInstance != null)
                {
                    if(destroyType == DestroyType.StopWithAbility)
                    {
                        _fxInstance.Stop();
                    }
                    else if(destroyType == DestroyType.DestroyWithAbility)
                    {
                        Destroy(_fxInstance.gameObject);
                    }
                }
            }
            #endregion
        }

        [Tooltip("element name in array")]
        public string arrayName;
        public Ability abilityPrefab;
        public AbilityFxOptions[] particles;

        /// <summary>
        /// Set through SetFxSynchUnit when FXSynchUnit starts; while it is null, netSynch effects
        /// play locally like any other.
        /// </summary>
        [HideInInspector]
        public FXSynchUnit synchUnit;


        public void Init(TypedPosition[] positions, Transform defaultPos, Animator animator)
        {
            foreach (AbilityFxOptions af in particles)
            {
                af.Init(positions, defaultPos, animator);
            }
        }

        /// <summary>
        /// On the owner, netSynch effects play locally, and one SynchFx call is made after the loop
        /// however many of them matched. On other clients they are skipped here, because they
        /// arrive through OnCreationSynch instead.
        /// </summary>
        public void OnCreation(bool invisible, AbilityFxOptions.CreationTime creationTime)
        {
            bool needSynch = false;

            foreach (AbilityFxOptions af in particles)
            {
                if (af.creationTime == creationTime)
                {
                    if(af.netSynch && synchUnit != null)
                    {
                        if (synchUnit.isOvner)
                        {
                            needSynch = true;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    af.PlayFx(invisible);
                }
            }

            if(needSynch)
            {
                synchUnit.SynchFx(this, creationTime);
            }
        }

        /// <summary>
        /// Plays only the netSynch effects of the given phase, at the position and rotation that
        /// were sent.
        /// </summary>
        public void OnCreationSynch(bool invisible, AbilityFxOptions.CreationTime creationTime, Vector3 pos, Quaternion rot)
        {
            foreach (AbilityFxOptions af in particles)
            {
                if (af.creationTime == creationTime && af.netSynch)
                {
                    af.PlaySynchFx(invisible, pos, rot);
                }               
            }
        }

        public void OnAfterEnd(bool invisible)
        {
            foreach (AbilityFxOptions af in particles)
            {
                af.StopFx();
            }
        }
    }

    #endregion

    #region public vars
    public AffectorOption[]  affectors;
    public AbilityOption[] abilities;
    #endregion

    #region static methods
    /// <summary>
    /// Returns the first entry of the given type that has a non-null Transform; otherwise it
    /// returns defaultPos, as it also does for a null array. Example: with [Head→null, Head→t1],
    /// Head gives t1 and Gun gives defaultPos.
    /// </summary>
    public static Transform FindTypedPosition(PositionType type, TypedPosition[] positions, Transform defaultPos)
    {
        if(positions == null) {
            return defaultPos;
        }

        foreach (var pos in positions) {
            if(pos.type == type && pos.pos != null) {
                return pos.pos;
            }
        }
        return defaultPos;
    }
    #endregion

    #region public methods
    public void InitAffectors(TypedPosition[] positions, Transform defaultPos , Animator animator)
    {
        foreach (var af in affectors)
        {
            af.Init(positions, defaultPos, animator);
        }
    }

    public void SetFxSynchUnit(FXSynchUnit synchUnit)
    {
        foreach (var a in abilities)
        {
            a.synchUnit = synchUnit;
        }
    }

    public void InitAbilities(TypedPosition[] positions, Transform defaultPos, Animator animator)
    {
        foreach (var ab in abilities)
        {
            ab.Init(positions, defaultPos, animator);
        }
    }


    /// <summary>
    /// First looks for an exact uniqueName match, then compares each affectorScript asset name with
    /// the affector's full type name. It returns the first option that matches, or null.
    /// </summary>
    public AffectorOption GetOption(Affector af)
    {
        if(!string.IsNullOrEmpty(af.uniqueName))
        {
            foreach(var option in affectors)
            {
                if(option.affectorUniqueName == af.uniqueName)
                {
                    return option;
                }
            }
        }
        
        Type type = af.GetType();
        if(type == null) {
            return null;
        }

        foreach (var option in affectors)
        {
            if (option.affectorScript != null && option.affectorScript.name == type.ToString())
            {
                return option;
            }
        }
        return null;
    }

    /// <summary>
    /// Compares against abilityId, or against the prefab name when that id is empty.
    /// FXSynchUnit.SynchFx builds the id it sends by the same rule, so both sides agree. A null or
    /// empty id returns null.
    /// </summary>
    public AbilityOption GetOption(string abilityId)
    {
        if (String.IsNullOrEmpty(abilityId))
        {
            return null;
        }
        foreach (var option in abilities)
        {
            if ((String.IsNullOrEmpty(option.abilityPrefab.abilityId) ? option.abilityPrefab.name : option.abilityPrefab.abilityId) == abilityId)
            {
                return option;
            }
        }
        return null;
    }

    #endregion

}
