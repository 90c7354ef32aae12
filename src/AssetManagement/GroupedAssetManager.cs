/*
 * Tracks which named groups hold each addressable asset, so assets can be loaded or instantiated
 * under a group, awaited per group or all together, and released when the last holder lets go.
 * Every grouped load first records the asset's runtime key and group in a dictionary of
 * GroupedAssetData, then goes straight to the base AssetManager's loader. Loads that reach the
 * overridden LoadAsset instead mark the key as ungrouped. The base unloader runs for an asset only
 * once it is neither ungrouped nor held by any group, and both Unload(group) and the UnloadAsset
 * override check this through IsAssetInUseAnywhere. The generic subclass keeps a second dictionary
 * for a game's own group enum and widens that check and the all-groups wait to cover it, while the
 * callback and collection overloads are fire-and-forget wrappers over the task-returning ones.
 */
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;


namespace Galnefen.AssetManagement
{
	/// <summary>
	/// Keys in ungroupedAssets and in the grouped dictionaries are the reference's RuntimeKey cast
	/// to string; once loaded, the same keys are expected in the base class's assets dictionary,
	/// and the wait methods fault if one is missing.
	/// </summary>
	public class GroupedAssetManager : AssetManager
	{
		/// <summary>
		/// Receives the loaded or instantiated asset once its task completes; only the async void
		/// overloads use it.
		/// </summary>
		public delegate void LoadCallback<AssetType>(AssetType asset);


		#region -Fields and Properties-
		// Asset references are stored as both grouped and ungrouped, because some assets
		// never get put into a group, and always stay loaded. So we take
		// advantage of the grouped assets API even for those
		HashSet<string> ungroupedAssets = new HashSet<string>();
		/// <summary>
		/// Maps runtime key to the asset's reference and the built-in groups holding it. Unload
		/// drops an entry once its set empties, which also resets its counted-as-loaded flag for
		/// any later reload.
		/// </summary>
		Dictionary<string, GroupedAssetData<AssetGroup>> groupedAssets = new Dictionary<string, GroupedAssetData<AssetGroup>>();
		#endregion -Fields and Properties-


		/// <summary>
		/// Per-asset record used by both the built-in and the game-specific dictionaries; it is
		/// generic over the group enum so one class serves both.
		/// </summary>
		protected class GroupedAssetData<GroupEnum>
		{
			/// <summary>
			/// Set the first time a wait method includes this asset, so each entry adds to a
			/// returned count at most once, across WaitUntilLoaded and WaitUntilAllGroupsLoaded
			/// alike.
			/// </summary>
			public bool hasBeenCountedAsLoadedBefore;
			/// <summary>
			/// Kept so Unload can hand the reference to the in-use check and the base unloader
			/// without rebuilding it from the key.
			/// </summary>
			public AssetReference reference;
			/// <summary>
			/// Groups currently holding the asset; as a HashSet it records a group once even when
			/// the same asset is loaded into it repeatedly.
			/// </summary>
			public HashSet<GroupEnum> groups;
		}


		#region -Loading Methods-
		// Arrays ---------------------------
		public Task<AssetType[]> Load<AssetType>(IEnumerable<string> addresses, AssetGroup group, string assetTypeHint = null)
			where AssetType : Object
		{
			// WhenAll keeps input order in the result array whatever order the loads finish in;
			// Select is lazy, so each load starts as WhenAll enumerates the sequence.
			return Task.WhenAll(addresses.Select(address => Load<AssetType>(address, group, assetTypeHint)));
		}


		public Task<AssetType[]> Load<AssetType>(IEnumerable<AssetReference> references, AssetGroup group, string assetTypeHint = null)
			where AssetType : Object
		{
			return Task.WhenAll(references.Select(reference => Load<AssetType>(reference, group, assetTypeHint)));
		}


		// Callbacks ------------------------
		public async void Load<AssetType>(string address, AssetGroup group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			// async void gives the caller nothing to await, so the callback is the only sign the
			// load finished; a failing load raises its exception on the captured synchronization
			// context instead of returning it to the caller.
			var asset = await Load<AssetType>(address, group, assetTypeHint);
			callback(asset);
		}


		public async void Load<AssetType>(AssetReference reference, AssetGroup group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Load<AssetType>(reference, group, assetTypeHint);
			callback(asset);
		}


		/// <summary>
		/// Starts one fire-and-forget load per address and returns without waiting; callbacks run
		/// in completion order, not input order.
		/// </summary>
		public void Load<AssetType>(IEnumerable<string> addresses, AssetGroup group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var address in addresses)
				Load<AssetType>(address, group, callback, assetTypeHint);
		}


		public void Load<AssetType>(IEnumerable<AssetReference> references, AssetGroup group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var reference in references)
				Load<AssetType>(reference, group, callback, assetTypeHint);
		}


		// Load Into Collections ------------
		public async void LoadInto<AssetType>(string address, AssetGroup group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			// The asset is added only after its load completes, so the collection fills in
			// completion order.
			var asset = await Load<AssetType>(address, group, assetTypeHint);
			collection.Add(asset);
		}


		public async void LoadInto<AssetType>(AssetReference reference, AssetGroup group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Load<AssetType>(reference, group, assetTypeHint);
			collection.Add(asset);
		}


		/// <summary>
		/// Returns once every load has been started, without waiting for any asset to be added.
		/// </summary>
		public void LoadInto<AssetType>(IEnumerable<string> addresses, AssetGroup group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var address in addresses)
				LoadInto<AssetType>(address, group, collection, assetTypeHint);
		}


		public void LoadInto<AssetType>(IEnumerable<AssetReference> references, AssetGroup group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var reference in references)
				LoadInto<AssetType>(reference, group, collection, assetTypeHint);
		}


		// Load/Instantiate Asset/GameObject behind reference -----
		public Task<AssetType> Load<AssetType>(string address, AssetGroup group, string assetTypeHint = null)
			where AssetType : Object
		{
			// Wraps the address in a new AssetReference for the key and also passes the address to
			// the base loader; the reference overload below passes null for it.
			return LoadGroupedAsset<AssetType, AssetGroup>(new AssetReference(address), address, group, groupedAssets, assetTypeHint).loadAssetTask;
		}


		public Task<AssetType> Load<AssetType>(AssetReference reference, AssetGroup group, string assetTypeHint = null)
			where AssetType : Object
		{
			return LoadGroupedAsset<AssetType, AssetGroup>(reference, null, group, groupedAssets, assetTypeHint).loadAssetTask;
		}


		public Task<AssetType> Instantiate<AssetType>(string address, AssetGroup group, string assetTypeHint = null)
			where AssetType : Object
		{
			// Loads under the group as a GameObject whatever AssetType is, then hands that load
			// data to the base class's InstantiateAsset, which yields the AssetType result. The
			// group tracks the loaded asset's key, not the instance.
			var loadAsset = LoadGroupedAsset<GameObject, AssetGroup>(new AssetReference(address), address, group, groupedAssets, assetTypeHint);
			return InstantiateAsset<AssetType>(loadAsset);
		}


		public Task<AssetType> Instantiate<AssetType>(AssetReferenceGameObject reference, AssetGroup group, string assetTypeHint = null)
			where AssetType : Object
		{
			var loadAsset = LoadGroupedAsset<GameObject, AssetGroup>(reference, null, group, groupedAssets, assetTypeHint);
			return InstantiateAsset<AssetType>(loadAsset);
		}


		// Arrays ---------------------------
		public Task<AssetType[]> Instantiate<AssetType>(IEnumerable<string> addresses, AssetGroup group, string assetTypeHint = null)
			where AssetType : Object
		{
			// Results follow the input order of the addresses.
			return Task.WhenAll(addresses.Select(address => Instantiate<AssetType>(address, group, assetTypeHint)));
		}


		public Task<AssetType[]> Instantiate<AssetType>(IEnumerable<AssetReferenceGameObject> references, AssetGroup group, string assetTypeHint = null)
			where AssetType : Object
		{
			return Task.WhenAll(references.Select(reference => Instantiate<AssetType>(reference, group, assetTypeHint)));
		}


		// Callbacks ------------------------
		public async void Instantiate<AssetType>(string address, AssetGroup group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Instantiate<AssetType>(address, group, assetTypeHint);
			callback(asset);
		}


		public async void Instantiate<AssetType>(AssetReferenceGameObject reference, AssetGroup group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Instantiate<AssetType>(reference, group, assetTypeHint);
			callback(asset);
		}


		public void Instantiate<AssetType>(IEnumerable<string> addresses, AssetGroup group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var address in addresses)
				Instantiate<AssetType>(address, group, callback, assetTypeHint);
		}


		public void Instantiate<AssetType>(IEnumerable<AssetReferenceGameObject> references, AssetGroup group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var reference in references)
				Instantiate<AssetType>(reference, group, callback, assetTypeHint);
		}


		// Instantiate Into Collections -----
		public async void InstantiateInto<AssetType>(string address, AssetGroup group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Instantiate<AssetType>(address, group, assetTypeHint);
			collection.Add(asset);
		}


		public async void InstantiateInto<AssetType>(AssetReferenceGameObject reference, AssetGroup group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Instantiate<AssetType>(reference, group, assetTypeHint);
			collection.Add(asset);
		}


		public void InstantiateInto<AssetType>(IEnumerable<string> addresses, AssetGroup group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var address in addresses)
				InstantiateInto<AssetType>(address, group, collection, assetTypeHint);
		}


		public void InstantiateInto<AssetType>(IEnumerable<AssetReferenceGameObject> references, AssetGroup group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var reference in references)
				InstantiateInto<AssetType>(reference, group, collection, assetTypeHint);
		}
		#endregion -Loading Methods-


		#region -Waiting/Unload Methods-
		/// <summary>
		/// Counts the group's assets being waited on for the first time, not the ones loaded. With
		/// A and B in a group, the first call returns 2, a repeat returns 0, and adding C then
		/// gives 1.
		/// </summary>
		public Task<int> WaitUntilLoaded(AssetGroup group)
		{
			return WaitUntilLoaded(group, groupedAssets);
		}


		/// <summary>
		/// Virtual so the generic subclass can fold its own groups into the same wait.
		/// </summary>
		public virtual Task<int> WaitUntilAllGroupsLoaded()
		{
			return WaitUntilAllGroupsLoaded(groupedAssets);
		}


		/// <summary>
		/// Returns how many assets the base unloader actually released; assets still held by
		/// another group or as ungrouped stay loaded and are not counted.
		/// </summary>
		public int Unload(AssetGroup group)
		{
			return Unload(group, groupedAssets);
		}
		#endregion -Waiting Methods-


		#region -Override Methods-
		/// <summary>
		/// Runs for any call that reaches LoadAsset. The grouped methods skip it by calling
		/// ActuallyLoadAsset, so only loads outside the grouped API mark the key as ungrouped,
		/// which keeps group unloads from releasing them.
		/// </summary>
		protected override AssetData<AssetType> LoadAsset<AssetType>(AssetReference reference, string address, string assetTypeHint = null)
		{
			// RuntimeKey must be a string here; otherwise the cast throws InvalidCastException.
			var runtimeKey = (string)reference.RuntimeKey;

			if (!ungroupedAssets.Contains(runtimeKey))
				ungroupedAssets.Add(runtimeKey);

			return ActuallyLoadAsset<AssetType>(reference, address, assetTypeHint);
		}


		/// <summary>
		/// Loads through the base class without the ungrouped bookkeeping; LoadGroupedAsset relies
		/// on this.
		/// </summary>
		protected AssetData<AssetType> ActuallyLoadAsset<AssetType>(AssetReference reference, string address, string assetTypeHint = null)
			where AssetType : Object
		{
			return base.LoadAsset<AssetType>(reference, address, assetTypeHint);
		}


		/// <summary>
		/// Handles only ungrouped assets. The key leaves the ungrouped set, then the base unloader
		/// runs only if no group still holds the asset. An asset held only by groups returns false
		/// and stays loaded, and Unload(group) is what frees it.
		/// </summary>
		protected override bool UnloadAsset(AssetReference reference)
		{
			var runtimeKey = (string)reference.RuntimeKey;

			if (ungroupedAssets.Contains(runtimeKey))
			{
				// Removed before the in-use check, because otherwise the asset's own ungrouped
				// entry would always count as a use.
				ungroupedAssets.Remove(runtimeKey);

				// Returns true only when the base unloader reports success.
				if (!IsAssetInUseAnywhere(reference) && ActuallyUnloadAsset(reference))
					return true;
			}
			return false;
		}


		/// <summary>
		/// Unloads with no group checks, so callers test IsAssetInUseAnywhere first.
		/// </summary>
		protected bool ActuallyUnloadAsset(AssetReference reference)
		{
			return base.UnloadAsset(reference);
		}


		/// <summary>
		/// In use means ungrouped, or held by at least one built-in group. An entry whose group set
		/// is empty counts as unused, and Unload relies on this before it removes such entries.
		/// </summary>
		protected virtual bool IsAssetInUseAnywhere(AssetReference reference)
		{
			var runtimeKey = (string)reference.RuntimeKey;

			return ungroupedAssets.Contains(runtimeKey) || (groupedAssets.ContainsKey(runtimeKey) && groupedAssets[runtimeKey].groups.Count > 0);
		}
		#endregion -Override Methods-


		#region -Utility Methods-
		/// <summary>
		/// Records the group against the key before starting the load, so a wait or unload issued
		/// right afterwards already sees the asset in the group. For an asset already tracked, it
		/// only adds the group.
		/// </summary>
		protected AssetData<AssetType> LoadGroupedAsset<AssetType, GroupEnum>(AssetReference reference, string address, GroupEnum group, Dictionary<string, GroupedAssetData<GroupEnum>> assets, string assetTypeHint = null)
			where AssetType : Object
		{
			var runtimeKey = (string)reference.RuntimeKey;

			if (!assets.ContainsKey(runtimeKey))
				assets.Add(runtimeKey, new GroupedAssetData<GroupEnum> { reference = reference, groups = new HashSet<GroupEnum>() });

			if (!assets[runtimeKey].groups.Contains(group))
				assets[runtimeKey].groups.Add(group);

			return ActuallyLoadAsset<AssetType>(reference, address, assetTypeHint);
		}


		/// <summary>
		/// Serves both the built-in and the game-specific dictionaries; this.assets is the base
		/// class's dictionary of loads, separate from the assets parameter.
		/// </summary>
		protected async Task<int> WaitUntilLoaded<GroupEnum>(GroupEnum group, Dictionary<string, GroupedAssetData<GroupEnum>> assets)
		{
			int numAssetsLoaded = 0;
			var loadPromises = new List<Task>();

			foreach (var runtimeKey in assets.Keys)
			{
				var assetData = assets[runtimeKey];

				if (assetData.groups.Contains(group))
				{
					// The throw comes before any await, but because the method is async it faults
					// the returned task rather than throwing from the call.
					if (!this.assets.ContainsKey(runtimeKey))
						throw new AssetLoadException($"Asset group \"{group}\" contains a reference to an asset with runtime key \"{runtimeKey}\" that doesn't exist in the AssetManager's list of assets");

					var foundAsset = this.assets[runtimeKey];
					loadPromises.Add(foundAsset.loadProgressTask);
					// The flag is set when the asset is queued, before its load finishes, so a
					// second wait started meanwhile won't count it again.
					if (!assetData.hasBeenCountedAsLoadedBefore)
					{
						numAssetsLoaded++;
						assetData.hasBeenCountedAsLoadedBefore = true;
					}
				}
			}

			// If any load task faults, awaiting WhenAll rethrows and no count is returned.
			await Task.WhenAll(loadPromises);
			return numAssetsLoaded;
		}


		/// <summary>
		/// Same as WaitUntilLoaded, but over every key in the dictionary regardless of group.
		/// </summary>
		protected async Task<int> WaitUntilAllGroupsLoaded<GroupEnum>(Dictionary<string, GroupedAssetData<GroupEnum>> assets)
		{
			int numAssetsLoaded = 0;
			var loadPromises = new List<Task>();

			foreach (var runtimeKey in assets.Keys)
			{
				var assetData = assets[runtimeKey];

				if (!this.assets.ContainsKey(runtimeKey))
					throw new AssetLoadException($"Asset with runtime key \"{runtimeKey}\" exists in the GroupedAssetManager but doesn't exist in the AssetManager's list of assets");

				var foundAsset = this.assets[runtimeKey];
				loadPromises.Add(foundAsset.loadProgressTask);
				if (!assetData.hasBeenCountedAsLoadedBefore)
				{
					numAssetsLoaded++;
					assetData.hasBeenCountedAsLoadedBefore = true;
				}
			}

			await Task.WhenAll(loadPromises);
			return numAssetsLoaded;
		}


		/// <summary>
		/// Example: A sits in groups Menu and Level, B only in Menu. Unload(Menu) leaves A held by
		/// Level, so it stays loaded and uncounted, while B is released if the base unloader
		/// succeeds; the call returns 1 and B's entry is removed.
		/// </summary>
		protected int Unload<GroupEnum>(GroupEnum group, Dictionary<string, GroupedAssetData<GroupEnum>> assets)
		{
			int numUnloaded = 0;
			var runtimeKeysToRemove = new List<string>();

			// Keys to drop are collected and removed after the loop, since removing from a
			// Dictionary while enumerating its Keys throws.
			foreach (var runtimeKey in assets.Keys)
			{
				var assetData = assets[runtimeKey];

				if (assetData.groups.Contains(group))
				{
					assetData.groups.Remove(group);
					// An entry with no groups left is dropped even if the asset stays loaded as
					// ungrouped; the ungrouped set still tracks it.
					if (assetData.groups.Count == 0)
						runtimeKeysToRemove.Add(runtimeKey);

					// Checked while the emptied entry is still in the dictionary; the in-use test
					// treats an empty group set as unused.
					if (!IsAssetInUseAnywhere(assetData.reference) && ActuallyUnloadAsset(assetData.reference))
					{
						numUnloaded++;
					}
				}
			}

			foreach (var runtimeKey in runtimeKeysToRemove)
				assets.Remove(runtimeKey);

			return numUnloaded;
		}
		#endregion -Utility Methods-
	}

	/// <summary>
	/// Adds a parallel set of groups keyed by the game's own enum. Both dictionaries share the base
	/// class's loads, so one asset can be held by built-in and game groups at once.
	/// </summary>
	public class GroupedAssetManager<GameSpecificGroupEnum> : GroupedAssetManager
	{
		#region -Fields and Properties-
		/// <summary>
		/// Kept apart from groupedAssets so game groups never mix with AssetGroup values; Unload
		/// removes an entry when its last game group goes.
		/// </summary>
		Dictionary<string, GroupedAssetData<GameSpecificGroupEnum>> gameSpecificGroupedAssets = new Dictionary<string, GroupedAssetData<GameSpecificGroupEnum>>();
		#endregion -Fields and Properties-


		#region -Loading Methods-
		// Arrays ---------------------------
		public Task<AssetType[]> Load<AssetType>(IEnumerable<string> addresses, GameSpecificGroupEnum group, string assetTypeHint = null)
			where AssetType : Object
		{
			return Task.WhenAll(addresses.Select(address => Load<AssetType>(address, group, assetTypeHint)));
		}


		public Task<AssetType[]> Load<AssetType>(IEnumerable<AssetReference> references, GameSpecificGroupEnum group, string assetTypeHint = null)
			where AssetType : Object
		{
			return Task.WhenAll(references.Select(reference => Load<AssetType>(reference, group, assetTypeHint)));
		}


		// Callbacks ------------------------
		public async void Load<AssetType>(string address, GameSpecificGroupEnum group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Load<AssetType>(address, group, assetTypeHint);
			callback(asset);
		}


		public async void Load<AssetType>(AssetReference reference, GameSpecificGroupEnum group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Load<AssetType>(reference, group, assetTypeHint);
			callback(asset);
		}


		public void Load<AssetType>(IEnumerable<string> addresses, GameSpecificGroupEnum group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var address in addresses)
				Load<AssetType>(address, group, callback, assetTypeHint);
		}


		public void Load<AssetType>(IEnumerable<AssetReference> references, GameSpecificGroupEnum group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var reference in references)
				Load<AssetType>(reference, group, callback, assetTypeHint);
		}


		// Load Into Collections ------------
		public async void LoadInto<AssetType>(string address, GameSpecificGroupEnum group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Load<AssetType>(address, group, assetTypeHint);
			collection.Add(asset);
		}


		public async void LoadInto<AssetType>(AssetReference reference, GameSpecificGroupEnum group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Load<AssetType>(reference, group, assetTypeHint);
			collection.Add(asset);
		}


		public void LoadInto<AssetType>(IEnumerable<string> addresses, GameSpecificGroupEnum group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var address in addresses)
				LoadInto<AssetType>(address, group, collection, assetTypeHint);
		}


		public void LoadInto<AssetType>(IEnumerable<AssetReference> references, GameSpecificGroupEnum group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var reference in references)
				LoadInto<AssetType>(reference, group, collection, assetTypeHint);
		}


		// Load/Instantiate Asset/GameObject behind reference -----
		public Task<AssetType> Load<AssetType>(string address, GameSpecificGroupEnum group, string assetTypeHint = null)
			where AssetType : Object
		{
			// Same path as the built-in overloads, but the group is recorded in
			// gameSpecificGroupedAssets.
			return LoadGroupedAsset<AssetType, GameSpecificGroupEnum>(new AssetReference(address), address, group, gameSpecificGroupedAssets, assetTypeHint).loadAssetTask;
		}


		public Task<AssetType> Load<AssetType>(AssetReference reference, GameSpecificGroupEnum group, string assetTypeHint = null)
			where AssetType : Object
		{
			return LoadGroupedAsset<AssetType, GameSpecificGroupEnum>(reference, null, group, gameSpecificGroupedAssets, assetTypeHint).loadAssetTask;
		}


		public Task<AssetType> Instantiate<AssetType>(string address, GameSpecificGroupEnum group, string assetTypeHint = null)
			where AssetType : Object
		{
			var loadAsset = LoadGroupedAsset<GameObject, GameSpecificGroupEnum>(new AssetReference(address), address, group, gameSpecificGroupedAssets, assetTypeHint);
			return InstantiateAsset<AssetType>(loadAsset);
		}


		public Task<AssetType> Instantiate<AssetType>(AssetReferenceGameObject reference, GameSpecificGroupEnum group, string assetTypeHint = null)
			where AssetType : Object
		{
			var loadAsset = LoadGroupedAsset<GameObject, GameSpecificGroupEnum>(reference, null, group, gameSpecificGroupedAssets, assetTypeHint);
			return InstantiateAsset<AssetType>(loadAsset);
		}


		// Arrays ---------------------------
		public Task<AssetType[]> Instantiate<AssetType>(IEnumerable<string> addresses, GameSpecificGroupEnum group, string assetTypeHint = null)
			where AssetType : Object
		{
			return Task.WhenAll(addresses.Select(address => Instantiate<AssetType>(address, group, assetTypeHint)));
		}


		public Task<AssetType[]> Instantiate<AssetType>(IEnumerable<AssetReferenceGameObject> references, GameSpecificGroupEnum group, string assetTypeHint = null)
			where AssetType : Object
		{
			return Task.WhenAll(references.Select(reference => Instantiate<AssetType>(reference, group, assetTypeHint)));
		}


		// Callbacks ------------------------
		public async void Instantiate<AssetType>(string address, GameSpecificGroupEnum group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Instantiate<AssetType>(address, group, assetTypeHint);
			callback(asset);
		}


		public async void Instantiate<AssetType>(AssetReferenceGameObject reference, GameSpecificGroupEnum group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Instantiate<AssetType>(reference, group, assetTypeHint);
			callback(asset);
		}


		public void Instantiate<AssetType>(IEnumerable<string> addresses, GameSpecificGroupEnum group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var address in addresses)
				Instantiate<AssetType>(address, group, callback, assetTypeHint);
		}


		public void Instantiate<AssetType>(IEnumerable<AssetReferenceGameObject> references, GameSpecificGroupEnum group, LoadCallback<AssetType> callback, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var reference in references)
				Instantiate<AssetType>(reference, group, callback, assetTypeHint);
		}


		// Instantiate Into Collections -----
		public async void InstantiateInto<AssetType>(string address, GameSpecificGroupEnum group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Instantiate<AssetType>(address, group, assetTypeHint);
			collection.Add(asset);
		}


		public async void InstantiateInto<AssetType>(AssetReferenceGameObject reference, GameSpecificGroupEnum group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			var asset = await Instantiate<AssetType>(reference, group, assetTypeHint);
			collection.Add(asset);
		}


		public void InstantiateInto<AssetType>(IEnumerable<string> addresses, GameSpecificGroupEnum group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var address in addresses)
				InstantiateInto<AssetType>(address, group, collection, assetTypeHint);
		}


		public void InstantiateInto<AssetType>(IEnumerable<AssetReferenceGameObject> references, GameSpecificGroupEnum group, ICollection<AssetType> collection, string assetTypeHint = null)
			where AssetType : Object
		{
			foreach (var reference in references)
				InstantiateInto<AssetType>(reference, group, collection, assetTypeHint);
		}
		#endregion -Loading Methods-


		#region -Waiting/Unload Methods-
		public Task<int> WaitUntilLoaded(GameSpecificGroupEnum group)
		{
			return WaitUntilLoaded(group, gameSpecificGroupedAssets);
		}


		/// <summary>
		/// Both waits start before either is awaited, so they run side by side. An asset in both
		/// dictionaries has one flag per entry, so each side can count it once.
		/// </summary>
		public override async Task<int> WaitUntilAllGroupsLoaded()
		{
			// base.WaitUntilAllGroupsLoaded() calls the parent's version directly, so this
			// override does not recurse.
			var assetManagerTask = base.WaitUntilAllGroupsLoaded();
			var gameSpecificTask = WaitUntilAllGroupsLoaded(gameSpecificGroupedAssets);

			var assetManagerLoad = await assetManagerTask;
			var gameSpecificLoad = await gameSpecificTask;

			return assetManagerLoad + gameSpecificLoad;
		}


		/// <summary>
		/// Through the overridden in-use check, an asset is released only when no game group, no
		/// built-in group and no ungrouped load still holds it.
		/// </summary>
		public int Unload(GameSpecificGroupEnum group)
		{
			return Unload(group, gameSpecificGroupedAssets);
		}
		#endregion -Waiting Methods-


		#region -Override Methods-
		/// <summary>
		/// Widens the parent check, so Unload on either kind of group and the ungrouped UnloadAsset
		/// path both keep an asset loaded while a game group holds it.
		/// </summary>
		protected override bool IsAssetInUseAnywhere(AssetReference reference)
		{
			var runtimeKey = (string)reference.RuntimeKey;

			return base.IsAssetInUseAnywhere(reference) || (gameSpecificGroupedAssets.ContainsKey(runtimeKey) && gameSpecificGroupedAssets[runtimeKey].groups.Count > 0);
		}
		#endregion -Override Methods-
	}


	/// <summary>
	/// Serializable so Unity can store fields of this type; the constructor hands the GUID to the
	/// base reference, which is typed to ErrorDisplayController.
	/// </summary>
	[System.Serializable]
	public class AssetReferenceErrorMenu : AssetReferenceComponent<ErrorDisplayController>
	{
		public AssetReferenceErrorMenu(string guid) : base(guid)
		{

		}
	}


	/// <summary>
	/// Same pattern, typed to PauseMenuController.
	/// </summary>
	[System.Serializable]
	public class AssetReferencePauseMenu : AssetReferenceComponent<PauseMenuController>
	{
		public AssetReferencePauseMenu(string guid) : base(guid)
		{

		}
	}


	/// <summary>
	/// Same pattern, typed to AlertMenuController.
	/// </summary>
	[System.Serializable]
	public class AssetReferenceAlertMenu : AssetReferenceComponent<AlertMenuController>
	{
		public AssetReferenceAlertMenu(string guid) : base(guid)
		{

		}
	}


	/// <summary>
	/// Same pattern, typed to SettingsMenuController.
	/// </summary>
	[System.Serializable]
	public class AssetReferenceSettingsMenu : AssetReferenceComponent<SettingsMenuController>
	{
		public AssetReferenceSettingsMenu(string guid) : base(guid)
		{

		}
	}
}
