/*
 * Builds a scrolling list of achievement groups from the "Achievement" server configs, with one
 * row per distinct desc, and serves as its own data source, delegate and margin source. Awake
 * groups the configs into AchieveModel entries keyed by desc. OnEnable orders the keys by claim
 * status and stores each model's row index. Each row's height is read from its model's scalar,
 * which CoExpandOrClose animates whenever a cell reports an expand, re-laying out the table every
 * frame.
 */
using System.Collections.Generic;
using System.Linq;
using UIKit;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

   public class AchievementTableView : UITableView, IUITableViewDataSource, IUITableViewDelegate, IUITableViewMargin
    {
        /// <summary>
        /// Per-row state shared with the Achievement cell: scalar is the live row length, animated
        /// between scalarBeforeExpand and scalarAfterExpand, and index is the row position that
        /// OnEnable assigns (-1 until then).
        /// </summary>
        public class AchieveModel
        {
            public List<IServerConfig> nodeModels;
            public float scalar;
            public bool isExpanded;
            public Action<int> onExpand;
            public float scalarBeforeExpand;
            public float scalarAfterExpand;
            public int index = -1;
        }
        public float topMargin;
        public float bottomMargin;
        public float firstTopMargin;
        public float lastBottomMargin;
        
        public bool multiExpendMode;

        private Dictionary<string, AchieveModel> _dict;

        private List<string> _keys = new List<string>();

        public Achievement achievementPrefab;
        public Action onClaimedCallback;

        /// <summary>
        /// Row of the most recent expand, or -1 before any; it is only overwritten after an expand
        /// animation finishes.
        /// </summary>
        private int _curExpendIndex = -1;

        protected override void Awake()
        {
            base.Awake();
            dataSource = this;
            @delegate = this;
            marginDataSource = this;
            

            var indexedModels = ServerDataTable.GetConfigs("Achievement")
                .GroupBy(t => t.desc);

            // Every group starts collapsed at length 75 and expands to 100, and all models share
            // the same OnExpand handler.
            _dict = indexedModels.ToDictionary(t => t.Key, t => new AchieveModel()
            {
                nodeModels = t.ToList(),
                scalar = 75,
                scalarBeforeExpand = 75,
                scalarAfterExpand = 100,
                onExpand = OnExpand
            });
        }

        public void Resume()
        {
            // Collapses every model back to its pre-expand length; _curExpendIndex is kept, so the
            // loaded cell at that row is asked to re-check its expand state below.
            foreach(var (_, value) in _dict)
            {
                value.isExpanded = false;
                value.scalar = value.scalarBeforeExpand;
            }

            if(this.TryGetLoadedCell<Achievement>(_curExpendIndex, out var show))
            {
                show.CheckExpand();
            }
            ScrollToCellAt(0, rowAlignment: UITableViewAlignment.RightOrTop, animated: false);
            ReloadData();
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            var keys = _dict.Keys.ToList();
            // Sort key per group: 2 when every node is claimed, so finished groups sink to the
            // bottom; otherwise the average over nodes of -1 for claimable, 0 for claimed and 1
            // for neither, a value in [-1, 1]. Example: claimable, claimable, claimed, neither
            // gives (-1 - 1 + 0 + 1) / 4 = -0.25, sorting above an all-unclaimed group at 1.
            _keys = keys.OrderBy(k => _dict[k].nodeModels.All(t=>t.IsClaimed())? 2 : (float)_dict[k].nodeModels.Sum(t=>t.IsClaimable() ? -1 : t.IsClaimed() ? 0 : 1)/ _dict[k].nodeModels.Count).ToList();
            // Keeps each model's index in step with its position in _keys.
            for(int i = 0; i < _keys.Count; i++)
            {
                var key = _keys[i];
                _dict[key].index = i;
            }
            ReloadData();
            ScrollToCellAt(0, rowAlignment: UITableViewAlignment.RightOrTop, animated: false);
        }

        private void OnExpand(int index)
        {
            StartCoroutine(CoExpandOrClose(index));
        }

        IEnumerator CoExpandOrClose(int index)
        {
            // The previous model is only tracked when it is a different row, so toggling the same
            // row again animates just that row.
            AchieveModel lastModel = _curExpendIndex == -1 || _curExpendIndex == index ? null : _dict[_keys[_curExpendIndex]];

            // In single-expand mode the previous row is marked collapsed first and its cell, if
            // loaded, refreshed, so both rows animate in opposite directions in the loop below.
            if(!multiExpendMode && lastModel != null)
            {
                lastModel.isExpanded = false;
                if(this.TryGetLoadedCell<Achievement>(_curExpendIndex, out var last))
                {
                    last.CheckExpand();
                }
            }

            AchieveModel model = _dict[_keys[index]];

            float start = Time.time;
            float progress = 0;

            // One step per frame for DEFAULT_REACHABLE_EDGE_TOLERANCE seconds, with progress
            // capped at 1 so the loop ends once the duration has passed. An expanded model goes 75
            // to 100 and a collapsed one 100 to 75; halfway, an expanding row is 87.5.
            while(!Mathf.Approximately(progress, 1))
            {
                yield return null;
                progress = Mathf.Min((Time.time - start) / DEFAULT_REACHABLE_EDGE_TOLERANCE, 1);
                _dict[_keys[index]].scalar = model.isExpanded ? Mathf.Lerp(model.scalarBeforeExpand, model.scalarAfterExpand, progress) : Mathf.Lerp(model.scalarAfterExpand, model.scalarBeforeExpand, progress);
                if(!multiExpendMode && lastModel != null)
                {
                    // _curExpendIndex still holds the old row here because it is only overwritten
                    // after the loop.
                    _dict[_keys[_curExpendIndex]].scalar = lastModel.isExpanded ? Mathf.Lerp(lastModel.scalarBeforeExpand, lastModel.scalarAfterExpand, progress) : Mathf.Lerp(lastModel.scalarAfterExpand, lastModel.scalarBeforeExpand, progress);
                }
                RearrangeData();
            }
            _curExpendIndex = index;
        }

        public UITableViewCell CellAtIndexInTableView(UITableView tableView, int index)
        {
            return tableView.ReuseOrCreateCell(achievementPrefab, UITableViewCellLifeCycle.RecycleWhenDisappeared, true);
        }

        public int NumberOfCellsInTableView(UITableView tableView)
        {
            return _dict.Count;
        }

        public float LengthForCellInTableView(UITableView tableView, int index)
        {
            return _dict[_keys[index]].scalar;
        }

        /// <summary>
        /// Rebinds the cell to its model each time it appears, since cells are recycled when they
        /// disappear.
        /// </summary>
        public void CellAtIndexInTableViewWillAppear(UITableView tableView, int index)
        {
            var cell = tableView.GetLoadedCell<Achievement>(index);
            cell.onClaimedCallback = OnClaimedCallback;
            cell.Refresh(_dict[_keys[index]]);
            // The layout group is switched off on appear and back on after
            // DEFAULT_REACHABLE_EDGE_TOLERANCE seconds, the same duration the expand animation
            // uses.
            cell.GetComponent<VerticalLayoutGroup>().enabled = false;
            UpdateEx.DelayRun(DEFAULT_REACHABLE_EDGE_TOLERANCE, () => cell.GetComponent<VerticalLayoutGroup>().enabled = true);
        }


        public void CellAtIndexInTableViewDidDisappear(UITableView tableView, int index)
        {
        }

        public float LengthForUpperMarginInTableView(UITableView tableView, int rowIndex)
        {
            return rowIndex == 0 ? firstTopMargin : topMargin;
        }

        /// <summary>
        /// With a single row, row 0 gets both firstTopMargin above and lastBottomMargin below.
        /// </summary>
        public float LengthForLowerMarginInTableView(UITableView tableView, int rowIndex)
        {
            return rowIndex == _dict.Count - 1 ? lastBottomMargin : bottomMargin;
        }
        
        /// <summary>
        /// Forwards a claim from any cell to the table-level callback, dropping the cell argument.
        /// </summary>
        private void OnClaimedCallback(Achievement achievement)
        {
            onClaimedCallback?.Invoke();
        }
    }
