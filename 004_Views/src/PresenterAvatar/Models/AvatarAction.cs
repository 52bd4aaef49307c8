/*
 * Describes avatar animations for display and lookup. Each AvatarAction instance carries
 * thumbnails, a state key and a category list, plus three flags that raise change notifications
 * through ObservableObject. A static table maps each animation state key to an AnimationInfo with
 * its resource id, pose, duration and categories. Three static lookups each read one field from
 * that table and turn a missing or null key into a fallback value instead of an exception.
 */
using System;
using System.Collections.Generic;

namespace PresenterAvatar.Models
{
    /// <summary>
    /// Only DefaultIdle, IsFavorite and IsChecked notify bindings when set; the other properties
    /// are plain auto-properties, so UI bound to them won't refresh after a change.
    /// </summary>
    public class AvatarAction : ObservableObject
    {
        public string ImageThumb { get; set; }
        public string GifThumb { get; set; }
        public string AnimationState { get; set; }
        public List<string> AnimationCategories { get; set; }

        private bool _defaultIdle = false;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged,
        /// unlike ObservableObject.SetProperty, which skips equal values.
        /// </summary>
        public bool DefaultIdle
        {
            get => _defaultIdle;
            set { _defaultIdle = value; OnPropertyChanged(nameof(DefaultIdle)); }
        }

        private bool _isFavorite = false;
        public bool IsFavorite
        {
            get => _isFavorite;
            set { _isFavorite = value; OnPropertyChanged(nameof(IsFavorite)); }
        }

        private bool _isChecked = false;
        public bool IsChecked
        {
            get => _isChecked;
            set { _isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        /// <summary>
        /// Strings start empty and the category list starts empty rather than null, so callers can
        /// read or append without null checks.
        /// </summary>
        public AvatarAction() {
            this.ImageThumb = "";
            this.GifThumb = "";
            // An empty state matches no table key, so the static lookups return their fallbacks
            // for a freshly built instance.
            this.AnimationState = "";
            this.AnimationCategories = new List<string>();
        }

        /// <summary>
        /// Body pose during an animation; each table entry picks one.
        /// </summary>
        public enum PsyAnimationPose
        {
            Sitting,
            Standing,
            Typing
        }

        /// <summary>
        /// Per-animation record held in AnimationDict; its fields are public and mutable, and each
        /// key has a single instance that all lookups read from.
        /// </summary>
        public class AnimationInfo
        {
            /// <summary>
            /// Names a string in the Resources class, for example "bye_bye"; it need not match the
            /// table key.
            /// </summary>
            public string ResxId;
            public PsyAnimationPose Pose;
            /// <summary>
            /// Length of one play-through; the off and typing entries use TimeSpan.Zero because
            /// they have no length here.
            /// </summary>
            public TimeSpan Duration;
            /// <summary>
            /// Category keys that also name strings in Resources, such as animation_fun; an entry
            /// may have none.
            /// </summary>
            public List<string> Categories;
        }

        /// <summary>
        /// Table key of the typing preset; comparing against this field instead of the literal
        /// keeps callers in step with the table entry.
        /// </summary>
        public static readonly string TYPING_PRESET_STATE = "Mouse and Keyboard";

        /// <summary>
        /// Keyed by animation state using the default ordinal, case-sensitive comparison, so
        /// "waving" does not find "Waving". Entries are added one by one in the static initializer,
        /// so a duplicate key throws while the type initializes and makes AvatarAction unusable.
        /// The "anim_off" entry has an empty ResxId, zero duration and no categories. Keys and
        /// resource ids can differ: "Standing Greeting" maps to "bye_bye".
        /// </summary>
        public static readonly Dictionary<string, AnimationInfo> AnimationDict = new Dictionary<string, AnimationInfo>()
        {
            { "anim_off",   new AnimationInfo() { ResxId = "",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.Zero,
                                Categories = new List<string>() } },
            { TYPING_PRESET_STATE,
                new AnimationInfo() { ResxId = "mouse_and_keyboard",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.Zero,
                                Categories = new List<string>() } },
            { "Cabbage Patch",
                new AnimationInfo() { ResxId = "cabbage_patch",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(3.833),
                                Categories = new List<string> {"animation_fun"} } },
            { "Clapping", new AnimationInfo() { ResxId = "clapping",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(3.000),
                                Categories = new List<string> {"animation_standing"} } },
            { "Explaining 1", new AnimationInfo() { ResxId = "explaining_1",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(3.933),
                                Categories = new List<string> {"animation_talking"} } },
            { "Explaining 2", new AnimationInfo() { ResxId = "explaining_2",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(5.167),
                                Categories = new List<string> {"animation_talking"} } },
            { "Explaining 3", new AnimationInfo() { ResxId = "explaining_3",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(3.767),
                                Categories = new List<string> {"animation_talking"} } },
            { "Fishing",  new AnimationInfo() { ResxId = "fishing",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(8.767),
                                Categories = new List<string> {"animation_fun"} } },
            { "Fist Pump", new AnimationInfo() { ResxId = "fist_pump",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(3.8),
                                Categories = new List<string> {"animation_fun"} } },
            { "Having A Meeting", new AnimationInfo() { ResxId = "having_a_meeting",
                                Pose = PsyAnimationPose.Sitting,
                                Duration = TimeSpan.FromSeconds(46.667),
                                Categories = new List<string> {"animation_sitting"} } },
            { "Head Bang", new AnimationInfo() { ResxId = "head_bang",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(1.9),
                                Categories = new List<string> {"animation_standing"} } },
            { "Head Nod Yes", new AnimationInfo() { ResxId = "head_nod_yes",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(2.600),
                                Categories = new List<string> {"animation_standing"} } },
            { "Hip Hop Wave", new AnimationInfo() { ResxId = "hip_hop_wave",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(5.2),
                                Categories = new List<string> {"animation_fun"} } },
            { "Listening To Music", new AnimationInfo() { ResxId = "listening_to_music",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(4.467),
                                Categories = new List<string> {"animation_standing"} } },
            { "LOL", new AnimationInfo() { ResxId = "lol",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(9.767),
                                Categories = new List<string> {"animation_fun"} } },
            { "Quick Formal Bow", new AnimationInfo() { ResxId = "quick_formal_bow",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(2.733),
                                Categories = new List<string> {"animation_standing"} } },
            { "Raise Hand", new AnimationInfo() { ResxId = "raise_hand",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(4.067),
                                Categories = new List<string> {"animation_standing"} } },
            { "Sit Down", new AnimationInfo() { ResxId = "sit_down",
                                Pose = PsyAnimationPose.Sitting,
                                Duration = TimeSpan.FromSeconds(4.433),
                                Categories = new List<string>{"animation_sitting"} } },
            { "Sit To Stand", new AnimationInfo() { ResxId = "sit_to_stand",
                                Pose = PsyAnimationPose.Sitting,
                                Duration = TimeSpan.FromSeconds(2.267),
                                Categories = new List<string> {"animation_sitting"} } },
            { "Sitting Clap", new AnimationInfo() { ResxId = "sitting_clap",
                                Pose = PsyAnimationPose.Sitting,
                                Duration = TimeSpan.FromSeconds(6.500),
                                Categories = new List<string> {"animation_sitting"} } },
            { "Sitting Idle", new AnimationInfo() { ResxId = "sitting_idle",
                                Pose = PsyAnimationPose.Sitting,
                                Duration = TimeSpan.FromSeconds(4.300),
                                Categories = new List<string>{"animation_sitting"} } },
            { "Stand Up", new AnimationInfo() { ResxId = "stand_up",
                                Pose = PsyAnimationPose.Sitting,
                                Duration = TimeSpan.FromSeconds(4.833),
                                Categories = new List<string>{"animation_sitting"} } },
            { "Standing Clap", new AnimationInfo() { ResxId = "standing_clap",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(4.433),
                                Categories = new List<string> {"animation_sitting"} } },
            { "Standing Greeting", new AnimationInfo() { ResxId = "bye_bye",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(5.100),
                                Categories = new List<string>{"animation_standing"} } },
            { "Standing Idle 1", new AnimationInfo() { ResxId = "standing_idle_1",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(2.5),
                                Categories = new List<string>{"animation_idle"} } },
            { "Standing Idle 2", new AnimationInfo() { ResxId = "standing_idle_2",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(3.000),
                                Categories = new List<string>{"animation_idle"} } },
            { "Standing Idle 3", new AnimationInfo() { ResxId = "standing_idle_3",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(6.000),
                                Categories = new List<string>{"animation_idle"} } },
            { "Telling Secrets", new AnimationInfo() { ResxId = "telling_secrets",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(10.9),
                                Categories = new List<string> {"animation_talking"} } },
            { "Thinking", new AnimationInfo() { ResxId = "thinking",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(4.233),
                                Categories = new List<string> {"animation_standing"} } },
            { "Thoughtful Head Nod", new AnimationInfo() { ResxId = "thoughtful_head_nod",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(2.933),
                                Categories = new List<string> {"animation_standing"} } },
            { "Using Phone", new AnimationInfo() { ResxId = "using_phone",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(37.233),
                                Categories = new List<string> {"animation_talking"} } },
            { "Using Tablet", new AnimationInfo() { ResxId = "using_tablet",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(33.133),
                                Categories = new List<string> {"animation_standing"} } },
            { "Waiting Idle", new AnimationInfo() { ResxId = "waiting_idle",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(2.000),
                                Categories = new List<string>{"animation_idle"} } },
            { "Waving", new AnimationInfo() { ResxId = "waving",
                                Pose = PsyAnimationPose.Standing,
                                Duration = TimeSpan.FromSeconds(4.733),
                                Categories = new List<string> {"animation_standing"} } }
        };

        /// <summary>
        /// Returns the ResxId for a state key, or "" when the key is unknown or null. Example:
        /// "Waving" gives "waving" and "Standing Greeting" gives "bye_bye". "anim_off" also gives
        /// "", so an empty result can't distinguish it from a missing key.
        /// </summary>
        public static string GetAnimationResxId(string animationState)
        {
            try{
                // The bool result is ignored. On a miss the out value is null, so the next line
                // throws NullReferenceException, and a null key throws ArgumentNullException here.
                // The catch turns both into the fallback below.
                AvatarAction.AnimationDict.TryGetValue(animationState, out AnimationInfo animationInfo);
                return animationInfo.ResxId;
            }catch(Exception){}
            return "";
        }

        /// <summary>
        /// Same lookup pattern, returning the stored Duration, or TimeSpan.Zero for an unknown or
        /// null key. Example: "Fishing" gives 8.767 seconds. The typing preset and "anim_off" also
        /// give zero, just like a missing key.
        /// </summary>
        public static TimeSpan GetAnimatioDuration(string animationState)
        {
            try
            {
                AvatarAction.AnimationDict.TryGetValue(animationState, out AnimationInfo animationInfo);
                return animationInfo.Duration;
            }
            catch (Exception) { }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Returns a state's category list, or null for an unknown or null key. "anim_off" and the
        /// typing preset give an empty list instead, so callers must handle both null and empty.
        /// </summary>
        public static List<string> GetAnimationCategories(string animationState)
        {
            try
            {
                AvatarAction.AnimationDict.TryGetValue(animationState, out AnimationInfo animationInfo);
                // This is the list instance stored in the static table, not a copy. Adding to it
                // or clearing it changes what every later lookup of that state returns.
                return animationInfo.Categories;
            }
            catch (Exception) { }
            return null;
        }
    }
}
