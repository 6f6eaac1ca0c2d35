/*
 * Reads and edits the selected treasure slot configuration of BuffManager. SelectSlotConfig finds
 * the selected configuration and, when asked, selects the first one. The slot queries and Equip
 * all go through it with select set to true, so calling any of them can mark a configuration as
 * selected.
 */
using System.Linq;
using static BuffManager;

namespace Extensions
{
    /// <summary>
    /// 宝物（tcbf_ buff）的解锁与装备槽位
    /// </summary>
    public static class ETreasureBuffIdExtensions
    {
        /// <summary>当前选中的装备方案；select 为 true 时若没有选中的方案则选中第一套</summary>
        public static TreasureSlotConfig SelectSlotConfig(bool select)
        {
            var configs = Instance.TreasureSlotConfigs;
            var config = configs.FirstOrDefault(c => c.selected);
            if (config == null && select && configs.Count > 0)
            {
                config = configs[0];
                // The first configuration is marked in place, so later calls find it through
                // c.selected.
                config.selected = true;
            }
            return config;
        }

        /// <summary>
        /// A buff counts as a treasure only because its enum name starts with tcbf_.
        /// </summary>
        public static bool IsTreasureBuff(this EBuffId id) => id.ToString().StartsWith("tcbf_");

        public static bool IsTreasureUnlock(this EBuffId id) =>
            Instance.TreasureUnlockDict.TryGetValue(id, out var unlock) && unlock;

        public static SlotConfig GetSlotConfig(this EBuffId id, int index) =>
            SelectSlotConfig(true).slots.FirstOrDefault(s => s.index == index);

        /// <summary>
        /// A missing slot gives null, which does not equal none, so an index with no slot reads as
        /// not empty.
        /// </summary>
        public static bool IsSlotIndexEmpty(this EBuffId id, int index) =>
            GetSlotConfig(id, index)?.buffId == EBuffId.none;

        /// <summary>
        /// Gives -1 when no slot holds the buff.
        /// </summary>
        public static int SlotIndex(this EBuffId id) =>
            SelectSlotConfig(true).slots.FirstOrDefault(s => s.buffId == id)?.index ?? -1;

        public static bool IsTreasureSlotEquipped(this EBuffId id) => id != EBuffId.none && SlotIndex(id) >= 0;

        /// <summary>装备到指定槽位（none 表示卸下该槽位），同一宝物只占一个槽位</summary>
        public static void Equip(this EBuffId id, int index)
        {
            var slots = SelectSlotConfig(true).slots;
            // Every slot holding the buff is cleared first, so the buff ends up only in the target
            // slot, or in no slot if no slot has that index; e.g. equipping into slot 1 a buff
            // that sits in slot 3 empties slot 3. Passing none skips this step and only clears the
            // target.
            if (id != EBuffId.none)
                foreach (var slot in slots.Where(s => s.buffId == id))
                    slot.buffId = EBuffId.none;
            var target = slots.FirstOrDefault(s => s.index == index);
            if (target != null)
                target.buffId = id;
        }
    }
}
