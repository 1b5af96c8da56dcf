/*
 * Keeps all profiles in memory and on disk under Application.persistentDataPath: one
 * BinaryFormatter file per profile named profile_<id>.prf, plus shared.prf holding the last active
 * profile id. Start loads everything, reading the profiles first and then letting the shared file
 * choose the active one among them, so that order matters. Public static methods forward to the
 * single scene instance, which is found lazily if Start has not run yet. Every change to the
 * profile set or the selection increments update_counter, and SaveAll writes the shared file plus
 * only profiles whose dirty flag is set.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

[ExecuteInEditMode]
public class ProfileManager : MonoBehaviour {
    [Serializable]
    public class SharedProfile {
        public int m_last_active_id = 0;
    }

    private static ProfileManager m_instance = null;
    /// <summary>
    /// Falls back to a scene search when Start has not yet stored the instance; it returns null if
    /// no ProfileManager exists, and every static member would then throw.
    /// </summary>
    private static ProfileManager instance {
        get {
            if (m_instance == null) {
                m_instance = GameObject.FindObjectOfType<ProfileManager>();
            }
            return m_instance;
        }
    }

    private Profile m_active_profile = null;
    public int next_id {
        get { return this.m_next_id; }
    }

    private List<Profile> m_profiles = new List<Profile>();
    private string[] m_discovered_files = new string[0];

    private int m_next_id = 1;

    private SharedProfile m_shared = new SharedProfile();
    private bool m_shared_dirty = false;

    /// <summary>
    /// Only ever incremented after start-up; it moves on create, delete, selection change, unload
    /// and erase.
    /// </summary>
    private int m_update_counter = 1;

    /// <summary>
    /// Resets id and counter state before loading, so next_id is rebuilt from the files found on
    /// disk.
    /// </summary>
    void Start() {
        System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        m_instance = this;
        this.m_next_id = 1;
        this.m_update_counter = 1;
        this.LoadProfiles();
    }

    void Update() {
    }

    public static Profile active_profile {
        get { return instance.m_active_profile; }
    }

    public static List<Profile> profiles {
        get { return instance.m_profiles; }
    }

    public static string[] discovered_files {
        get { return instance.m_discovered_files; }
    }

    public static SharedProfile shared_profile {
        get { return instance.m_shared; }
    }

    public static bool shared_dirty {
        get { return instance.m_shared_dirty; }
    }

    public static int update_counter {
        get { return instance.m_update_counter; }
    }

    /// <summary>
    /// Takes the next id and derives the file name from it; with next_id 3 the new profile is
    /// profile_3.prf and next_id becomes 4. It starts dirty, so the SaveAll here writes it to disk
    /// at once, and it becomes active only when no profile is active yet.
    /// </summary>
    private Profile CreateProfile() {
        Profile p = ScriptableObject.CreateInstance<Profile>();
        p.id = this.m_next_id++;
        p.file_name = "profile_" + p.id + ".prf";
        p.data = new Profile.ProfileData();
        p.dirty = true;
        this.m_profiles.Add(p);
        if (this.m_active_profile == null) {
            this.SetActiveProfile(p);
        }
        this.SaveAll();
        ++this.m_update_counter;
        return p;
    }

    /// <summary>
    /// p must be non-null when it differs from the active profile, since its id is read; choosing
    /// the already active profile changes nothing.
    /// </summary>
    private void SetActiveProfile(Profile p) {
        if (p != this.m_active_profile) {
            this.m_active_profile = p;
            this.m_shared.m_last_active_id = p.id;
            this.m_shared_dirty = true;
            ++this.m_update_counter;
        }
    }

    private void DeleteProfile(Profile p) {
        // The active profile is never deleted here, so the selection cannot point at a removed
        // profile.
        if (p == this.m_active_profile) {
            return;
        }
        string full_path = Application.persistentDataPath + "/" + p.file_name;
        if (File.Exists(full_path)) {
            File.Delete(full_path);
        }
        this.m_profiles.Remove(p);
        ++this.m_update_counter;
    }

    /// <summary>
    /// Clears memory only and deletes no files; the fresh SharedProfile means the last active id is
    /// lost unless it is reloaded from disk.
    /// </summary>
    private void UnloadAll() {
        this.m_discovered_files = new string[0];
        this.m_profiles = new List<Profile>();
        this.m_next_id = 1;
        this.m_active_profile = null;
        this.m_shared = new SharedProfile();
        this.m_shared_dirty = false;
        ++this.m_update_counter;
    }

    /// <summary>
    /// The shared file is always rewritten, while a profile file is written only if dirty and its
    /// flag is cleared just after that write; the directory listing is refreshed last so it shows
    /// any newly created files.
    /// </summary>
    private void SaveAll() {
        this.SaveShared();
        for (int i = 0; i < this.m_profiles.Count; i++) {
            if (this.m_profiles[i].dirty) {
                string full_path = Application.persistentDataPath + "/" + this.m_profiles[i].file_name;
                if (File.Exists(full_path)) {
                    File.Delete(full_path);
                }
                BinaryFormatter bf = new BinaryFormatter();
                FileStream fs = File.Create(full_path);
                bf.Serialize(fs, this.m_profiles[i].data);
                fs.Close();
                this.m_profiles[i].dirty = false;
            }
        }
        this.RefreshFiles();
    }

    private void SaveShared() {
        string full_path = Application.persistentDataPath + "/" + "shared.prf";
        if (File.Exists(full_path)) {
            File.Delete(full_path);
        }
        BinaryFormatter bf = new BinaryFormatter();
        FileStream fs = File.Create(full_path);
        bf.Serialize(fs, this.m_shared);
        fs.Close();
        this.m_shared_dirty = false;
    }

    /// <summary>
    /// Lists every file in the folder, not just profile files; callers filter by name.
    /// </summary>
    private string[] RefreshFiles() {
        string[] files = Directory.GetFiles(Application.persistentDataPath);
        this.m_discovered_files = files;
        return files;
    }

    /// <summary>
    /// Must run after the profiles are loaded, because the stored id is matched against m_profiles.
    /// A missing or unreadable shared file gives a default SharedProfile whose id 0 matches no
    /// profile, since profile ids start at 1.
    /// </summary>
    private void LoadShared() {
        string full_path = Application.persistentDataPath + "/" + "shared.prf";
        if (File.Exists(full_path)) {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            using (FileStream fs = File.Open(full_path, FileMode.Open)) {
                try {
                    this.m_shared = ((SharedProfile)binaryFormatter.Deserialize(fs));
                }
                catch (Exception e) {
                    Debug.Log("Failed to load shared profile: " + e.Message);
                    this.m_shared = new SharedProfile();
                }
            }
        }
        else {
            this.m_shared = new SharedProfile();
        }
        this.m_active_profile = null;
        for (int i = 0; i < this.m_profiles.Count; i++) {
            if (this.m_profiles[i].id == this.m_shared.m_last_active_id) {
                // A match found on disk is assigned directly, so neither shared_dirty nor
                // update_counter changes for it.
                this.m_active_profile = this.m_profiles[i];
                break;
            }
        }
        // With no match the first loaded profile becomes active and everything is saved so
        // shared.prf records it; with no profiles the active profile stays null.
        if (this.m_active_profile == null && this.m_profiles.Count > 0) {
            this.SetActiveProfile(this.m_profiles[0]);
            this.SaveAll();
        }
    }

    /// <summary>
    /// Each matching file becomes a Profile whose id is parsed from its name: "profile_12.prf"
    /// gives "profile_12", and Substring(8) skips the eight-character "profile_" prefix to leave
    /// 12. A non-numeric id or data that fails to deserialize is logged and skipped without being
    /// added. next_id ends one past the highest id found.
    /// </summary>
    private void LoadProfiles() {
        this.UnloadAll();
        string[] files = this.RefreshFiles();
        for (int i = 0; i < files.Length; i++) {
            try {
                string fn = Path.GetFileName(files[i]);
                string fpwe = Path.GetFileNameWithoutExtension(files[i]);
                if (fn.StartsWith("profile_") && fn.EndsWith(".prf")) {
                    Profile p = ScriptableObject.CreateInstance<Profile>();
                    p.file_name = fn;
                    p.id = Convert.ToInt32(fpwe.Substring(8));
                    p.data = new Profile.ProfileData();
                    // Freshly loaded data matches the file, so it starts clean and is not
                    // rewritten by the next SaveAll.
                    p.dirty = false;
                    string full_path = Application.persistentDataPath + "/" + p.file_name;
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    using (FileStream fs = File.Open(full_path, FileMode.Open)) {
                        p.data = ((Profile.ProfileData)binaryFormatter.Deserialize(fs));
                    }
                    this.m_profiles.Add(p);
                    if (p.id >= this.m_next_id) {
                        this.m_next_id = p.id + 1;
                    }
                }
            }
            catch (Exception e) {
                Debug.Log("Failed to load profile: " + e.Message);
            }
        }
        this.LoadShared();
    }

    /// <summary>
    /// Unloads memory first, then deletes every profile file and the shared file, leaving no active
    /// profile and next_id back at 1.
    /// </summary>
    private void EraseAllProfiles() {
        Clear();
        string[] files = this.RefreshFiles();
        for (int i = 0; i < files.Length; i++) {
            string fn = Path.GetFileName(files[i]);
            if (fn.StartsWith("profile_") && fn.EndsWith(".prf")) {
                string full_path = Application.persistentDataPath + "/" + fn;
                File.Delete(full_path);
            }
        }
        string shared_path = Application.persistentDataPath + "/" + "shared.prf";
        if (File.Exists(shared_path)) {
            File.Delete(shared_path);
        }
        ++this.m_update_counter;
    }

    public static Profile Create() {
        return instance.CreateProfile();
    }

    public static void Save() {
        instance.SaveAll();
    }

    public static void Delete(Profile p) {
        instance.DeleteProfile(p);
    }

    public static void Reload() {
        instance.LoadProfiles();
    }

    public static void Clear() {
        instance.UnloadAll();
    }

    public static void Select(Profile p) {
        instance.SetActiveProfile(p);
    }

    public static void EraseAll() {
        instance.EraseAllProfiles();
    }
}
