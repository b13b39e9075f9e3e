/*
 * Drives the map editor through its private handlers and fields, reached by reflection, and
 * through the F1, Delete and R keys the fixture holds down: saving the running level to a file and
 * reloading it, selecting, copying, pasting and deleting ents under the cursor, loading a built
 * map, and the error dialogs for bad clipboard text, missing files and a non-numeric world size.
 * Each test that opens the editor with a tap of F1 closes it with another, so the shared game is
 * back in play for the tests that follow.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Moonwalk.Levels;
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
                // made records whether the test created Content, so the finally block removes only
                // a folder it made, while the saved file is always deleted.
                bool made = !Directory.Exists(folder);
                Directory.CreateDirectory(folder);
                // Names are sorted, with null names as empty strings, so the comparison ignores
                // order but still counts duplicates.
                string[] running = Game.Ents.Values.Select(e => e.name ?? "").OrderBy(n => n).ToArray();
                try
                {
                    typeof(MapEditor).GetMethod("saveButton_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(editor, new object[] { null, null });
                    Map saved = Game.fileSystem.loadMapFromSource(File.ReadAllText(Path.Combine(folder, "savetest.xml")));
                    // Loading the saved map queues its ents; add_remove_ents applies them before
                    // the names are compared with those of the running level.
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

        private static T field<T>(string name)
        {
            return (T)typeof(MapEditor).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.mapEditor);
        }

        /// <summary>Calls the handler that the editor's button, menu item or click reaches.</summary>
        private static void press(string handler)
        {
            MethodInfo m = typeof(MapEditor).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            // Handlers with no parameters get no arguments; the editor's event handlers get a null
            // sender and null event arguments.
            m.Invoke(Game.mapEditor, m.GetParameters().Length == 0 ? null : new object[] { null, null });
        }

        /// <summary>A left click with the cursor's sensor on the ent, in the editor's frozen world.</summary>
        private static void clickOn(Ent e)
        {
            // updateFrozen refreshes contacts without stepping the world, so the sensor's touch is
            // seen by selectNewEnts.
            field<PhysBody>("mouseSensor").setPosition(e.getBody().lastPosition);
            Game.physics.updateFrozen();
            press("selectNewEnts");
        }

        private static Color tint(Ent e)
        {
            return ((Sprite)e.getSystem("Sprite")).tint;
        }

        [Fact]
        public void TheEntUnderTheCursorIsSelectedCopiedPastedAndDeleted()
        {
            f.Play(1);
            // One tap of F1 opens the editor; the last line of the test taps it again to close it.
            f.Tap(Keys.F1);
            Ent part = null, copy = null;
            f.Run(() =>
            {
                Assert.True(Game.mapEditor.active);
                Ent planet = Game.Planets[0];
                part = Game.Ents.Values.First(e => e.hasSystem("Collectable"));
                clickOn(planet);
                Assert.Same(planet, Game.mapEditor.selectedEnt);
                // The selected ent is tinted red, and selecting another turns the planet back to
                // white.
                Assert.Equal(Color.Red, tint(planet));
                clickOn(part);
                Assert.Same(part, Game.mapEditor.selectedEnt);
                Assert.Equal(Color.Red, tint(part));
                Assert.Equal(Color.White, tint(planet));
                press("copyItem_Click");
                press("pasteItem_Click");
            });
            // A frame lets the pasted copy join Game.Ents before it is checked.
            f.Frames(1);
            f.Run(() =>
            {
                copy = Game.mapEditor.entToPlace;
                Assert.NotSame(part, copy);
                Assert.Contains(copy, Game.Ents.Values);
                Assert.Equal(part.name, copy.name);
                Assert.True(copy.hasSystem("Collectable"));
            });
            // Holding Delete for one frame is expected to remove both the selected part and the
            // copy being placed.
            f.Hold(Keys.Delete, true);
            f.Frames(1);
            f.Hold(Keys.Delete, false);
            f.Frames(1);
            f.Run(() =>
            {
                Assert.DoesNotContain(part, Game.Ents.Values);
                Assert.DoesNotContain(copy, Game.Ents.Values);
            });

            // A pasted ent once put down stays when another one is deleted, which dies once
            // however long Delete is held.
            Ent npc = null;
            f.Run(() =>
            {
                npc = Game.Ents.Values.First(e => e.hasSystem("Talkable"));
                press("pasteItem_Click");
                copy = Game.mapEditor.entToPlace;
                // Clearing entPlacerActive puts the copy down, so it is no longer the ent being
                // placed when Delete is held.
                Game.mapEditor.entPlacerActive = false;
                clickOn(npc);
                Assert.Same(npc, Game.mapEditor.selectedEnt);
            });
            f.Hold(Keys.Delete, true);
            f.Frames(3);
            f.Hold(Keys.Delete, false);
            f.Frames(1);
            f.Run(() =>
            {
                Assert.DoesNotContain(npc, Game.Ents.Values);
                // Three frames of Delete must leave the NPC's ID in deadEnts exactly once.
                Assert.Single(Game.deadEnts, id => id == npc.ID);
                Assert.Contains(copy, Game.Ents.Values);
            });
            f.Tap(Keys.F1);
        }

        [Fact]
        public void LoadLoadsABuiltMapAndTheGameKeysWorkOnceTheEditorCloses()
        {
            f.Play(1);
            f.Tap(Keys.F1);
            Level level = null;
            f.Run(() =>
            {
                level = Level.currentLevel;
                field<TextBox>("loadBox").Text = "Maps/level2.xml";
                press("loadButton_Click");
                Game.add_remove_ents();
                // Level 2's map has the moon on its orbit.
                Assert.Contains(Game.Ents.Values, e => e.hasSystem("KeplerOrbit"));
            });
            f.Tap(Keys.F1);
            // R must load a new level instance once the editor is closed, showing the game keys
            // work again.
            f.Tap(Keys.R);
            f.Run(() => Assert.NotSame(level, Level.currentLevel));
        }

        [Fact]
        public void PasteMapLoadsTheClipboardsMapAndOtherTextMissingFilesOrABadSizeShowTheErrorDialog()
        {
            f.Play(1);
            f.Tap(Keys.F1);
            f.Run(() =>
            {
                string[] running = Game.Ents.Values.Select(e => e.name ?? "").OrderBy(n => n).ToArray();
                PhysicsManager before = Game.physics;
                // Any serialized map will do; this one is an empty 50000 by 50000 world.
                System.Windows.Forms.Clipboard.SetText(Game.fileSystem.SerializeMap(new Map(true, new Vector2(50000, 50000), new FRect(0, 0, 0, 0))));
                // The right-click menu that Paste Map is picked from closes with it.
                typeof(MapEditor).GetField("menuOpen", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game.mapEditor, true);
                press("loadFromClipboard_Click");
                Assert.False(field<bool>("menuOpen"));
                Game.add_remove_ents();
                // A successful paste is expected to replace the physics world.
                Assert.NotSame(before, Game.physics);
                Ent mouse = field<Ent>("mouseEnt");
                // The editor's mouse ent is left out, since it exists besides the level's ents.
                Assert.Equal(running, Game.Ents.Values.Where(e => e != mouse).Select(e => e.name ?? "").OrderBy(n => n).ToArray());

                // The GUI manager's private control list is read to find the dialogs it shows.
                List<Control> shown = (List<Control>)typeof(Manager)
                    .GetField("controls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.guiManager);
                System.Windows.Forms.Clipboard.SetText("not a map");
                press("loadFromClipboard_Click");
                Dialog error = shown.OfType<Dialog>().Last();
                Assert.Equal("Error", error.Text);
                // A failed paste keeps the same mouse ent, so nothing was reloaded.
                Assert.Same(mouse, field<Ent>("mouseEnt"));
                // The dialog is removed so the count below starts from zero.
                Game.guiManager.Remove(error);

                field<TextBox>("entPlaceBox").Text = "nosuchent.xml";
                press("putEnt_Click");
                Assert.False(Game.mapEditor.entPlacerActive);
                field<TextBox>("loadBox").Text = "Maps/nosuchmap.xml";
                press("loadButton_Click");
                TextBox width = field<TextBox>("worldSizeXbox");
                string size = width.Text;
                width.Text = "wide";
                press("saveButton_Click");
                width.Text = size;
                List<Dialog> errors = shown.OfType<Dialog>().ToList();
                // Three dialogs are expected: a missing ent file, a missing map and a width that
                // is not a number; the missing ent also leaves the placer off.
                Assert.Equal(3, errors.Count);
                Assert.All(errors, d => Assert.Equal("Error", d.Text));
                errors.ForEach(Game.guiManager.Remove);
            });
            f.Tap(Keys.F1);
            // Closing the editor after the errors must leave input enabled.
            f.Run(() => Assert.False(Game.input.disabled));
        }
    }
}
