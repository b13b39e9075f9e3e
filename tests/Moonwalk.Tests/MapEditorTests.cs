using System.IO;
using System.Linq;
using System.Reflection;
using TomShane.Neoforce.Controls;
using Xunit;

namespace Moonwalk.Tests
{
    [Collection("Game")]
    public class MapEditorTests
    {
        private readonly GameFixture f;

        public MapEditorTests(GameFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void SaveWritesTheRunningLevelAsAMapThatReloadsWithTheSameEntities()
        {
            f.Play(1);
            f.Frames(2);
            f.Run(() =>
            {
                MapEditor editor = Game.mapEditor;
                TextBox saveBox = (TextBox)typeof(MapEditor)
                    .GetField("saveBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
                saveBox.Text = "savetest.xml";
                // IO saves three folders up from the working folder, into Content/ there.
                string folder = Path.Combine("..", "..", "..", "Content");
                bool made = !Directory.Exists(folder);
                Directory.CreateDirectory(folder);
                string[] running = Game.Ents.Values.Select(e => e.name ?? "").OrderBy(n => n).ToArray();
                try
                {
                    typeof(MapEditor).GetMethod("saveButton_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(editor, new object[] { null, null });
                    Map saved = Game.fileSystem.loadMapFromSource(File.ReadAllText(Path.Combine(folder, "savetest.xml")));
                    saved.Load();
                    Game.add_remove_ents();
                    Assert.Equal(running, Game.Ents.Values.Select(e => e.name ?? "").OrderBy(n => n).ToArray());
                    Assert.NotNull(Game.Player);
                }
                finally
                {
                    File.Delete(Path.Combine(folder, "savetest.xml"));
                    if (made)
                        Directory.Delete(folder);
                }
            });
        }
    }
}
