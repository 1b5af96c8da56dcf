/*
 * Holds one player's saved progress: a serializable ProfileData with an overall high score, user
 * name, played tutorial names and a list of per-level records whose counters are stored as
 * Utils.EncryptedInt64. The Profile asset wraps that data, and assigning data rebuilds an array of
 * PerLevel views, each pointing at one PerLevelData and back at the owning Profile. Every setter
 * on Profile and PerLevel compares first and raises the shared dirty flag only on a real change,
 * so a saver can write only profiles that changed. data must be assigned before any other member
 * is used, since they all read through it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Profile : ScriptableObject {
    [System.Serializable]
    public class PerLevelData {
        public string m_level_id = string.Empty;
        public Utils.EncryptedInt64 m_hi_score = new Utils.EncryptedInt64(0);
        public Utils.EncryptedInt64 m_plays = new Utils.EncryptedInt64(0);
        public Utils.EncryptedInt64 m_deaths = new Utils.EncryptedInt64(0);
        public Utils.EncryptedInt64 m_completions = new Utils.EncryptedInt64(0);
        /// <summary>
        /// Left null until first use; EnsureHasObjectives creates it lazily, so saved data without
        /// objectives still loads.
        /// </summary>
        public Utils.EncryptedInt64[] m_objectives = null;

        /// <summary>
        /// Any array that is null or not exactly three long is replaced by three zeroed entries, so
        /// earlier values in a wrong-length array are dropped rather than resized.
        /// </summary>
        public void EnsureHasObjectives() {
            if (this.m_objectives == null || this.m_objectives.Length != 3) {
                this.m_objectives = new Utils.EncryptedInt64[3];
                for (int i = 0; i < 3; i++) {
                    this.m_objectives[i] = new Utils.EncryptedInt64(0);
                }
            }
        }
    }

    [System.Serializable]
    public class ProfileData {
        public Utils.EncryptedInt64 m_hi_score = new Utils.EncryptedInt64(0);
        public List<PerLevelData> m_level_data = new List<PerLevelData>();
        public List<string> m_played_tutorials = new List<string>();
        public string m_user_name = string.Empty;
    }

    /// <summary>
    /// A view over one PerLevelData that forwards changes to the owning Profile's dirty flag; it
    /// holds no values of its own, so a view stays valid after Refresh builds new views over the
    /// same data.
    /// </summary>
    public class PerLevel {
        private Profile m_profile;
        private PerLevelData m_data;

        public PerLevel(Profile prof, PerLevelData data) {
            this.m_profile = prof;
            this.m_data = data;
        }

        public string level_id {
            get { return this.m_data.m_level_id; }
        }

        public long hi_score {
            get { return (long)this.m_data.m_hi_score; }
            set {
                // Writing the same value returns early, so the profile is not marked dirty and
                // SaveAll will not rewrite the file for it.
                if ((long)this.m_data.m_hi_score == value) {
                    return;
                }
                this.m_data.m_hi_score.current = value;
                this.m_profile.dirty = true;
            }
        }

        public long plays {
            get { return (long)this.m_data.m_plays; }
            set {
                if ((long)this.m_data.m_plays == value) {
                    return;
                }
                this.m_data.m_plays.current = value;
                this.m_profile.dirty = true;
            }
        }

        public long deaths {
            get { return (long)this.m_data.m_deaths; }
            set {
                if ((long)this.m_data.m_deaths == value) {
                    return;
                }
                this.m_data.m_deaths.current = value;
                this.m_profile.dirty = true;
            }
        }

        public long completions {
            get { return (long)this.m_data.m_completions; }
            set {
                if ((long)this.m_data.m_completions == value) {
                    return;
                }
                this.m_data.m_completions.current = value;
                this.m_profile.dirty = true;
            }
        }

        /// <summary>
        /// Objectives are stored as 0 or nonzero counters; idx must be 0 to 2, and any other value
        /// throws IndexOutOfRangeException after the array has been ensured.
        /// </summary>
        public bool IsObjectiveComplete(int idx) {
            this.m_data.EnsureHasObjectives();
            return this.m_data.m_objectives[idx].current != 0 ? true : false;
        }

        public void SetObjectiveComplete(int idx, bool complete) {
            this.m_data.EnsureHasObjectives();
            // Compares against the current state so that repeating the same call leaves dirty
            // untouched; true is stored as 1 and false as 0.
            if (this.IsObjectiveComplete(idx) != complete) {
                this.m_data.m_objectives[idx].current = complete ? 1 : 0;
                this.m_profile.dirty = true;
            }
        }
    }

    [SerializeField] private ProfileData m_data = null;
    /// <summary>
    /// The value must be non-null, because Refresh reads its level list straight away and would
    /// throw otherwise.
    /// </summary>
    public ProfileData data {
        get { return this.m_data; }
        set {
            this.m_data = value;
            this.Refresh();
        }
    }

    private bool m_dirty = false;
    public bool dirty {
        get { return this.m_dirty; }
        set { this.m_dirty = value; }
    }

    private string m_file_name = string.Empty;
    public string file_name {
        get { return this.m_file_name; }
        set { this.m_file_name = value; }
    }

    private int m_id = 0;
    public int id {
        get { return this.m_id; }
        set { this.m_id = value; }
    }

    private PerLevel[] m_levels = new PerLevel[0];
    public PerLevel[] levels {
        get { return this.m_levels; }
    }

    public long hi_score {
        get { return (long)this.m_data.m_hi_score; }
        set {
            if ((long)this.m_data.m_hi_score == value) {
                return;
            }
            this.m_data.m_hi_score.current = value;
            this.m_dirty = true;
        }
    }

    public string user_name {
        get { return this.m_data.m_user_name; }
        set {
            if (this.m_data.m_user_name == value) {
                return;
            }
            this.m_data.m_user_name = value;
            this.m_dirty = true;
        }
    }

    /// <summary>
    /// Creates a missing level list so later Add calls never hit null, then wraps every entry in a
    /// new PerLevel in list order.
    /// </summary>
    private void Refresh() {
        if (this.data.m_level_data == null) {
            this.data.m_level_data = new List<PerLevelData>();
        }
        this.m_levels = this.data.m_level_data.Select(a => new PerLevel(this, a)).ToArray();
    }

    /// <summary>
    /// For an unknown id, for example "a" with no levels yet, a PerLevelData is appended, Refresh
    /// rebuilds the view array and the search repeats to return the new view, and the profile
    /// becomes dirty; a known id returns its view without any change.
    /// </summary>
    public PerLevel GetOrAddLevel(string id) {
        PerLevel found = this.m_levels.FirstOrDefault(a => id == a.level_id);
        if (found == null) {
            PerLevelData newData = new PerLevelData();
            newData.m_level_id = id;
            this.m_data.m_level_data.Add(newData);
            this.Refresh();
            found = this.m_levels.FirstOrDefault(a => id == a.level_id);
            this.m_dirty = true;
        }
        return found;
    }

    /// <summary>
    /// Unlike GetOrAddLevel this never adds anything and returns null when the id is not present.
    /// </summary>
    public PerLevel GetLevel(string id) {
        return this.m_levels.FirstOrDefault(a => id == a.level_id);
    }

    public void MarkDirty() {
        this.m_dirty = true;
    }

    public void CompleteAll() {
    }

    public int GetNumPlayedTutorials() {
        return this.m_data.m_played_tutorials.Count;
    }

    /// <summary>
    /// idx must be below GetNumPlayedTutorials, otherwise the list indexer throws.
    /// </summary>
    public string GetPlayedTutorial(int idx) {
        return this.m_data.m_played_tutorials[idx];
    }

    public bool GetPlayedTutorial(string name) {
        return this.m_data.m_played_tutorials.Contains(name);
    }

    public void SetPlayedTutorial(string name, bool played) {
        // Adding only when the name is absent keeps the list free of duplicates; nothing changes
        // and dirty stays as it was when the state already matches.
        if (played != this.GetPlayedTutorial(name)) {
            if (played) {
                this.m_data.m_played_tutorials.Add(name);
            }
            else {
                this.m_data.m_played_tutorials.Remove(name);
            }
            this.MarkDirty();
        }
    }

    /// <summary>
    /// Adds up objective rewards over every LevelConfig node in every solar system's tech tree,
    /// counting only levels with exactly three objectives that were completed at least once. For
    /// rewards 1, 2 and 3 with objectives 0 and 2 complete, the level adds 1 + 3 = 4.
    /// </summary>
    public int CalculateTotalStars(SolarSystemConfig universe) {
        int sum = 0;
        foreach (SolarSystemConfig.Entry star in universe.m_solar_systems) {
            foreach (TechTreeNode node in star.m_tree.m_nodes) {
                LevelConfig levelConfig = node.m_data as LevelConfig;
                if (levelConfig != null && levelConfig.m_objectives != null && levelConfig.m_objectives.Length == 3) {
                    // GetOrAddLevel creates a record for every eligible level that has none yet,
                    // so this calculation can mark the profile dirty even when it has no progress.
                    Profile.PerLevel pl = this.GetOrAddLevel(levelConfig.m_id);
                    if (pl.completions > 0) {
                        for (int k = 0; k < 3; k++) {
                            if (pl.IsObjectiveComplete(k)) {
                                sum += levelConfig.m_objectives[k].m_reward;
                            }
                        }
                    }
                }
            }

        }
        return sum;
    }
}
