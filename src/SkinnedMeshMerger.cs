/*
 * Rebinds an item's skinned mesh onto this object's skeleton by matching bone names.
 * SkinItemToSkeleton maps names to this renderer's bones and, with findWeightlessBones, to every
 * transform under rootBone. It then replaces each of the item's bones with the same-named
 * transform and parents the item here. Null or unmatched bones become null entries and are logged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Briteto
{
	[System.Serializable]
	public class SkinnedMeshMerger : MonoBehaviour
	{
		public SkinnedMeshRenderer skinnedMeshRenderer;
		public bool findWeightlessBones = false;

		public void SkinItemToSkeleton(SkinnedMeshMerger item)
		{
			Dictionary<string, Transform> boneMap = new Dictionary<string, Transform>();

			foreach (Transform bone in skinnedMeshRenderer.bones)
			{
				// If two bones share a name, the last one wins.
				boneMap[bone.gameObject.name] = bone;
			}

			if (findWeightlessBones && skinnedMeshRenderer.rootBone != null)
			{
				FindWeightlessBonesRecursive(skinnedMeshRenderer.rootBone, ref boneMap);
			}

			Transform[] boneArray = item.skinnedMeshRenderer.bones;
			// A fresh array, so any bone not found is left null.
			Transform[] updatedBoneArray = new Transform[boneArray.Length];

			for (int i = 0; i < boneArray.Length; i++)
			{
				Transform bone = boneArray[i];
				if (bone == null)
				{
					Debug.LogError(item.skinnedMeshRenderer.name + " has invalid bone at index: " + i);
				}
				else if (!boneMap.TryGetValue(bone.name, out updatedBoneArray[i]))
				{
					Debug.Log("Unable to map bone \"" + bone.name + "\" from " + item.skinnedMeshRenderer.name + " to target skeleton.");
				}
			}

			item.skinnedMeshRenderer.bones = updatedBoneArray;
			item.transform.parent = transform;
		}

		#region Private Functions
		private void FindWeightlessBonesRecursive(Transform bone, ref Dictionary<string, Transform> boneMap)
		{
			var childCount = bone.childCount;
			for (var i = 0; i < childCount; i++)
			{
				FindWeightlessBonesRecursive(bone.GetChild(i), ref boneMap);
			}
			// Skinned bones take priority; a hierarchy transform is added only when its name is
			// not already mapped.
			if (!boneMap.ContainsKey(bone.name))
			{
				boneMap[bone.name] = bone;
			}
		}

		#endregion
	}
}
