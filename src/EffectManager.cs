/*
 * Pools particle effects by group and name. AddEffectGroup loads every Effect prefab under the
 * Resources path Game/Effects/Groups/<group>, makes PoolInstances inactive copies of each and
 * wraps them in a Pool. The play methods take an instance from the first pool with a matching
 * name. The one-shot and StopAndRelease paths start a coroutine that puts the instance back once
 * its particles have died. Group and effect names are lowercased throughout, so lookups ignore
 * case.
 */
namespace Briteto
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;

    public class EffectManager : Singleton<EffectManager>
    {
        /// <summary>
        /// Group name to effect name to pool; both keys are lowercase.
        /// </summary>
        private Dictionary<string,Dictionary<string, Pool<Effect>>> effectGroups;

        private Transform EffectPoolsParent;

        protected override void Awake()
        {
            base.Awake();

            this.DontDestroy();

            GameObject EffectPools = new GameObject("Effects");

            this.EffectPoolsParent = EffectPools.transform;

            this.EffectPoolsParent.transform.parent = transform;

            this.effectGroups = new Dictionary<string, Dictionary<string,Pool<Effect>>>();

        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        public void Initialise()
        {
        }

        public void AddEffectGroup(string groupName)
        {
            // Lowercased before storage so it matches the group name each instance records and
            // ReleaseEffect looks up.
            groupName = groupName.ToLower();

            if(this.effectGroups.ContainsKey(groupName))
            {
                return;
            }

            // An empty result still creates the group object and registers the group with no
            // pools, so a second call with the same name returns early.
            var effects = Resources.LoadAll<Effect>(String.Format("Game/Effects/Groups/{0}", groupName));

            if(effects == null)
            {
                return;
            };

            GameObject effectGroupObj = new GameObject(groupName);
            Transform groupTransform = effectGroupObj.transform;
            groupTransform.SetParent(this.EffectPoolsParent);

            var groupDict = new Dictionary<string, Pool<Effect>>();

            for (int i = 0; i < effects.Length; ++i)
            {   
                Effect effect = effects[i];
               
                // A count of 0 is only logged; the pool is created with no instances.
                if(effect.PoolInstances == 0)
                {
                    Debug.Log(String.Format("Effect set to 0 pool instances {0}", effect.name));
                }

                string effectName = effect.name.ToLower();

                GameObject poolGameObject = new GameObject(effectName);

                Transform transform = poolGameObject.transform;
                transform.SetParent(groupTransform);

                Effect[] effectInstances = new Effect[effect.PoolInstances];
                
                for (int instance = 0; instance < effect.PoolInstances; instance++)
                {
                    effectInstances[instance] = Instantiate(effect.gameObject).GetComponent<Effect>(); 
                                       
                    effectInstances[instance].InitialiseToPool(transform, groupName, effectName);
                }

                // Two prefabs whose names match ignoring case share one key, and the later one
                // replaces the earlier pool.
                groupDict[effectName] = new Pool<Effect>(effectInstances, GetEffectCallback, PutEffectCallback);
            }

            this.effectGroups[groupName] = groupDict;
        }

        /// <summary>
        /// Only the dictionary entry goes; the group's objects and instances stay in the scene, and
        /// releasing an instance from that group afterwards fails its dictionary lookup.
        /// </summary>
        public void RemoveEffectGroup(string name)
        {
            name = name.ToLower();
            if (this.effectGroups.ContainsKey(name))
            {
                this.effectGroups.Remove(name);
            }
         }

        /// <summary>
        /// Groups are searched in dictionary order, and the first group holding the name is used.
        /// Returns null when no pool has the name or, after logging an error, when the pool has no
        /// items left.
        /// </summary>
        private Effect CreateEffect(string name)
        {            
            name = name.ToLower();

            Pool<Effect> pool = null;

            foreach (var group in this.effectGroups)
            {
                var dict = group.Value;
                if(dict.ContainsKey(name))
                {
                    pool = dict[name];
                    break;
                }
            }

            if(pool == null)
            {
                Debug.Log(String.Format("Unable to find effect with name {0}!", name));
                return null;
            }

            Effect newEffect = null;

            if(pool.Items.Count > 0)
            {
                newEffect = pool.Get();
            }
            else
            {
                Debug.LogError(String.Format("Pool for effect {0} is exhausted, increase pool or reduce rate of spawn of this type of effect", name));
            }

            return newEffect;
        }

        /// <summary>
        /// An effect taken here goes back to its pool only if the caller passes it to
        /// StopAndRelease; the OneShot variants do that themselves.
        /// </summary>
        public Effect PlayEffect(string name)
        {
            Effect effect = this.CreateEffect(name);
            if(null != effect)
            {
                effect.Play();
            }

            return effect;
        }

        public Effect PlayEffectAtPosition(string name, Vector3 position)
        {
            Effect effect = this.CreateEffect(name);
            if (null != effect)
            {
                effect.PlayAtPosition(position);
            }

            return effect;
        }

        public Effect PlayEffectAttachedToTransform(string name, Transform tranform)
        {
            return PlayEffectAttachedToTransform(name, tranform, Vector3.zero, false);
        }
        
        public Effect PlayEffectAttachedToTransform(string name, Transform tranform, Vector3 offset, bool localSpaceOffset = false)
        {
            Effect effect = this.CreateEffect(name);
            if (null != effect)
            {
                effect.PlayAttached(tranform, offset, localSpaceOffset);
            }

            return effect;
        }
        
        public void PlayEffectOneShot(string name)
        {
            Effect effect = this.PlayEffect(name);

            if (effect != null)
            {
                this.StartCoroutine(this.ReleaseRoutine(effect));
            }

        }

        public void PlayEffectOneShotAtPosition(string name, Vector3 position)
        {
            Effect effect = this.PlayEffectAtPosition(name, position);
            
            if (effect != null)
            {
                this.StartCoroutine(this.ReleaseRoutine(effect));
            }   
        }

        public void PlayEffectOneShotAttachedToTransform(string name, Transform tranform)
        {
            this.PlayEffectOneShotAttachedToTransform(name, tranform, Vector3.zero, false);
        }

        public void PlayEffectOneShotAttachedToTransform(string name, Transform tranform, Vector3 offset, bool localSpaceOffset = false)
        {
            Effect effect = this.PlayEffectAttachedToTransform(name, tranform, offset, localSpaceOffset);

            if (effect != null)
            {
                this.StartCoroutine(this.ReleaseRoutine(effect));
            }   
         }

        /// <summary>
        /// With immediately set, Stop clears the particles, so the coroutine finds the effect
        /// finished on its first check and releases it before StartCoroutine returns; otherwise the
        /// release waits for the last particle to die.
        /// </summary>
        public void StopAndRelease(Effect effect, bool immediately = false)
        {
            effect.Stop(immediately);
            this.StartCoroutine(this.ReleaseRoutine(effect));
        }

        private void ReleaseEffect(Effect effect)
        {            
            this.effectGroups[effect.GroupName][effect.PoolName].Put(effect);
        }

        /// <summary>
        /// Polls once per frame; the effect goes back to the pool named by its recorded group and
        /// pool names, whose Put callback calls KillAndReset.
        /// </summary>
        IEnumerator ReleaseRoutine(Effect effect)
        {
            while (effect != null && !effect.IsFinished())
            {
                yield return null;
            }

            this.ReleaseEffect(effect);
        }

        /// <summary>
        /// Pool callback on take: reactivates the parked instance.
        /// </summary>
        void GetEffectCallback(Effect effect)
        {
            effect.gameObject.SetActive(true);
        }

        void PutEffectCallback(Effect effect)
        {       
            effect.KillAndReset();
        }
    }
}
