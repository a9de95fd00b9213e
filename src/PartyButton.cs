/*
 * Shows the party-room button's state for the current level theme. OnEnable activates the matching
 * mailbox, spawns a balloon under each locator whose party item is unlocked, tints the balloons,
 * and plays the music notes only when every checked item is unlocked. OnDisable stops the notes
 * and destroys each balloon along with its material, so each enable starts again from an empty
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Briteto {
	public class PartyButton : MonoBehaviour {
		public GameObject[] MailBoxes;
		public GameObject[] WorldBalloonPrefabs;
		public ParticleSystem MusicNotes;
		public GameObject[] BalloonLocators;
		private FlipperManager flipperManager;

		private List<GameObject> balloons;
		/// <summary>
		/// Palette for the balloons; ColourObjects picks one entry per balloon by that balloon's
		/// position in the list.
		/// </summary>
		public readonly Color32[] Balloon_Colours = new Color32[] {
			new Color32(255, 182, 244, 255),
			new Color32(255, 131, 131, 255),
			new Color32(255, 131, 241, 255),
			new Color32(131, 255, 255, 255),
			new Color32(107, 255, 163, 255),
			new Color32( 93, 127, 253, 255),
			new Color32(235, 255,  51, 255),
			new Color32(255, 188,  13, 255),
			new Color32(  0, 214,  10, 255),
			new Color32(188,   0, 255, 255),
			new Color32(178, 255,   0, 255),
			new Color32(  0, 255, 255, 255),
		};

		void OnEnable() {
			balloons = new List<GameObject>();
			flipperManager = FlipperManager.Instance;
			FlipperLevelManager.LevelTheme theme = flipperManager.CurrentLevelTheme;

			int themeIndex = (int)theme;
			for(int i = 0; i < MailBoxes.Length; ++i) {
				// The theme enum value is used directly as an index, so MailBoxes and
				// WorldBalloonPrefabs must be ordered by theme.
				MailBoxes[i].SetActive(i == themeIndex);
			}

			bool[] partyItemIndicies = SaveGameManager.Active.GetPartyItemsUnlocked(theme);
			// Starts true only when there is saved data; any locked entry in the first minSize
			// slots clears it. Example: flags [true, true, false] with three locators give two
			// balloons and no music notes.
			bool completePartyMode = partyItemIndicies.Length > 0;

			int minSize = Mathf.Min(partyItemIndicies.Length, BalloonLocators.Length);
			for(int i = 0; i < minSize; ++i) {
				if(partyItemIndicies[i]) {
					GameObject balloonObject = Instantiate(WorldBalloonPrefabs[themeIndex]);
					balloonObject.transform.parent = BalloonLocators[i].transform;
					balloonObject.transform.localScale = Vector3.one;
					balloonObject.transform.localPosition = Vector3.zero;
					balloonObject.transform.localRotation = Quaternion.Euler(Vector3.zero);

					Animator animator = balloonObject.GetComponent<Animator>();
					if(animator) {
						// stagger the balloons
						animator.speed = Random.Range(0.5f, 0.6f);
					}

					balloons.Add(balloonObject);
				} else {
					completePartyMode = false;
				}
			}

			// Runs once all balloons exist, and each balloon gets a new material of its own.
			ColourObjects(ref balloons, Balloon_Colours);

			if(completePartyMode) {
				MusicNotes.Play();
			} else {
				MusicNotes.Stop();
				MusicNotes.Clear();
			}
		}

		void OnDisable() {
			MusicNotes.Stop();
			MusicNotes.Clear();

			for(int i = 0; i < balloons.Count; ++i) {
				// Its colour material, made for it in ColourObjects, goes with it.
				Destroy(balloons[i].GetComponentInChildren<Renderer>(true).sharedMaterial);
				Destroy(balloons[i]);
			}
			balloons.Clear();
		}

		static void ColourObjects(ref List<GameObject> objects, Color32[] colours) {
			HelperFunctions.ShuffleArray(ref colours);
			for(int i = 0; i < objects.Count; ++i) {
				Renderer[] rendererChildren = objects[i].GetComponentsInChildren<Renderer>();
				Material colourMat = new Material(rendererChildren[0].sharedMaterial);
				colourMat.color = colours[i];
				for(int j = 0; j < rendererChildren.Length; ++j) {
					rendererChildren[j].material = colourMat;
				}
			}
		}

	}
}
