/*
 * Singleton that stands in for Unity's per-frame messages. Objects register in up to three linked
 * lists, and Update, FixedUpdate and LateUpdate walk them in registration order, calling the
 * matching script method on each unpaused entry. A fourth list receives each TorusBehaviour from
 * its Awake, so a pause reaches objects that do not update. The add and remove methods return
 * without effect while Instance is null, and entries that test null are dropped during the update
 * walks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Briteto
{
    //This class manages the Update, FixedUpdate and LateUpdate functions for TorusBehaviours and any other class inheriting from ITorusBehaviour
    public class TorusBehaviourManager : Singleton<TorusBehaviourManager>
    {
        /// <summary>
        /// Linked lists keep calls in registration order; each add first checks Contains, so an
        /// object appears at most once per list.
        /// </summary>
        private LinkedList<ITorusBehaviour> torusBehavioursUpdate = new LinkedList<ITorusBehaviour>();
        private LinkedList<ITorusBehaviour> torusBehavioursFixedUpdate = new LinkedList<ITorusBehaviour>();
        private LinkedList<ITorusBehaviour> torusBehavioursLateUpdate = new LinkedList<ITorusBehaviour>();
        /// <summary>
        /// Filled from TorusBehaviour.Awake whether or not the object updates; only pausing walks
        /// it.
        /// </summary>
        private LinkedList<ITorusBehaviour> torusBehavioursInstanceList = new LinkedList<ITorusBehaviour>();

        //Another version of pause, where we only go through the linkedlist of things we want to pause
        public static void SetPaused(bool isPause, int pauseType)
        {
            // Reaches every listed TorusBehaviour, including disabled ones that hold no update
            // registration.
            Singleton<TorusBehaviourManager>.Instance.SetPaused(isPause, pauseType, Singleton<TorusBehaviourManager>.Instance.torusBehavioursInstanceList.First);
        }

        private void SetPaused(bool isPause, int pauseType, LinkedListNode<ITorusBehaviour> first)
        {
            // Unlike the update walks, this loop skips null entries without removing them.
            for (LinkedListNode<ITorusBehaviour> current = first; current != null; current = current.Next)
            {
                if (current.Value != null)
                    current.Value.SetPaused(isPause, pauseType);
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        // Use this for initialization
        void Start()
        {
            DontDestroy();
        }

        protected override void OnEnable() {}
        protected override void OnDisable() {}

        #region Static Methods

        public static void AddToInstanceList(ITorusBehaviour torusBehaviour)
        {
            // Calls made while Instance is null are dropped rather than queued, so an object that
            // registers before the manager exists is not added.
            if(null == Instance)
                return;

            LinkedList<ITorusBehaviour> torusBehavioursInstanceList = Instance.torusBehavioursInstanceList;
            // Duplicate adds are ignored, so repeated OnEnable calls cannot cause double updates.
            if (false == torusBehavioursInstanceList.Contains(torusBehaviour))
            {
                torusBehavioursInstanceList.AddLast(torusBehaviour);
            }
        }
        public static void RemoveFromInstanceList(ITorusBehaviour torusBehaviour)
        {
            if(null == Instance)
                return;

            LinkedList<ITorusBehaviour> torusBehavioursInstanceList = Instance.torusBehavioursInstanceList;
            // Removing an object that is not listed does nothing.
            if (torusBehavioursInstanceList.Contains(torusBehaviour))
            {
                torusBehavioursInstanceList.Remove(torusBehaviour);
            }
        }
        public static void AddUpdate(ITorusBehaviour torusBehaviour)
        {
            if(null == Instance)
                return;

            LinkedList<ITorusBehaviour> torusBehavioursUpdate = Instance.torusBehavioursUpdate;
            if (false == torusBehavioursUpdate.Contains(torusBehaviour))
            {
                torusBehavioursUpdate.AddLast(torusBehaviour);
            }
        }
        /// <summary>
        /// Opted into by subclasses from their own code, as HermiteSplineAnimator does in Awake.
        /// </summary>
        public static void AddFixedUpdate(ITorusBehaviour torusBehaviour)
        {
            if(null == Instance)
                return;

            LinkedList<ITorusBehaviour> torusBehavioursFixedUpdate = Instance.torusBehavioursFixedUpdate;
            if (false == torusBehavioursFixedUpdate.Contains(torusBehaviour))
            {
                torusBehavioursFixedUpdate.AddLast(torusBehaviour);
            }
        }
        public static void AddLateUpdate(ITorusBehaviour torusBehaviour)
        {
            if(null == Instance)
                return;

            LinkedList<ITorusBehaviour> torusBehavioursLateUpdate = Instance.torusBehavioursLateUpdate;
            if (false == torusBehavioursLateUpdate.Contains(torusBehaviour))
            {
                torusBehavioursLateUpdate.AddLast(torusBehaviour);
            }
        }
        /// <summary>
        /// Called from OnDisable by subclasses that register in OnEnable, and from
        /// TorusBehaviour.OnDestroy for all three update lists.
        /// </summary>
        public static void RemoveUpdate(ITorusBehaviour torusBehaviour)
        {
            if(null == Instance)
                return;

            LinkedList<ITorusBehaviour> torusBehavioursUpdate = Instance.torusBehavioursUpdate;
            if (torusBehavioursUpdate.Contains(torusBehaviour))
            {
                torusBehavioursUpdate.Remove(torusBehaviour);
            }
        }
        public static void RemoveFixedUpdate(ITorusBehaviour torusBehaviour)
        {
            if(null == Instance)
                return;

            LinkedList<ITorusBehaviour> torusBehavioursFixedUpdate = Instance.torusBehavioursFixedUpdate;
            if (torusBehavioursFixedUpdate.Contains(torusBehaviour))
            {
                torusBehavioursFixedUpdate.Remove(torusBehaviour);
            }
        }
        public static void RemoveLateUpdate(ITorusBehaviour torusBehaviour)
        {
            if(null == Instance)
                return;

            LinkedList<ITorusBehaviour> torusBehavioursLateUpdate = Instance.torusBehavioursLateUpdate;
            if (torusBehavioursLateUpdate.Contains(torusBehaviour))
            {
                torusBehavioursLateUpdate.Remove(torusBehaviour);
            }
        }

        #endregion

        #region Update Methods
        void Update()
        {
            // next is read before the call, so removing the current node, here or by UpdateScript
            // unregistering itself, does not break the walk.
            LinkedListNode<ITorusBehaviour> current = torusBehavioursUpdate.First, next = null;
            while (null != current)
            {
                //Keeps a reference to the current.Next object since we destroy current if the object it contains is destroyed
                next = current.Next;

                //Check if the contained object hasn't been destroyed
                if (null != current.Value)
                {
                    // Paused objects keep their place in the list and are only skipped.
                    if (!current.Value.IsPaused())
                    {
                        (current.Value).UpdateScript();
                    }
                }
                else
                    torusBehavioursUpdate.Remove(current);

                current = next;
            }
        }
        #endregion

        #region FixedUpdate Methods
        /// <summary>
        /// Same walk as Update, over the fixed-step list and on Unity's physics timestep; this is
        /// what drives HermiteSplineAnimator.
        /// </summary>
        void FixedUpdate()
        {
            LinkedListNode<ITorusBehaviour> current = torusBehavioursFixedUpdate.First, next = null;
            while (null != current)
            {
                //Keeps a reference to the current.Next object since we destroy current if the object it contains is destroyed
                next = current.Next;

                //Check if the contained object hasn't been destroyed
                if (null != current.Value)
                {
                    if (!current.Value.IsPaused())
                    {
                        (current.Value).FixedUpdateScript();
                    }
                }
                else
                    torusBehavioursFixedUpdate.Remove(current);

                current = next;
            }
        }
        #endregion

        #region LateUpdate Methods
        /// <summary>
        /// Same walk over the late-update list, after every Update of the frame.
        /// </summary>
        void LateUpdate()
        {
            LinkedListNode<ITorusBehaviour> current = torusBehavioursLateUpdate.First, next = null;
            while (null != current)
            {
                //Keeps a reference to the current.Next object since we destroy current if the object it contains is destroyed
                next = current.Next;

                //Check if the contained object hasn't been destroyed
                if (null != current.Value)
                {
                    if (!current.Value.IsPaused())
                    {
                        (current.Value).LateUpdateScript();
                    }
                }
                else
                    torusBehavioursLateUpdate.Remove(current);

                current = next;
            }
        }
        #endregion

    }
}
