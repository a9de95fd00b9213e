using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Represents a block of customisation data containing information about the name of each item and the number of items in a category
	/// </summary>
	[Serializable]
	public class CharacterCustomisationCategoryData
	{
		// Names with their bundle/asset path first, then item name with index number appended to the end
		public string[] itemNames;

		// How many individual items there are. Used for easy item acquisition
		public int numItems;

	}

	/// <summary>
	/// Data for a single customisation item, such as its coin cost, store ids and preview settings.
	/// </summary>
	[Serializable]
	public class CharacterCustomisationItem : MonoBehaviour
	{
		/// <summary>
		/// Store ID used for storing and making purchases
		/// </summary>
		public int storeId = -1;

		/// <summary>
		/// Store id used when this item is purchasable with real money
		/// </summary>
		public string realMoneyStoreId = string.Empty;

		public int coinCost;

		/// <summary>
		/// Used to track which individual item sets this item belongs to.
		/// </summary>
		public string itemSetName = string.Empty;

		/// <summary>
		/// Object data such as textures and materials that result in the overall entirety being for this prefab that 
		/// can be set as key-values in the prefab rather than having to set in in the texture atlas material
		/// </summary>
		public UnityEngine.Object[] objectData;

		/// <summary>
		/// Denotes a deluxe item. This can only be purchased with real money.
		/// </summary>
		[Tooltip( "Setting a single item in an item set to true with this will result in the item set as a whole being declared as a deluxe set. This means it can only be purchased with real money." )]
		public bool deluxeItem = false;

		/// <summary>
		/// The name of the prefab in the resources
		/// </summary>
		[HideInInspector]
		public string prefabName = string.Empty;

		/// <summary>
		/// A preview item that we can visualise but not actually have parented to a skeleton in this prefab.
		/// </summary>
		public GameObject previewMesh;

		/// <summary>
		/// Rotation we want to use to visualise this mesh
		/// </summary>
		public Vector3 previewItemRotation = new Vector3(20f, 160f, 0f);

		/// <summary>
		/// Position offset for visualising our preview mesh
		/// </summary>
		public Vector3 previewItemPositionOffset = new Vector3(0, 0, 1.5f);

		/// <summary>
		/// Position offset to adjust where this item appears on the purchase confirmation popup
		/// </summary>
		public Vector2 purchaseConfirmationPositionOffset = Vector2.zero;

		/// <summary>
		/// Scale we want to visualise our preview mesh using
		/// </summary>
		public float previewItemScale = 5f;
	}

	/// <summary>
	/// Represents a set of item names and the categories they belong to so that they can be easily set in the character
	/// customisation script
	/// </summary>
	[Serializable]
	public class CharacterCustomisationItemSet
	{
		public string[] setItemNames;

		public CharacterCustomisationCategory[] itemCategories;

		public bool deluxeSet;

		public string itemSetName = string.Empty;

		/// <summary>
		/// Unique id used to tie this item set to a production in app store
		/// </summary>
		public string appStoreProductId = string.Empty;

	}

	/// <summary>
	/// Easier serializable dictionary for item sets
	/// </summary>
	[Serializable]
	public class CharacterCustomisationItemSets : SerializableDictionary<string, CharacterCustomisationItemSet>
	{
	}

	/// <summary>
	/// Serializable dictionary of sound names to integer values
	/// </summary>
	[Serializable]
	public class SoundDictionary : SerializableDictionary<string, int>
	{
	}

	/// <summary>
	/// Handles the character customisation and the changing of items
	/// </summary>
	public class CharacterCustomisation : MonoBehaviour
	{
		/// <summary>
		/// Property name for fur gradient's width property. Used to set fur length based on a stat boost.
		/// </summary>
		public const string FUR_GRADIENT_WIDTH_PROPERTY_NAME = "_Width";

        /// <summary>
        /// Property name for fur gradient's offset property.
        /// </summary>
        public const string FUR_GRADIENT_OFFSET_PROPERTY_NAME = "_OffSet";

        /// <summary>
        /// File containing all item sets
        /// </summary>
        public const string ITEM_SETS_DATA_FILE_LOCATION = "CharacterCustomisation/ItemSets";

        /// <summary>
        /// Prefix to identify items completed via an item set from the app stores
        /// </summary>
        public const string APP_STORE_ID_PREFIX = "au.com.briteto.flipper.itemset.";

        /// <summary>
        /// The skinned mesh merger component that we are using
        /// </summary>
        public SkinnedMeshMerger SkinnedMeshMerger;

        /// <summary>
        /// Base body mesh we have the texture attached to
        /// </summary>
        public SkinnedMeshRenderer BaseBodyRenderer;

        /// <summary>
        /// Body mesh with alpha fur / feathers on it
        /// </summary>
        public SkinnedMeshRenderer AlphaBodyRenderer;

        /// <summary>
        /// Items currently equipped to the character
        /// </summary>
        public UnityEngine.Object[] CurrentCustomisationItems { get { return customisationItems; } }

		/// <summary>
		/// Whether we are waiting for resources to load
		/// </summary>
		public bool IsLoading { get { return 0 < loadingResourceCount; } }

		/// <summary>
		/// An array containing all customisation items that are to be destroyed on scene unload
		/// </summary>
		private UnityEngine.Object[] customisationItems = new UnityEngine.Object[(int)CharacterCustomisationCategory.Count];

        /// <summary>
        /// Cache our materials for modifying avoid continually retrieving them from lists
        /// </summary>
        private UnityEngine.Material[] materials;

		/// <summary>
		/// Used to track resources loading
		/// </summary>
		private int loadingResourceCount = 0;

		/// <summary>
		/// Cache flipper mgr so we don't need to use get accessor each time
		/// </summary>
		private FlipperManager flipperManager;


		/// <summary>
		/// Whether we have fetched our materials yet
		/// </summary>
		bool materialsSet = false;

		public void StartIdleAnimationTimer()
		{

		}

        /// <summary>
        /// Destroy the objects stored in here
        /// </summary>
        public void OnDestroy()
        {
            // Only the pet is destroyed here, because SetCustomisationItem parents pets to the
            // manager and not to this object, so they outlive it.
            if (null != customisationItems[(int)CharacterCustomisationCategory.Pet])
            {
                Destroy(customisationItems[(int)CharacterCustomisationCategory.Pet]);
            }
        }

        /// <summary>
        /// Sets the specified character customisation item to the specified item name. This will load it from resources.
        /// </summary>
        /// <param name="category">Category of item we are equipping</param>
        /// <param name="itemName">Name of our item. Used to uniquely identify the item</param>
        /// <param name="instant">Whether to load this instantly or async</param>
        /// <returns>The name of the item that we will purchase from the store</returns>
        public string SetCharacterCustomisationItem(CharacterCustomisationCategory category, string itemName, bool instant = true)
		{
			UnityEngine.Object obj = customisationItems[(int)category];

			// The equipped item's name without "(Clone)" is what gets compared with the requested
			// name and returned to the caller.
			string itemToPurchase = obj != null ? obj.name.Replace("(Clone)", string.Empty) : string.Empty;

			// Don't destroy our skin object because it is actually a copy of the humanoid's body that has already been set.
			if ( obj != null && obj.GetType() != typeof( UnityEngine.GameObject ) )	
			{
				obj = null;
			}

			// Requesting the item that is already equipped does nothing; an empty name unequips
			// the current item.
			if (itemName != itemToPurchase)
			{
				if (itemName != string.Empty)
				{
					if (instant)
                    {
                        LoadCustomisationItemInstantallyThenSet(category, itemName, (UnityEngine.GameObject)obj);
                    }
					else
                    {
						StartCoroutine(LoadCustomisationItemThenSet(category, itemName, (UnityEngine.GameObject)obj));
					}
						
				}
				else if ( obj != null )
				{
					Destroy(obj);
				}
			}

			return itemToPurchase;
		}

		/// <summary>
		/// Saves the character customisation for the character
		/// </summary>
		public void Save()
		{
			// Save the names of the objects used in the character customisation,
			// destroy the ".(Clone)" extension on the prefab
			string itemName = string.Empty;
			int totalCustomisationItems = customisationItems.Length;
			var itemsEquipped = new List<string>();

			for ( int i = 0; i < totalCustomisationItems; i++ )
			{
				// Each name has FlipperManager.CloneStringLength characters removed from its end;
				// empty slots are stored as "None", with one entry per category index.
				itemName = customisationItems[i] != null
				? customisationItems[i].name.Remove( customisationItems[i].name.Length - FlipperManager.CloneStringLength )
				: "None";

				itemsEquipped.Add(itemName);
			}
            SaveGameManager.Active.Collectables.EquippedItems = itemsEquipped.ToArray();
			SaveGameManager.Active.IsDirty = true;
		}

		/// <summary>
		/// Loads the customisation item and instantiates it instantly without delay
		/// </summary>
		private void LoadCustomisationItemInstantallyThenSet(CharacterCustomisationCategory category, string itemName, GameObject oldItem)
        {
            UnityEngine.Object item = Resources.Load<GameObject>(HelperFunctions.GetCustomisationCategoryResourcesPath(category) + itemName);
            if (oldItem != null)
            {
                Destroy(oldItem);
            }
            if (item != null)
            {
                SetCustomisationItem((GameObject)Instantiate(item), category);
            } 
        }

		/// <summary>
		/// Loads a customisation item asynchronously from resources then sets it
		/// </summary>
		private IEnumerator LoadCustomisationItemThenSet( CharacterCustomisationCategory category, string itemName, GameObject oldItem )
		{
			++loadingResourceCount;

			// The path is the category folder followed by the item name; a missing asset gives
			// null, and the slot is cleared.
			ResourceRequest resourceAsset = Resources.LoadAsync( HelperFunctions.GetCustomisationCategoryResourcesPath( category ) + itemName );
			yield return resourceAsset;

			// The old item is destroyed only after the load has finished, so it stays visible
			// while the new one loads; it is read from the slot then, since an equip that finished
			// meanwhile has replaced the one passed in.
			oldItem = customisationItems[(int)category] as GameObject;
			if ( oldItem != null )
			{
				Destroy( oldItem );
			}

			GameObject customisationItem = resourceAsset.asset == null ? null : (GameObject)Instantiate(resourceAsset.asset);

			// The count is lowered before SetCustomisationItem runs, so IsLoading is already false
			// while the item is being set.
			--loadingResourceCount;

			SetCustomisationItem(customisationItem, category);
		}

		/// <summary>
		/// Sets the customisation item. This handles all apparel, item skins and pet objects
		/// </summary>
		private void SetCustomisationItem(GameObject customisationItem, CharacterCustomisationCategory category)
		{
			if ( customisationItem != null )
			{
				// Just change the texture and material rather than loading a bundle. 
				if ( category == CharacterCustomisationCategory.Skin )
				{
					var customisationItemData = customisationItem.GetComponent<CharacterCustomisationItem>();

					// First item in this array is the material we need to apply. Second item is the alpha texture we need to change
					this.BaseBodyRenderer.material = (Material)customisationItemData.objectData[0];
					this.AlphaBodyRenderer.material = (Material)customisationItemData.objectData[1];

					customisationItem.transform.SetParent( transform, false );

					// Update the stored materials if they are being affected
					if ( materialsSet )
					{
						// The material cache is cleared because the body materials changed; the
						// next property call will gather them again.
						materials = null;
						materialsSet = false;
					}
				}
				// Clothing
				else if ( category != CharacterCustomisationCategory.Pet )
				{
					customisationItem.transform.SetParent( transform, false );

					SkinnedMeshMerger skinnedMeshMerger = customisationItem.GetComponent<SkinnedMeshMerger>();
					if ( skinnedMeshMerger != null )
					{
						// Clothing is merged onto the character's skeleton by this object's
						// SkinnedMeshMerger.
						SkinnedMeshMerger.SkinItemToSkeleton( skinnedMeshMerger );
					}
					else
					{
						Debug.LogError( customisationItem.name + " does not have a SkinnedMeshMerger component! Can't combine the meshes. Add the component pls." );
					}
				}
				// If we are loading in a pet
				else
				{
					// Make sure our pet has the pet script
					if ( customisationItem.GetComponent<Pet>() )
					{
						// Cache our flipper mgr so we don't need to use the get accessor
						if ( null == flipperManager )
						{
							flipperManager = FlipperManager.Instance;
						}
						// Pets are parented to the manager so they move independently and are not
						// tied to the character; they start at the character's position.
						customisationItem.transform.SetParent(flipperManager.transform);
						customisationItem.transform.position = transform.position;
					}
					else
					{
						Debug.LogWarning( customisationItem.name + " has no 'pet' script on them! Can't function as a pet" );
						Destroy( customisationItem );
						customisationItem = null;
					}
				}
			}
			// The slot is always overwritten, and holds null when the load failed or the pet was
			// rejected.
			customisationItems[(int)category] = customisationItem;
		}

        /// <summary>
        /// Sets a float property (single parameter) on all the materials of this customisation item prefab. (If supported).
        /// </summary>
        /// <param name="propertyName">Name of our property</param>
        /// <param name="value">New value of this property</param>
        public void SetMaterialsFloatProperty(string propertyName, float value)
        {
            // Materials are fetched lazily once and reused until a skin change resets the cache.
            if (!materialsSet)
            {
                materials = HelperFunctions.GetMaterials(gameObject);
                materialsSet = true;
            }

            for (int i = 0; i < materials.Length; i++)
            {
                // Unlike the vector version, this does not check HasProperty before setting the
                // value.
                materials[i].SetFloat(propertyName, value);
            }
        }

        /// <summary>
        /// Sets a vector property (multi parameters) on all the materials of this customisation item prefab. (If supported).
        /// </summary>
        /// <param name="propertyName">Name of our property</param>
        /// <param name="value">New value of this property</param>
        public void SetMaterialsVectorProperty(string propertyName, Vector4 value)
        {
            if (!materialsSet)
            {
                materials = HelperFunctions.GetMaterials(gameObject);
                materialsSet = true;
            }

            for (int i = 0; i < materials.Length; i++)
            {
                // Make sure the property exists so we don't get an error message.
                if (materials[i].HasProperty(propertyName))
                {
                    materials[i].SetVector(propertyName, value);
                }
            }
        }

        /// <summary>
        /// Loads and equips the penguin with the skin/outfit/acc choices that the player has saved before.
        /// </summary>
        public void LoadSavedCharacterOutfit()
        {
            // Loop through each customisation item and load the saved choice before instantiating the item
            int totalCustomisationItems = customisationItems.Length;
            string[] customisationNames = SaveGameManager.Active.Collectables.EquippedItems;
            for (int i = 0; i < totalCustomisationItems; ++i)
            {
                // The slot is cleared first so SetCharacterCustomisationItem neither compares with
                // nor destroys what was there; the save must hold at least five names.
                customisationItems[i] = null;
                SetCharacterCustomisationItem((CharacterCustomisationCategory)i, customisationNames[i], true);
            }

            // A null pet slot clears playerPet.
            GameObject petObject = customisationItems[(int)CharacterCustomisationCategory.Pet] as GameObject;
            FlipperManager.Instance.playerPet = (null != petObject) ? petObject.GetComponent<Pet>() : null;
        }

        /// <summary>
        /// Set the flipper items enabled and disabled
        /// </summary>
        /// <param name="enabled"></param>
        public void SetItemsEnabled(bool enabled)
        {
            UnityEngine.Object[] items = this.customisationItems;
            foreach (UnityEngine.Object item in items)
            {
                if (null == item)
                {
                    continue;
                }
                ((GameObject)item).SetActive(enabled);
            }
        }

        public void EquipItemSet(CharacterCustomisationItemSet itemSet)
        {
            // cache the length of the itemset array
            var itemNames = itemSet.setItemNames;
            var itemCategories = itemSet.itemCategories;
            // When the name and category arrays differ in length, nothing is equipped at all
            // rather than a mismatched pairing.
            var length = (itemNames.Length == itemCategories.Length) ? itemNames.Length : 0;

            for (var i = 0; i < length; ++i)
            {
                SetCharacterCustomisationItem(itemCategories[i], itemNames[i]);
            }
        }

    }
}
