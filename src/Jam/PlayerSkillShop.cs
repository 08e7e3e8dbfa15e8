/*
 * Sells skill ranks for the player's points from a catalog. It keeps three offered skills, drawn
 * at random without duplicates and without skills already at max rank. Purchases and rerolls are
 * priced from the total base cost already invested. A purchase raises the rank, updates the
 * player's upgrade count, rebuilds a StatMods sum from every ranked skill and applies it to
 * PlayerStats, then refills only the bought slot. It needs a Player on the same GameObject;
 * without one, buying and rerolling return false and stats are never applied.
 */
using UnityEngine;

namespace Jam
{
    public sealed class PlayerSkillShop : MonoBehaviour
    {
        [Header("Data")]
        [SerializeField] SkillCatalogSO catalog;

        [Header("Costs")]
        [SerializeField, Range(0f, 0.5f)] float inflationPct = 0.10f;      // на покупку навыка
        [SerializeField, Min(0)] int rerollBaseCost = 3;
        /// <summary>
        /// Fraction of total invested base cost added on top of rerollBaseCost.
        /// </summary>
        [SerializeField, Range(0f, 0.5f)] float rerollInflationPct = 0.03f; // реролл может дорожать медленнее

        [Header("Runtime (debug)")]
        [SerializeField] SkillRanks ranks = new SkillRanks();

        Player _player;
        readonly StatMods _mods = new StatMods();
        /// <summary>
        /// A slot stays null when no eligible skill is left to fill it.
        /// </summary>
        readonly SkillDefSO[] _offer = new SkillDefSO[3];

        /// <summary>
        /// Out-of-range indices return null rather than throwing.
        /// </summary>
        public SkillDefSO GetOffer(int i) => (i >= 0 && i < _offer.Length) ? _offer[i] : null;

        /// <summary>
        /// Returns the sum of ranks across all catalog skills that target the given stat.
        /// </summary>
        public int GetPicksForStat(StatId stat)
        {
            if (!catalog || catalog.allSkills == null) return 0;
            int sum = 0;
            for (int i = 0; i < catalog.allSkills.Length; i++)
            {
                var def = catalog.allSkills[i];
                if (!def) continue;
                if (def.stat != stat) continue;
                // Sums ranks over the whole catalog, so a bought skill counts whether or not it is
                // on offer.
                sum += GetRank(def.id);
            }
            return sum;
        }

        /// <summary>
        /// The rank storage and catalog lookup are prepared before Start reads ranks.
        /// </summary>
        private void Awake()
        {
            _player = GetComponent<Player>();
            ranks.EnsureSize();

            if (catalog) catalog.EnsureLookup();
        }

        /// <summary>
        /// Start runs after this object's Awake calls, so Player has already reset its stats before
        /// the ranks are applied.
        /// </summary>
        private void Start()
        {
            // применяем сразу (чтобы рангы работали на старте)
            RebuildAndApply();
            RollAllIfNeeded();
        }

        public int GetRank(SkillId id) => ranks.Get(id);

        /// <summary>
        /// Sum of baseCost × rank: a skill of cost 5 at rank 2 plus one of cost 3 at rank 1 gives
        /// 13.
        /// </summary>
        public int TotalBaseSpent()
        {
            if (!catalog || catalog.allSkills == null) return 0;
            int sum = 0;
            for (int i = 0; i < catalog.allSkills.Length; i++)
            {
                var def = catalog.allSkills[i];
                if (!def) continue;
                sum += def.baseCost * ranks.Get(def.id);
            }
            return sum;
        }

        /// <summary>
        /// Rounds up, so any investment adds at least 1: 13 × 0.10 = 1.3 becomes 2.
        /// </summary>
        private int InflationCost()
        {
            // +10% от текущей суммы вложений
            int spent = TotalBaseSpent();
            // округление вверх
            return Mathf.CeilToInt(inflationPct * spent);
        }

        /// <summary>
        /// With 13 invested, a skill of base cost 5 costs 5 + 2 = 7.
        /// </summary>
        public int BuyCost(SkillDefSO def)
        {
            if (!def) return 0;
            return def.baseCost + InflationCost();
        }

        /// <summary>
        /// With 13 invested: 3 + ceil(0.39) = 4. With nothing invested, just 3.
        /// </summary>
        public int RerollCost()
        {
            int spent = TotalBaseSpent();
            return rerollBaseCost + Mathf.CeilToInt(rerollInflationPct * spent);
        }

        public void RollAllIfNeeded()
        {
            // Any filled slot skips the roll, so partly empty offers are kept as they are.
            if (_offer[0] || _offer[1] || _offer[2]) return;
            RollAll();
        }

        /// <summary>
        /// Each slot excludes the earlier ones. With fewer than three eligible skills, the later
        /// slots become null.
        /// </summary>
        public void RollAll()
        {
            _offer[0] = PickRandom(null, null);
            _offer[1] = PickRandom(_offer[0], null);
            _offer[2] = PickRandom(_offer[0], _offer[1]);
        }

        /// <summary>
        /// Points are taken before rolling. The new roll does not exclude the old offer, so the
        /// same skills can come back.
        /// </summary>
        public bool TryReroll()
        {
            if (!_player) return false;

            int cost = RerollCost();
            if (!_player.TrySpendPoints(cost))
            {
                _player.SetStatusLine($"Не хватает очков на реролл: {_player.Points}/{cost}");
                return false;
            }

            RollAll();
            _player.SetStatusLine($"Реролл (-{cost})");
            return true;
        }

        public bool TryBuyOffer(int index)
        {
            if (!_player) return false;
            if (index < 0 || index >= _offer.Length) return false;

            var def = _offer[index];
            if (!def) return false;

            int cur = ranks.Get(def.id);
            // A maxed skill is swapped out for free so the slot does not stay stuck.
            if (cur >= def.maxRank)
            {
                _player.SetStatusLine("Навык уже максимальный");
                // заменим сразу, чтобы не тупил оффер
                ReplaceOfferSlot(index);
                return false;
            }

            // The price is taken before the rank rises, so inflation counts only earlier
            // purchases.
            int cost = BuyCost(def);
            if (!_player.TrySpendPoints(cost))
            {
                _player.SetStatusLine($"Не хватает очков: {_player.Points}/{cost}");
                return false;
            }

            // покупка
            ranks.Set(def.id, cur + 1);

            // upgradesCount = “сколько улучшений куплено” (просто сумма рангов)
            _player.SetUpgradesCount(ranks.TotalRanks());

            // применяем статы
            RebuildAndApply();

            _player.SetStatusLine($"{def.title}: {cur + 1}/{def.maxRank} (-{cost})");

            // после покупки: заменяем именно этот слот новым
            ReplaceOfferSlot(index);
            return true;
        }

        /// <summary>
        /// For slot 0 the others are 1 and 2; for slot 1 they are 0 and 2; for slot 2 they are 0
        /// and 1. The skill just bought is not excluded, so it can return to the same slot if still
        /// below max.
        /// </summary>
        private void ReplaceOfferSlot(int index)
        {
            // выберем новый навык, чтобы не дублировались уже выбранные слоты
            var other1 = index == 0 ? _offer[1] : _offer[0];
            var other2 = index == 2 ? _offer[1] : _offer[2];
            _offer[index] = PickRandom(other1, other2);
        }

        /// <summary>
        /// Random.Range with ints excludes its upper bound, so every eligible index can be picked.
        /// </summary>
        private SkillDefSO PickRandom(SkillDefSO excludeA, SkillDefSO excludeB)
        {
            if (!catalog || catalog.allSkills == null) return null;

            // простой вариант: собрать “доступные” и выбрать случайно
            var all = catalog.allSkills;

            // фильтруем
            var eligible = new System.Collections.Generic.List<SkillDefSO>(all.Length);
            for (int i = 0; i < all.Length; i++)
            {
                var d = all[i];
                if (!d) continue;
                if (d == excludeA || d == excludeB) continue;

                int cur = ranks.Get(d.id);
                if (cur >= d.maxRank) continue;

                eligible.Add(d);
            }

            if (eligible.Count == 0) return null;

            // Unity.Random
            return eligible[UnityEngine.Random.Range(0, eligible.Count)];
        }

        /// <summary>
        /// The modifiers are rebuilt from zero on every call, so applying them twice never stacks.
        /// Example: perRank 0.05 at rank 3 adds 0.15 to the stat's Add or MultAdd entry, depending
        /// on mode. The result is handed to PlayerStats with keepHpStamPercent set.
        /// </summary>
        private void RebuildAndApply()
        {
            if (!_player || !catalog) return;

            _mods.Clear();

            var all = catalog.allSkills;
            if (all != null)
            {
                for (int i = 0; i < all.Length; i++)
                {
                    var def = all[i];
                    if (!def) continue;

                    int r = ranks.Get(def.id);
                    if (r <= 0) continue;

                    float total = def.perRank * r;
                    int idx = (int)def.stat;

                    if (def.mode == SkillModMode.Add)
                        _mods.Add[idx] += total;
                    else
                        _mods.MultAdd[idx] += total;
                }
            }

            _player.Stats.CaptureBaseIfNeeded();
            _player.Stats.ApplyMods(_mods, keepHpStamPercent: true);
        }
    }
}
