/*
 * Tests that DGVoodooSettings reads and writes only the [DirectX] section of a config file. Each
 * test instance gets its own temp file, named with a fresh GUID, and Dispose deletes it. The tests
 * cover case-insensitive reading, appending a missing section, rewriting an existing one in place
 * and leaving a missing file alone.
 */
using System;
using System.IO;
using Xunit;

namespace VelriRel.Tests
{
    public class DGVoodooSettingsTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so the name is unique to this
        /// instance.
        /// </summary>
        private readonly string _configPath = Path.Combine(Path.GetTempPath(), $"dgvoodoo_{Guid.NewGuid():N}.conf");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so Dispose also works after the
            // missing-file test.
            File.Delete(_configPath);
        }

        [Fact]
        public void LoadFromFile_ReadsOnlyDirectXSectionInAnyKeyCase()
        {
            // The [General] and [Glide] VRAM values differ from the DirectX one, so reading the
            // wrong section would give a different index.
            File.WriteAllLines(_configPath, new[]
            {
                "[General]",
                "VRAM = 256",
                "[DirectX]",
                "vram = 1024",
                "FILTERING = 16",
                "Mipmapping = autogen_point",
                "antialiasing = 4x",
                "FastVideoMemoryAccess = TRUE",
                "[Glide]",
                "VRAM = 128"
            });
            var settings = new DGVoodooSettings();

            settings.LoadFromFile(_configPath);

            // VRAM 1024 maps to index 3, and "TRUE" in capitals still reads as true.
            Assert.Equal(3, settings.VRAMIndex);
            Assert.Equal(4, settings.FilteringIndex);
            Assert.Equal(3, settings.MipmappingIndex);
            Assert.Equal(3, settings.AntialiasingIndex);
            Assert.True(settings.FastVideoMemoryAccess);
        }

        [Fact]
        public void SaveToFile_AppendsMissingSectionAndLoadsBackTheSameValues()
        {
            // The file has no [DirectX] section, so saving must append one and keep the existing
            // lines.
            File.WriteAllLines(_configPath, new[] { "[General]", "Theme = dark" });
            var saved = new DGVoodooSettings
            {
                VRAMIndex = 2,
                FilteringIndex = 1,
                MipmappingIndex = 0,
                AntialiasingIndex = 4,
                FastVideoMemoryAccess = true
            };

            saved.SaveToFile(_configPath);
            var loaded = new DGVoodooSettings();
            loaded.LoadFromFile(_configPath);

            var lines = File.ReadAllLines(_configPath);
            // The original line stays at index 1, and the new header is expected at index 3, after
            // the two original lines and one more line.
            Assert.Equal("Theme = dark", lines[1]);
            Assert.Equal("[DirectX]", lines[3]);
            Assert.Equal(2, loaded.VRAMIndex);
            Assert.Equal(1, loaded.FilteringIndex);
            Assert.Equal(0, loaded.MipmappingIndex);
            Assert.Equal(4, loaded.AntialiasingIndex);
            Assert.True(loaded.FastVideoMemoryAccess);
        }

        [Fact]
        public void SaveToFile_RewritesExistingSectionAndInsertsBeforeNextHeader()
        {
            // The existing key is indented and in lowercase; it must still be recognized as the
            // VRAM entry and replaced.
            File.WriteAllLines(_configPath, new[] { "[DirectX]", "  vram = 128", "[Glide]", "VRAM = 128" });
            var settings = new DGVoodooSettings { VRAMIndex = 3 };

            settings.SaveToFile(_configPath);

            var lines = File.ReadAllLines(_configPath);
            // Eight lines: the header, five rewritten keys (index 1 to 5), then [Glide] and its
            // line; the old indented line is not kept.
            Assert.Equal(8, lines.Length);
            // Keys are written left-aligned in a 35-character column, and index 3 is written back
            // as 1024.
            Assert.Equal($"{"VRAM",-35} = 1024", lines[1]);
            Assert.Equal($"{"FastVideoMemoryAccess",-35} = false", lines[5]);
            Assert.Equal("[Glide]", lines[6]);
            Assert.Equal("VRAM = 128", lines[7]);
        }

        [Fact]
        public void MissingFile_IsNeitherReadNorCreated()
        {
            var settings = new DGVoodooSettings { VRAMIndex = 1 };

            // Loading a missing file leaves VRAMIndex at 1, and saving does not create the file.
            settings.LoadFromFile(_configPath);
            settings.SaveToFile(_configPath);

            Assert.Equal(1, settings.VRAMIndex);
            Assert.False(File.Exists(_configPath));
        }
    }
}
