/*
 * Reads and rewrites the [DirectX] section of an INI-style configuration file, holding five
 * options as list positions that a bound view can observe through PropertyChanged. LoadFromFile
 * scans the file line by line and passes each recognized value through a Get...Index mapping into
 * the matching property. SaveToFile runs the reverse Get...Value mappings and hands each text
 * value to UpdateOrAddSetting, which rescans the in-memory line list on every call and either
 * replaces the setting in place or inserts it. Both public methods return without doing anything
 * when the file does not exist, so saving never creates a file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace VelriRel
{
    public class DGVoodooSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Each index is a zero-based position in the lists of the Get...Index and Get...Value
        /// mappings below. The setters accept any int, and an out-of-range index only meets a
        /// mapping's default when it is saved.
        /// </summary>
        private int _vramIndex;
        private int _filteringIndex;
        private int _mipmappingIndex;
        private int _antialiasingIndex;
        private bool _fastVideoMemoryAccess;

        public int VRAMIndex
        {
            get => _vramIndex;
            set
            {
                // Setters raise PropertyChanged on every assignment, even when the value is
                // unchanged, so each key found during a load produces a notification.
                _vramIndex = value;
                OnPropertyChanged(nameof(VRAMIndex));
            }
        }

        public int FilteringIndex
        {
            get => _filteringIndex;
            set
            {
                _filteringIndex = value;
                OnPropertyChanged(nameof(FilteringIndex));
            }
        }

        public int MipmappingIndex
        {
            get => _mipmappingIndex;
            set
            {
                _mipmappingIndex = value;
                OnPropertyChanged(nameof(MipmappingIndex));
            }
        }

        public int AntialiasingIndex
        {
            get => _antialiasingIndex;
            set
            {
                _antialiasingIndex = value;
                OnPropertyChanged(nameof(AntialiasingIndex));
            }
        }

        public bool FastVideoMemoryAccess
        {
            get => _fastVideoMemoryAccess;
            set
            {
                _fastVideoMemoryAccess = value;
                OnPropertyChanged(nameof(FastVideoMemoryAccess));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Values are applied as they are met, so a key that appears twice in the section ends with
        /// its last value, and options absent from the file keep their current values.
        /// </summary>
        public void LoadFromFile(string configPath)
        {
            // A missing file leaves every property untouched and raises no error.
            if (!File.Exists(configPath)) return;

            try
            {
                var lines = File.ReadAllLines(configPath);
                // Starts false, so keys before the first header are never read.
                bool inDirectXSection = false;

                foreach (var line in lines)
                {
                    var trimmedLine = line.Trim();

                    // Skip empty lines and comments
                    if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith(";"))
                        continue;

                    // Check for section headers
                    if (trimmedLine.Equals("[DirectX]", StringComparison.OrdinalIgnoreCase))
                    {
                        // The header test ignores case. Any other bracketed line closes the
                        // section, and a later [DirectX] header reopens it, so its keys are read
                        // too.
                        inDirectXSection = true;
                        continue;
                    }
                    else if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                    {
                        inDirectXSection = false;
                        continue;
                    }

                    // Only process lines within DirectX section
                    if (inDirectXSection)
                    {
                        // Splitting at the first '=' only keeps any '=' that is inside the value;
                        // a line with no '=' yields one part and is skipped.
                        var parts = trimmedLine.Split(new[] { '=' }, 2);
                        if (parts.Length != 2) continue;

                        var key = parts[0].Trim();
                        var value = parts[1].Trim();

                        // Keys compare case-insensitively, and unknown keys fall through the
                        // switch without effect.
                        switch (key.ToLower())
                        {
                            case "vram":
                                // A VRAM value that is not an integer leaves VRAMIndex as it was,
                                // while any integer outside the list maps to index 5: "1024" gives
                                // 3, "3000" gives 5.
                                if (int.TryParse(value, out int vram))
                                {
                                    VRAMIndex = GetVRAMIndex(vram);
                                }
                                break;
                            case "filtering":
                                FilteringIndex = GetFilteringIndex(value);
                                break;
                            case "mipmapping":
                                MipmappingIndex = GetMipmappingIndex(value);
                                break;
                            case "antialiasing":
                                AntialiasingIndex = GetAntialiasingIndex(value);
                                break;
                            case "fastvideomemoryaccess":
                                // Only the text true, in any case, sets the flag; every other
                                // value, including 1, clears it.
                                FastVideoMemoryAccess = value.ToLower() == "true";
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception reaches the caller after any properties set from earlier lines
                // have already changed.
                throw ;
            }
        }

        /// <summary>
        /// Inverse of GetVRAMValue for the six listed megabyte counts.
        /// </summary>
        private int GetVRAMIndex(int value)
        {
            return value switch
            {
                128 => 0,
                256 => 1,
                512 => 2,
                1024 => 3,
                2048 => 4,
                4096 => 5,
                _ => 5 // Default to 4GB
            };
        }

        /// <summary>
        /// Matching is case-insensitive, so AppDriven and appdriven both give 0, and any text other
        /// than 2, 4, 8 or 16 also gives 0.
        /// </summary>
        private int GetFilteringIndex(string value)
        {
            return value.ToLower() switch
            {
                "appdriven" => 0,
                "2" => 1,
                "4" => 2,
                "8" => 3,
                "16" => 4,
                _ => 0 // Default to AppDriven
            };
        }

        /// <summary>
        /// Unrecognized text gives 1, the same index as appdriven.
        /// </summary>
        private int GetMipmappingIndex(string value)
        {
            return value.ToLower() switch
            {
                "disabled" => 0,
                "appdriven" => 1,
                "autogen_bilinear" => 2,
                "autogen_point" => 3,
                _ => 1 // Default to AppDriven
            };
        }

        /// <summary>
        /// Unrecognized text gives 1, the same index as appdriven; "4X" matches "4x" because of the
        /// lowering.
        /// </summary>
        private int GetAntialiasingIndex(string value)
        {
            return value.ToLower() switch
            {
                "off" => 0,
                "appdriven" => 1,
                "2x" => 2,
                "4x" => 3,
                "8x" => 4,
                _ => 1 // Default to AppDriven
            };
        }

        private string ExtractValue(string line)
        {
            var parts = line.Split(new[] { '=' }, 2);
            if (parts.Length != 2) return string.Empty;
            return parts[1].Trim();
        }

        /// <summary>
        /// Only the five DirectX keys are touched; every other line, including comments and other
        /// sections, is written back as read.
        /// </summary>
        public void SaveToFile(string configPath)
        {
            // The call just returns when the file is missing, so UpdateOrAddSetting's
            // section-creating branch only runs on an existing file without [DirectX].
            if (!File.Exists(configPath)) return;

            var lines = File.ReadAllLines(configPath).ToList();

            // Each call rescans the list. If the file has no [DirectX] section, the first call
            // appends one, and the four later calls find it as the last section and append their
            // lines after it.
            UpdateOrAddSetting(lines, "VRAM", GetVRAMValue());
            UpdateOrAddSetting(lines, "Filtering", GetFilteringValue());
            UpdateOrAddSetting(lines, "Mipmapping", GetMipmappingValue());
            UpdateOrAddSetting(lines, "Antialiasing", GetAntialiasingValue());
            // bool.ToString gives True or False; lowering it yields the true/false text that
            // LoadFromFile compares against.
            UpdateOrAddSetting(lines, "FastVideoMemoryAccess", FastVideoMemoryAccess.ToString().ToLower());

            File.WriteAllLines(configPath, lines);
        }

        /// <summary>
        /// Any index outside 0 to 5 writes 4096, which reloads as index 5.
        /// </summary>
        private string GetVRAMValue()
        {
            return VRAMIndex switch
            {
                0 => "128",
                1 => "256",
                2 => "512",
                3 => "1024",
                4 => "2048",
                5 => "4096",
                _ => "4096" // Default to 4GB
            };
        }

        /// <summary>
        /// An out-of-range index writes appdriven, which reloads as 0, so a save and reload resets
        /// it.
        /// </summary>
        private string GetFilteringValue()
        {
            return FilteringIndex switch
            {
                0 => "appdriven",
                1 => "2",
                2 => "4",
                3 => "8",
                4 => "16",
                _ => "appdriven" // Default to AppDriven
            };
        }

        /// <summary>
        /// An out-of-range index writes appdriven, which reloads as 1.
        /// </summary>
        private string GetMipmappingValue()
        {
            return MipmappingIndex switch
            {
                0 => "disabled",
                1 => "appdriven",
                2 => "autogen_bilinear",
                3 => "autogen_point",
                _ => "appdriven" // Default to AppDriven
            };
        }

        /// <summary>
        /// An out-of-range index writes appdriven, which reloads as 1.
        /// </summary>
        private string GetAntialiasingValue()
        {
            return AntialiasingIndex switch
            {
                0 => "off",
                1 => "appdriven",
                2 => "2x",
                3 => "4x",
                4 => "8x",
                _ => "appdriven" // Default to AppDriven
            };
        }
        /// <summary>
        /// Replaces or adds one line of the form key = value in the in-memory list, with the key
        /// left-aligned and padded to 35 characters: VRAM is followed by 31 spaces and then " =
        /// 4096".
        /// </summary>
        private void UpdateOrAddSetting(List<string> lines, string setting, string value)
        {
            bool inDirectXSection = false;
            bool settingFound = false;
            int directXSectionIndex = -1;
            int nextSectionIndex = -1;

            // First locate the DirectX section boundaries
            for (int i = 0; i < lines.Count; i++)
            {
                var trimmedLine = lines[i].TrimStart();

                // Only leading whitespace is trimmed before this case-insensitive comparison. The
                // scan stops at the first other bracketed header after the section.
                if (trimmedLine.Equals("[DirectX]", StringComparison.OrdinalIgnoreCase))
                {
                    inDirectXSection = true;
                    directXSectionIndex = i;
                    continue;
                }
                else if (inDirectXSection && trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                {
                    nextSectionIndex = i;
                    break;
                }
            }

            // If we found DirectX section but no next section, treat end of file as boundary
            if (directXSectionIndex != -1 && nextSectionIndex == -1)
            {
                // When [DirectX] is the last section, the bound is one past the last line, so the
                // search covers the rest of the file and an insert appends.
                nextSectionIndex = lines.Count;
            }

            if (directXSectionIndex != -1)
            {
                // Look for existing setting within known DirectX section boundaries
                for (int i = directXSectionIndex + 1; i < nextSectionIndex; i++)
                {
                    var trimmedLine = lines[i].TrimStart();
                    // The test is a case-insensitive prefix match on the trimmed line, and only
                    // the first matching line is replaced. The rewrite drops its indentation and
                    // anything after the value.
                    if (trimmedLine.StartsWith(setting, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = $"{setting,-35} = {value}";
                        settingFound = true;
                        break;
                    }
                }

                // If setting wasn't found, insert it before the next section
                if (!settingFound)
                {
                    // Inserting at the next header's index places the line directly above that
                    // header, after any blank or comment lines that close the section.
                    lines.Insert(nextSectionIndex, $"{setting,-35} = {value}");
                }
            }
            else
            {
                // No DirectX section found, create one with the setting
                lines.Add(""); // Add blank line before new section
                // With no section, a blank line, the header and the setting are appended at the
                // end of the list.
                lines.Add("[DirectX]");
                lines.Add($"{setting,-35} = {value}");
            }
        }
    }
}
