/*
 * Builds the built-in list of keyboard shortcuts and merges it into the shortcut set kept in
 * application settings. Saved entries are matched to defaults by Name only, so a key the user
 * changed survives, while any default name missing from the saved set is appended. The merged set
 * is then written back and saved. The return value is the default list, which is also the saved
 * list only when nothing had been saved before.
 */
using Launcher.Properties;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels.SettingsViewModels;
using System.Collections.Generic;
using System.Windows.Input;

namespace Launcher.Studio.Common.MockDatas
{
    public static class ShortcutMockData
    {
        /// <summary>
        /// Each call rebuilds the defaults and rewrites the settings, so after one call every
        /// default name is present and later calls append nothing.
        /// </summary>
        public static List<ShortcutEntityModel> GetDataShortcuts()
        {
            // Twenty-three entries, each pairing a Name with a KeyChar string and a WPF Key; the
            // two are separate fields, so editing an entry means keeping both in step by hand,
            // e.g. "<" with Key.OemComma.
            var defaultShortcuts = new List<ShortcutEntityModel>()
            {
                new ShortcutEntityModel()
                {
                    // Names must stay unique and stable: the merge below treats an entry as
                    // already saved when any saved entry has the same Name, so renaming one here
                    // makes it appear as an extra entry beside the old saved one.
                    Name = "PersonaTransparencyLower",
                    KeyChar = "<",
                    KeyCode = Key.OemComma
                },
                new ShortcutEntityModel()
                {
                    Name = "PersonaTransparencyHigher",
                    KeyChar = ">",
                    KeyCode = Key.OemPeriod
                },
                new ShortcutEntityModel()
                {
                    Name = "MiniPersonaToolbar",
                    KeyChar = "T",
                    KeyCode = Key.T
                },
                new ShortcutEntityModel()
                {
                    Name = "MirrorPersona",
                    KeyChar = "M",
                    KeyCode = Key.M
                },
                new ShortcutEntityModel()
                {
                    Name = "Video",
                    KeyChar = "V",
                    KeyCode = Key.V
                },
                new ShortcutEntityModel()
                {
                    Name = "ShowBackground",
                    KeyChar = "B",
                    KeyCode = Key.B
                },
                new ShortcutEntityModel()
                {
                    Name = "MultiplePersona",
                    KeyChar = "R",
                    KeyCode = Key.R
                },
                new ShortcutEntityModel()
                {
                    Name = "PersonaSizeSmaller",
                    KeyChar = "-",
                    KeyCode = Key.OemMinus
                },
                new ShortcutEntityModel()
                {
                    Name = "PersonaSizeBigger",
                    KeyChar = "+",
                     KeyCode = Key.OemPlus
                },
                new ShortcutEntityModel()
                {
                    Name = "GrayScale",
                    KeyChar = "G",
                    KeyCode = Key.G
                },
                new ShortcutEntityModel()
                {
                    Name = "BacklightCorrection",
                    KeyChar = "C",
                    KeyCode = Key.C
                },
                new ShortcutEntityModel()
                {
                    Name = "DisableChair",
                    KeyChar = "D",
                    KeyCode = Key.D
                },
                new ShortcutEntityModel()
                {
                    Name = "PositionBottomLeft",
                    KeyChar = "←",
                    KeyCode = Key.Left,
                },
                new ShortcutEntityModel()
                {
                    Name = "PositionBottomRight",
                    KeyChar = "→",
                    KeyCode = Key.Right
                },
                new ShortcutEntityModel()
                {
                    Name = "PositionTopLeft",
                    KeyChar = "5",
                    KeyCode = Key.D5
                },
                new ShortcutEntityModel()
                {
                    Name = "PositionTopRight",
                    KeyChar = "6",
                    KeyCode = Key.D6
                },
                new ShortcutEntityModel()
                {
                    Name = "PositionCenter",
                    KeyChar = "↓",
                    KeyCode = Key.Down
                },
                new ShortcutEntityModel()
                {
                    Name = "Preset1",
                    KeyChar = "1",
                    KeyCode = Key.D1
                },
                new ShortcutEntityModel()
                {
                    Name = "Preset2",
                    KeyChar = "2",
                    KeyCode = Key.D2
                },
                new ShortcutEntityModel()
                {
                    Name = "Preset3",
                    KeyChar = "3",
                    KeyCode = Key.D3
                },
                new ShortcutEntityModel()
                {
                    Name = "Preset4",
                    KeyChar = "4",
                    KeyCode = Key.D4
                },
                new ShortcutEntityModel()
                {
                    Name = "Undo",
                    KeyChar = "Z",
                    KeyCode = Key.Z
                },
                new ShortcutEntityModel()
                {
                    Name = "Redo",
                    KeyChar = "Y",
                    KeyCode = Key.Y
                },
            };
            // Used only when nothing usable is saved; in the other branch it is replaced by the
            // saved object itself.
            ShortcutViewModel shortcutVM = new ShortcutViewModel();
            ShortcutViewModel saveVM = Settings.Default.Shortcuts;
            // Either a missing view model or a missing list counts as nothing saved, and the whole
            // default list becomes the saved set.
            if (saveVM == null || saveVM.Shortcuts == null)
            {
                shortcutVM.Shortcuts = defaultShortcuts;
            }
            else
            {
                // Aliases the saved object rather than copying it, so the additions below go
                // straight into the list that Settings.Default already holds.
                shortcutVM = saveVM;
                defaultShortcuts.ForEach(d =>
                {
                    // Example: if the saved list has "Undo" bound to Key.U but lacks "Redo", Undo
                    // keeps Key.U and Redo is appended with Key.Y; a default whose name is found
                    // is never compared by key.
                    if (!saveVM.Shortcuts.Exists(p => p.Name == d.Name))
                    {
                        shortcutVM.Shortcuts.Add(d);
                    }
                });
            }
            // Reassigning and saving persists the merged set, including any defaults just
            // appended, to the user settings store.
            Settings.Default.Shortcuts = shortcutVM;
            Settings.Default.Save();
            // Returns the default entries with their default keys; only when nothing was saved is
            // this the same list object now held in settings, otherwise the user's bindings live
            // only in Settings.Default.Shortcuts.
            return defaultShortcuts;
        }
    }
}
