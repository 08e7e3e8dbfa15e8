/*
 * Lookup of skill definitions by SkillId, built lazily on first use into an array sized to the
 * enum and indexed by its values.
 */
using UnityEngine;

namespace Jam
{
    [CreateAssetMenu(menuName = "Jam/Skills/Skill Catalog", fileName = "SkillCatalog")]
    public sealed class SkillCatalogSO : ScriptableObject
    {
        public SkillDefSO[] allSkills;

        private SkillDefSO[] _byId;

        public SkillDefSO Get(SkillId id)
        {
            EnsureLookup();
            int idx = (int)id;
            // Out-of-range ids and ids with no asset return null.
            if (_byId == null || idx < 0 || idx >= _byId.Length) return null;
            return _byId[idx];
        }

        public void EnsureLookup()
        {
            // The table is built once and never rebuilt, so later edits to allSkills are not
            // picked up.
            if (_byId != null) return;

            int count = System.Enum.GetValues(typeof(SkillId)).Length;
            _byId = new SkillDefSO[count];

            if (allSkills == null) return;
            for (int i = 0; i < allSkills.Length; i++)
            {
                var d = allSkills[i];
                if (!d) continue;
                // A later skill with the same id overwrites an earlier one; null entries are
                // skipped.
                _byId[(int)d.id] = d;
            }
        }
    }
}
