/*
 * After placement, builds a two-layer waterfall. Two meshes run from the prop's position up to a
 * computed height, with the back layer 0.25 further in z. Each mesh is textured with a theme-named
 * material loaded asynchronously from Resources. A coroutine polls both loads each frame and
 * builds each mesh as its material arrives. Only when both meshes exist does it start a looping 3D
 * waterfall sound, which OnDestroy hands back to the AudioManager.
 */
using UnityEngine;
using System.Collections;

namespace Briteto {
	public class WaterfallProp : BaseProp {
		/// <summary>
		/// Arguments for one HelperFunctions.CreateMeshBetweenTwoPoints call.
		/// </summary>
		public struct MeshHolder {
			public Vector3 StartPosition;
			public Vector3 EndPosition;
			public float IntervalDistance;
			public float MeshThickness;
			public string MeshName;

			public MeshHolder (Vector3 startPos, Vector3 endPos, float interval, float thickness, string name) {
				StartPosition = startPos;
				EndPosition = endPos;
				IntervalDistance = interval;
				MeshThickness = thickness;
				MeshName = name;
			}
		}

		public GameObject[] WaterfallObjects { get; set; }

		private const float MIN_WATERFALL_HEIGHT = 8f;
		private AudioSource waterfallAudioSource = null;
		/// <summary>
		/// The sound is audible from 0.5 to 20 units.
		/// </summary>
		private Vector2 waterfallAudioMinMaxDist = new Vector2 (.5f, 20f);

		public override void PropLoaded () {
			base.PropLoaded ();
			StartCoroutine (GenerateWaterfallCoroutine ());
		}

		protected override void OnDestroy () {
			// Release sound
			if(null != waterfallAudioSource) {
				Singleton<AudioManager>.Instance.ReleaseSound(waterfallAudioSource);
			}
		}

		protected IEnumerator GenerateWaterfallCoroutine () {
			WaterfallObjects = new GameObject[2];
			ResourceRequest[] requests = new ResourceRequest[2];
			MeshHolder[] meshHolders = new MeshHolder[2];

			Vector3 startPosition = transform.position;
			Vector3 targetHeight = startPosition;
			// The top sits (8 + mid-marker y) × 3 above the prop: with the prop at y 0 and the
			// marker at y 2, it reaches y 30.
			targetHeight.y = targetHeight.y + (MIN_WATERFALL_HEIGHT + currentLevel.midPosition.transform.position.y) * 3f;

			meshHolders [0] = new MeshHolder (startPosition, targetHeight, 2f, 1f, "WaterfallFront");
			meshHolders [1] = new MeshHolder (startPosition + new Vector3 (0f, 0f, .25f), targetHeight + new Vector3 (0f, 0f, .25f), 2f, 1f, "WaterfallBack");

			// The enum name forms the path, e.g. World_00 gives
			// Materials/Waterfall/World_00_Waterfall02. The front layer uses 02 and the back layer
			// 01.
			requests [0] = Resources.LoadAsync ("Materials/Waterfall/" + theme+"_Waterfall02");
			requests [1] = Resources.LoadAsync ("Materials/Waterfall/" + theme+"_Waterfall01");

			// Counts the meshes still to build; the loop yields a frame at a time until it reaches
			// zero.
			int counter = meshHolders.Length;

			while (counter > 0) {
				for (int i = 0; i < meshHolders.Length; i++) {
					// The null check builds each mesh only once, even though finished requests
					// stay done.
					if (requests [i].isDone && WaterfallObjects [i] == null) {
						Material waterfallMaterial = requests [i].asset as Material;

						WaterfallObjects [i] = HelperFunctions.CreateMeshBetweenTwoPoints (meshHolders [i].StartPosition, meshHolders [i].EndPosition, meshHolders [i].IntervalDistance, meshHolders [i].MeshThickness, meshHolders [i].MeshName, ref waterfallMaterial);

						// Parenting lets the meshes be destroyed along with the prop.
						WaterfallObjects [i].transform.parent = transform;

						counter--;
					}
				}

				yield return null;
			}

			waterfallAudioSource = FlipperAudioManager.Instance.PlaySoundPersistant ("OBJ_waterfall_loop");
			if (waterfallAudioSource) {
				waterfallAudioSource.transform.position = transform.position;
				waterfallAudioSource.loop = true;
				waterfallAudioSource.spatialBlend = 1.0f;
				waterfallAudioSource.minDistance = waterfallAudioMinMaxDist.x;
				waterfallAudioSource.maxDistance = waterfallAudioMinMaxDist.y;
			}
		}
	}
}
