/*
 * Placeable building prop that tracks whether it is established, registers in the build manager's
 * placed list, parents itself to land and reshapes its sprite and collider to a multi-cell
 * footprint. Establish and UnEstablish are the paired entry points: they resume or pause AI, spawn
 * or remove barrack servants, fire instance and static events, and link the owning skill one frame
 * later. Establish also refreshes pathfinding graphs and cell tags. The layer and sorting helpers
 * record the original physics layer and sort order on first use. This lets a building be lifted
 * into a UI drag layer and later restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Log;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Framework;
using Framework.Data;
using Framework.Notify;
using Framework.Physics;
using HotFix.AI;
using HotFix.Components;
using HotFix.LandCraftAI;
using HotFix.Misc;
using HotFix.Unique;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Debugger = Builtin.Log.Debugger;

public class Building : Prop
{
	#region Fields

	public FCardInfo inCard;

	// 出售建筑返还的卡牌核心
	public PlayerSkillPlaceItem inSkill;

	// 技能占用建筑

	public ESpace space = ESpace.oneOne;

	public EDir dir = EDir.UP;
	public EDir? buildingDir = null;

	public FLandInfo OnLand;

	/// <summary>
	/// Observable mirror of bEstablished: AddToLand sets it true and UnEstablish sets it false.
	/// </summary>
	[NotifyConfig("Building_established", SyncMode.NotifyAndSave)]
	public BoolNotifier established = new BoolNotifier("Building_established", false, SyncMode.Notify);

	/// <summary>
	/// Set by Establish and read by OnEnable to re-establish a building that is reactivated while
	/// placed.
	/// </summary>
	public bool bEstablished;
	public bool rotatable = true;
	public UnityAction OnUnestablished, OnEstablished;
	public static UnityAction<Building> OnBdEstablished, OnBdUnestablished;
	public UnityAction OnDragToAvailPos, OnDragToUnavailPos;
	protected HPComponent HPComp;
	/// <summary>
	/// -1 is the sentinel for "original layer not captured yet".
	/// </summary>
	protected int orgBdLayer = -1;
	/// <summary>
	/// -100 is the sentinel for "sort order not captured yet". It is also the SetRenderLayer order
	/// value that means "leave sorting unchanged".
	/// </summary>
	protected int newBdOrgSortOdr = -100;
	public UnityAction<FCardTypeInfo> OnPlaceByCard;
	public bool bAvailPos;

	#endregion

	#region Methods
	
	public virtual void Establish(FLandInfo land = null)
	{
		CraftManager.Instance.UnlockInstallation(id);
		bEstablished = true;
		GetComponent<CraftBarrack>()?.SpawnAllServant();
		GetComponent<AIController>()?.AIResume();
		// AddToLand returns early for a building already in the placed list, so a repeated
		// Establish does not register it twice but still fires the events and graph updates.
		AddToLand(land);
		OnEstablished?.Invoke();
		OnBdEstablished?.Invoke(this);
		LandManager.Instance.UpdateGraphs(this.GetBound());
		LandManager.Instance.UpdateTGSCellTag(this);
		// The skill link runs in the next frame's late update, and inSkill is read only at that
		// point.
		UpdateEx.NextFrameRun(() => {
            if (inSkill != null) {
				inSkill.AddPlacedBd(this);
			}
		}, UpdateEx.UpdateType.Late);
	}

	public virtual void UnEstablish(bool moving = false)
	{
		// A move disables servants instead of despawning them and skips the unestablished events,
		// so relocating a building is not reported as a removal.
		if (moving)
		{
			GetComponent<CraftBarrack>()?.DisableAllServant();
		}
		else
		{
			GetComponent<CraftBarrack>()?.DespawnAllServant();
			OnUnestablished?.Invoke();
			OnBdUnestablished?.Invoke(this);
		}

		GetComponent<AIController>()?.AIPause();
		bEstablished = false;
		established.Value = false;
		RemoveFromLand();
		BuildManager.Instance.RemoveFollowRallyFlagBarrack(GetComponent<CraftBarrack>());
		UpdateEx.NextFrameRun(() => {
            if (inSkill != null)
            {
                inSkill.RemovePlacedBd(this);
            }
        }, UpdateEx.UpdateType.Late);
	}

	protected virtual void OnEnable()
	{
		if (!HPComp)
			HPComp = GetComponent<HPComponent>();
		// The deferred call uses the land under the current position, and returns early if the
		// object was destroyed before the callback ran.
		if (bEstablished)
		{
			UpdateEx.NextFrameRun(() => {
				if(!transform) return;
				Establish(LandManager.Instance.GetLandByPos(transform.position));
			});
		}

		if (orgBdLayer <= -1)
		{
			orgBdLayer = gameObject.layer;
		}

		// On first enable this only records the original sort order, because the default order of
		// -100 changes no sorting.
		if (newBdOrgSortOdr <= -100)
		{
			SetRenderLayer();
		}
	}

	#region Show/Hide

	/// <summary>
	/// Toggles only the buff indicator, the building's own renderer and its first child.
	/// </summary>
	public void ShowBd(bool bShow)
	{
		if (GetComponent<BuffComponent>())
			GetComponent<BuffComponent>().buffIndicator?.gameObject.SetActive(bShow);
		if (GetComponent<Renderer>())
			GetComponent<Renderer>().enabled = bShow;
		if (transform.childCount > 0)
			transform.GetChild(0).gameObject.SetActive(bShow);
	}

	#endregion

	#region Extensions

	public void OnDestroyBuilding(FHitInfo info, bool repairable = false)
	{
		// Parent and position are read before the manager removes the building, because the
		// replacement building below is spawned with them.
		var trans_parent = transform.parent;
		var vec_pos = transform.position;
		if (repairable)
		{
			BuildManager.Instance.DestroyBuilding(transform);
		}
		else
		{
			BuildManager.Instance.RemoveBuild(transform);
		}

		DOTween.Kill(gameObject, true);

		// A destroyed neutral building turns into the variant of the side whose layer the attacker
		// belongs to. For an enemy layer the code inserts "e" after the first character of the id,
		// or swaps "nsbd" for "nebd"; otherwise it uses "s" and the reverse swap.
		if (id.IsNeutralBuilding())
		{
			var tmp_id = EPropId.none;
			if (GameManager.Instance.EnemyLayers.Contains(info.sender.gameObject.layer))
			{
				if (!Enum.TryParse(id.ToString().Insert(1, "e"), out tmp_id))
				{
					Enum.TryParse(id.ToString().Replace("nsbd", "nebd"), out tmp_id);
				}

				AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_netural_enemy);
			}
			else
			{
				if (!Enum.TryParse(id.ToString().Insert(1, "s"), out tmp_id))
				{
					Enum.TryParse(id.ToString().Replace("nebd", "nsbd"), out tmp_id);
				}

				AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_netural_servant);
			}

			// The replacement is spawned only when a prop exists for the derived id, and it is
			// established on this building's land.
			if (PropManager.GetProp(tmp_id))
			{
				GameManager.Instance.Spawn(PropManager.GetProp(tmp_id).gameObject, vec_pos, trans_parent)
					.GetComponent<Building>().Establish(OnLand);
			}
		}
	}

	#endregion

	#region Space Methods

	// hint 给当前建筑设置空间形状
	public void SetRotateSpace()
	{
		// While a hand card is in use and the card defines a shape, the card's space and direction
		// override this building's own before the layout is applied.
		if (GameManager.Instance.SceneManager_TD.useCardIndex != -1 &&
		    BuildManager.Instance.InHandCards[GameManager.Instance.SceneManager_TD.useCardIndex].space !=
		    ESpace.none)
		{
			space = BuildManager.Instance.InHandCards[GameManager.Instance.SceneManager_TD.useCardIndex].space;
			dir = BuildManager.Instance.InHandCards[GameManager.Instance.SceneManager_TD.useCardIndex].dir;
		}

		if (space == ESpace.none) return;
		var tmp_dir = dir;
		// A single-cell footprint ignores the direction.
		if (space == ESpace.oneOne) tmp_dir = EDir.UP;
		var trans_root = transform.FindDeepChild("root");
		if (trans_root != null)
		{
			// Offsets the visual root into the rotated footprint: DN shifts it up one cell, LF
			// shifts it right one cell, and RT and UP keep it at zero.
			switch (tmp_dir)
			{
				case EDir.RT:
					trans_root.localPosition = Vector3.zero;
					break;

				case EDir.DN:
					trans_root.localPosition = Vector3.up;
					break;

				case EDir.LF:
					trans_root.localPosition = Vector3.right;
					break;

				case EDir.UP:
					trans_root.localPosition = Vector3.zero;
					break;
			}
		}

		// Only twoOne (index 0) and oneTwo (index 1) have a base sprite; other shapes clear it,
		// and bdBase is hidden for oneOne.
		var space_idx = space == ESpace.twoOne
			? 0
			: space == ESpace.oneTwo
				? 1
				: -1;
		var tmp_sprite = space_idx == -1
			? null
			: BuildManager.Instance.TowerBaseSprite[space_idx];
		var bk_sprite = transform.Find("bdBase");
		if (bk_sprite != null)
		{
			bk_sprite.GetComponent<SpriteRenderer>().sprite = tmp_sprite;
			bk_sprite.gameObject.SetActive(space != ESpace.oneOne);
		}
		else if (!id.IsAssemblyItem())
		{
			return;
		}

		// A template must exist for every space that reaches this line, because the dictionary
		// indexer throws on a missing key.
		var tmp_temp = BuildManager.Instance.SpaceBuildingTempleteDict[(space)];
		if (TryGetComponent(out SpriteRenderer tmp_spr))
		{
			tmp_spr.sprite = tmp_temp.GetComponent<SpriteRenderer>().sprite;
		}

		// When the collider types differ, the current collider is removed immediately so that the
		// lookups below find the newly added collider of the template's type.
		if (TryGetComponent(out Collider2D cur_col) && tmp_temp.TryGetComponent(out Collider2D tmp_temp_col) &&
		    cur_col.GetType() != tmp_temp_col.GetType())
		{
			DestroyImmediate(cur_col);
			gameObject.AddComponent(tmp_temp_col.GetType());
		}

		// Copies polygon points, or box offset and size, from the template; colliders of other
		// types keep their defaults.
		if (TryGetComponent(out PolygonCollider2D cur_pl_col) &&
		    tmp_temp.TryGetComponent(out PolygonCollider2D tmp_pl_col))
		{
			cur_pl_col.points = tmp_pl_col.points;
			cur_pl_col.isTrigger = tmp_pl_col.isTrigger;
		}
		else if (TryGetComponent(out BoxCollider2D cur_col2D) && tmp_temp.TryGetComponent(out BoxCollider2D tmp_col_2D))
		{
			cur_col2D.offset = tmp_col_2D.offset;
			cur_col2D.size = tmp_col_2D.size;
			cur_col2D.isTrigger = tmp_col_2D.isTrigger;
		}
	}

	/// <summary>
	/// Returns columns × rows of the footprint. The L shapes use their 2×2 bounding box, and
	/// unlisted values fall back to 1×1.
	/// </summary>
	public Vector2Int GetWidthHeight()
	{
		return space switch
		{
			ESpace.oneOne => new Vector2Int(1, 1),
			ESpace.oneTwo => new Vector2Int(1, 2),
			ESpace.oneThree => new Vector2Int(1, 3),
			ESpace.twoOne => new Vector2Int(2, 1),
			ESpace.l or ESpace.rL or
				ESpace.rrL or ESpace.rrrL or ESpace.twoTwo => new Vector2Int(2, 2),
			ESpace.threeOne => new Vector2Int(3, 1),
			ESpace.threeTwo => new Vector2Int(3, 2),
			ESpace.fiveThree => new Vector2Int(5, 3),
			ESpace.fiveFour => new Vector2Int(5, 4),
			ESpace.sixThree => new Vector2Int(6, 3),
			ESpace.nineThree => new Vector2Int(9, 3),
			ESpace.nineSix => new Vector2Int(9, 6),
			ESpace.fourThree => new Vector2Int(4, 3),
			ESpace.fourFour => new Vector2Int(4, 4),
			ESpace.threeThree => new Vector2Int(3, 3),
			_ => new Vector2Int(1, 1),
		};
	}

	/// <summary>
	/// The L variants fill 3 of their 4 bounding cells, so they cannot use width × height.
	/// </summary>
	public int GetGridsCount()
	{
		if (space is ESpace.l or ESpace.rL or
			ESpace.rrL or ESpace.rrrL or ESpace.oneThree or ESpace.threeOne)
			return 3;
		return GetWidthHeight().x * GetWidthHeight().y;
	}

	/// <summary>
	/// Cells are listed column by column, so a 2×2 footprint gives offsets (0,0), (0,1), (1,0),
	/// (1,1). Each L variant then drops one corner: l drops (1,1), rL drops (1,0), rrL drops (0,0)
	/// and rrrL drops (0,1).
	/// </summary>
	public List<Vector2> GetGridsPosition()
	{
		var gridsCenterPosList = new List<Vector2>();
		var width = GetWidthHeight().x;
		var height = GetWidthHeight().y;
		for (var i = 0; i < width; i++)
		{
			for (var j = 0; j < height; j++)
			{
				gridsCenterPosList.Add(new Vector2(transform.position.x + i, transform.position.y + j));
			}
		}

		switch (space)
		{
			case ESpace.l:
				gridsCenterPosList.RemoveAt(3);
				break;

			case ESpace.rL:
				gridsCenterPosList.RemoveAt(2);
				break;

			case ESpace.rrL:
				gridsCenterPosList.RemoveAt(0);
				break;

			case ESpace.rrrL:
				gridsCenterPosList.RemoveAt(1);
				break;
		}

		return gridsCenterPosList;
	}

	/// <summary>
	/// Example: a 2×1 building at (5,3) gets center (5.5,3.5) and size (2,1), so it covers x
	/// 4.5–6.5 and y 3–4.
	/// </summary>
	public Bounds GetBound()
	{
		return new Bounds
		{
			center = transform.position + Vector3.left * 0.5f +
			         new Vector3(GetWidthHeight().x * 0.5f, GetWidthHeight().y * 0.5f),
			size = new Vector3(GetWidthHeight().x, GetWidthHeight().y),
		};
	}

	#endregion

	#region Parent Methods

	protected void AddToLand(FLandInfo land)
	{
		if (BuildManager.Instance.PlacedBuildingsList.Contains(this))
		{
			return;
		}

		BuildManager.Instance.PlacedBuildingsList.Add(this);
		established.Value = true;
		SetBuildParent(land);
		// Placing a building that has a rally flag resets the servants of all rally flags.
		if (BuildManager.Instance.RallyFlagDict.ContainsKey(id))
			BuildManager.Instance.ResetAllRallyFlagServant();
	}

	/// <summary>
	/// Parents the building to whatever collider lies at position+offset on mask 512, unless that
	/// collider belongs to a PatchLand, and reports whether it did so.
	/// </summary>
	private bool SetBuildParent(Vector3 offset)
	{
		var col = EasyPhysics.OverlapPoint((Vector2)(transform.position + offset), 512);
		if (col && !col.GetComponent<PatchLand>())
		{
			transform.SetParent(col.transform);
			return true;
		}

		return false;
	}

	private void SetBuildParent(FLandInfo land)
	{
		// With no land given, probes in order: just above the origin, then further up, below, left
		// and right, then the four diagonals, and stops at the first hit. OnLand stays unset on
		// this path.
		if (land == null)
		{
			if (SetBuildParent(new Vector3(0f, 0.5f, 0f))) return;

			if (SetBuildParent(new Vector3(0f, 1.5f, 0f)) ||
			    SetBuildParent(new Vector3(0f, -0.5f, 0F)) || SetBuildParent(new Vector3(-1f, 0.5f, 0F)) ||
			    SetBuildParent(new Vector3(1f, 0.5f, 0F)))
				return;
			if (!SetBuildParent(new Vector3(-1f, 1.5f, 0F)) && !SetBuildParent(new Vector3(1f, 1.5f, 0F)) &&
			    !SetBuildParent(new Vector3(-1f, -0.5f, 0F)))
			{
				SetBuildParent(new Vector3(1f, -0.5f, 0F));
			}

			return;
		}

		// An existing parent is kept, and only OnLand is recorded.
		if (!transform.parent)
		{
			transform.SetParent(land.transform);
		}

		OnLand = land;
	}

	#endregion Parent Methods

	public void ToBuildLayer()
	{
		if (orgBdLayer <= -1)
		{
			orgBdLayer = gameObject.layer;
		}

		// Buildings on a block-move layer switch to PlacedBuildingLayer; all others have their
		// collider disabled instead. ToOrgLayer undoes whichever of these was applied by checking
		// the current layer.
		if (LandManager.Instance.BlockMoveLayer.Contains(gameObject.layer))
		{
			gameObject.layer = (int)ELayerEnum.PlacedBuildingLayer;
		}
		else
		{
			if (TryGetComponent(out Collider2D col))
			{
				col.enabled = false;
			}
		}

		SetRenderLayer("UI", 2);
	}

	public void ToOrgLayer()
	{
		if (gameObject.layer == (int)ELayerEnum.PlacedBuildingLayer)
		{
			gameObject.layer = orgBdLayer;
		}
		else
		{
			if (GetComponent<Collider2D>())
			{
				GetComponent<Collider2D>().enabled = true;
			}
		}

		// If the original order was never captured, this call still passes -100 and so leaves
		// sorting untouched.
		SetRenderLayer("Default", newBdOrgSortOdr);
	}

	protected void SetRenderLayer(string layerName = "", int order = -100)
	{
		var sortingGroup = GetComponent<SortingGroup>();
		if (sortingGroup == null)
			sortingGroup = GetComponentInChildren<SortingGroup>();
		var renderer = GetComponent<Renderer>();
		if (renderer == null)
			renderer = GetComponentInChildren<Renderer>();

		if (sortingGroup != null)
		{
			// The sorting group is checked before the renderer, so its order is the one captured
			// when both exist.
			if (newBdOrgSortOdr <= -100)
			{
				newBdOrgSortOdr = sortingGroup.sortingOrder;
			}

			if (order > -100)
			{
				sortingGroup.sortingLayerName = layerName;
				sortingGroup.sortingOrder = order;
			}
		}

		if (renderer != null)
		{
			if (newBdOrgSortOdr <= -100)
			{
				newBdOrgSortOdr = renderer.sortingOrder;
			}

			if (order > -100)
			{
				renderer.sortingLayerName = layerName;
				renderer.sortingOrder = order;
			}
		}
	}

	protected void RemoveFromLand()
	{
		if (!BuildManager.Instance.PlacedBuildingsList.Contains(this))
		{
			return;
		}

		BuildManager.Instance.PlacedBuildingsList.Remove(this);
		// Only a building whose OnLand was set is unparented, so buildings parented by probing
		// stay under their collider.
		if (OnLand == null) return;
		transform.SetParent(null);
		OnLand = null;
	}

	public int GetOrgBdLayer()
	{
		// Captures the current layer lazily if no other method has captured it yet.
		if (orgBdLayer == -1)
		{
			orgBdLayer = gameObject.layer;
		}

		return orgBdLayer;
	}

	#endregion Methods
}
