/*
 * An F1-toggled in-game map editor. It shows a Neoforce sidebar for saving and loading map files,
 * setting the world size and loading Ent files, and it handles mouse and keyboard input for
 * placing, selecting, dragging, rotating, copying, pasting and deleting Ents. Each frame, update
 * calls manageInput, which converts the cursor to world space and hands off to one of the
 * placement, drag or selection paths, then to the delete, Tab popup, right-click menu, copy/paste
 * and camera handlers. The fields entPlacerActive, isMovingEnt, menuOpen and popupActive decide
 * which of those paths may run. A small sensor body on mouseEnt follows the cursor; its collisions
 * drive selection, and mouseEnt is the camera target while Space is held.
 */
#region Use
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    using TomShane.Neoforce.Controls;
    using Component = TomShane.Neoforce.Controls.Component;
    using EventArgs = TomShane.Neoforce.Controls.EventArgs;
    using EventHandler = TomShane.Neoforce.Controls.EventHandler;
#endregion

namespace Moonwalk
{
    /// <summary>
    /// One instance holds the sidebar and all editor state; update must run every frame for the
    /// editor to open, since F1 is read there.
    /// </summary>
    public class MapEditor
    {
        /// <summary>
        /// Sensor body moved to the cursor on every active frame; Game.physics.collisionsOf on it
        /// gives the bodies under the cursor for selection.
        /// </summary>
        private PhysBody mouseSensor;
        /// <summary>
        /// wasF1Pressed and tabPressed remember a key held on an earlier frame so its action fires
        /// once, on release; isMovingEnt stays true from a left press on the selected Ent until the
        /// button is released.
        /// </summary>
        private bool wasF1Pressed = false, isMovingEnt = false, tabPressed = false;
        private Manager guiManager;
        private Map currentMap;
        private IO fileSystem;
        private Sidebar mainmenu;
        public bool active = false;
        public SpriteFont zedfont;
        private TextBox saveBox, loadBox;
        private Label saveBoxLabel, loadBoxLabel;
        private Button saveButton, loadButton;
        private Label worldSizeX, worldSizeY;
        private TextBox worldSizeXbox, worldSizeYbox;
        private ContextMenu entMenu;
        private Label entPlaceLabel;
        private TextBox entPlaceBox;
        private Button putEnt;

        public bool entPlacerActive = false;
        /// <summary>
        /// XML of the last copied Ent; it is null until the first copy, and the Paste Ent menu item
        /// does nothing while it is null.
        /// </summary>
        private String copySource = null;
        public String entStringToPlace = "";
        public Ent entToPlace;
        public Ent selectedEnt;
        /// <summary>
        /// Vector from the cursor to the selected Ent's lastPosition, taken when a drag starts, so
        /// the Ent keeps the point it was grabbed by instead of snapping its centre to the cursor.
        /// </summary>
        private Vector2 movementOffset;
        /// <summary>
        /// Carries mouseSensor and is the camera target while Space is held; each map load replaces
        /// it.
        /// </summary>
        private Ent mouseEnt = new Ent();
        /// <summary>
        /// menuOpen is set when a right-click menu is built and cleared by its item handlers;
        /// popupActive follows the text popup's open and focus state. While either is true,
        /// selection, dragging, deletes and Tab popups are skipped.
        /// </summary>
        private bool menuOpen = false, popupActive = false;
        /// <summary>
        /// Camera target saved when Space hands the camera to mouseEnt, and restored when Space is
        /// released.
        /// </summary>
        public Ent lastCameraTarget;
        /// <summary>
        /// World-space cursor from the latest active manageInput call; the paste menu item reads it
        /// because a menu click carries no mouse state.
        /// </summary>
        private Vector2 mousePos;

        /// <summary>
        /// Builds the hidden sidebar with fixed pixel positions, with the save and load rows
        /// anchored to SCREENY. It then wires the three button handlers and creates the mouse
        /// sensor. Game.contentManager must already be usable, because the font is loaded here.
        /// </summary>
        public MapEditor(Manager manager, IO fileSys)
        {
            guiManager = manager;
            fileSystem = fileSys;

            mainmenu = new Sidebar(manager);
            mainmenu.Visible = false;
            mainmenu.Left = 0;
            mainmenu.Top = 0;
            mainmenu.Width = 350;
            mainmenu.Height = Info.GameInfo.SCREENY;
            mainmenu.Init();
            mainmenu.Text = "Map Editor";
            mainmenu.Passive = false;
            mainmenu.Focused = true;

            worldSizeX = new Label(manager);
            worldSizeX.Text = "World Size (X): ";
            worldSizeX.Left = 25;
            worldSizeX.Top = 50;
            worldSizeX.Width = 150;
            worldSizeY = new Label(manager);
            worldSizeY.Text = "World Size (Y): ";
            worldSizeY.Left = 25;
            worldSizeY.Top = 90;
            worldSizeY.Width = 150;
            worldSizeXbox = new TextBox(manager);
            worldSizeXbox.Top = 65;
            worldSizeXbox.Left = 25;
            worldSizeXbox.Width = 150;
            // Default world size; these boxes are parsed only when Save is clicked.
            worldSizeXbox.Text = "50000";
            worldSizeYbox = new TextBox(manager);
            worldSizeYbox.Top = 105;
            worldSizeYbox.Left = 25;
            worldSizeYbox.Width = 150;
            worldSizeYbox.Text = "50000";

            mainmenu.Add(worldSizeX);
            mainmenu.Add(worldSizeY);
            mainmenu.Add(worldSizeXbox);
            mainmenu.Add(worldSizeYbox);

            saveBox = new TextBox(manager);
            saveBox.Left = 25;
            saveBox.Top = Info.GameInfo.SCREENY - 100;
            saveBox.Text = "debugmap.xml";
            saveBox.Width = 230;
            saveBox.Visible = true;
            saveBox.Passive = false;
            saveBox.ReadOnly = false;
            saveBoxLabel = new Label(manager);
            saveBoxLabel.Text = "Save: ";
            saveBoxLabel.Left = 25;
            saveBoxLabel.Top = Info.GameInfo.SCREENY - 120;
            saveBoxLabel.Visible = true;
            saveButton = new Button(manager);
            saveButton.Text = "SAVE";
            saveButton.ToolTip = new ToolTip(manager);
            saveButton.ToolTip.Text = "Saves the state of the current game as a map file relative to content folder.";
            saveButton.Left = 260;
            saveButton.Top = Info.GameInfo.SCREENY - 100;

            loadBox = new TextBox(manager);
            loadBox.Left = 25;
            loadBox.Top = Info.GameInfo.SCREENY - 50;
            loadBox.Text = "debugmap.xml";
            loadBox.Width = 230;
            loadBox.Visible = true;
            loadBox.Passive = false;
            loadBox.ReadOnly = false;
            loadBoxLabel = new Label(manager);
            loadBoxLabel.Text = "Load: ";
            loadBoxLabel.Left = 25;
            loadBoxLabel.Top = Info.GameInfo.SCREENY - 70;
            loadBoxLabel.Visible = true;
            loadButton = new Button(manager);
            loadButton.Text = "LOAD";
            loadButton.ToolTip = new ToolTip(manager);
            loadButton.ToolTip.Text = "Loads the map file relative to content folder and makes it the current game.";
            loadButton.Left = 260;
            loadButton.Top = Info.GameInfo.SCREENY - 50;


            entPlaceBox = new TextBox(manager);
            entPlaceBox.Left = 25;
            entPlaceBox.Top = 200;
            entPlaceBox.Text = "cow.xml";
            entPlaceBox.Width = 230;
            entPlaceBox.Visible = true;
            entPlaceBox.Passive = false;
            entPlaceBox.ReadOnly = false;
            entPlaceLabel = new Label(manager);
            entPlaceLabel.Text = "Load Ent...";
            entPlaceLabel.Left = 25;
            entPlaceLabel.Top = 180;
            putEnt = new Button(manager);
            putEnt.Text = "Place Ent";
            putEnt.Top = 200;
            putEnt.Left = 260;
            putEnt.Visible = true;
            putEnt.ToolTip = new ToolTip(manager);
            putEnt.ToolTip.Text = "Loads the Ent file from the Content folder and allows you to put it in the world.";

            mainmenu.Enabled = true;

            mainmenu.Add(loadBox);
            mainmenu.Add(loadBoxLabel);
            mainmenu.Add(saveBoxLabel);
            mainmenu.Add(saveBox);
            mainmenu.Add(saveButton);
            mainmenu.Add(loadButton);

            mainmenu.Add(entPlaceBox);
            mainmenu.Add(entPlaceLabel);
            mainmenu.Add(putEnt);

            manager.Add(mainmenu);

            saveButton.Click += new EventHandler(saveButton_Click);
            loadButton.Click += new EventHandler(loadButton_Click);
            putEnt.Click += new EventHandler(putEnt_Click);

            zedfont = Game.contentManager.Load<SpriteFont>("ZedFont");
            mouseSensor = new PhysBody();
            mouseSensor.makeSensor(Vector2.Zero, 0.1f);
            mouseEnt.addSystem(mouseSensor);
            mouseSensor.parent = mouseEnt;

            
        }

        /// <summary>
        /// Builds a fresh sensor and attaches it to whichever Ent mouseEnt holds at that moment;
        /// the map-load handlers then give the same sensor to their new mouseEnt.
        /// </summary>
        public void reinit()
        {
            mouseSensor = new PhysBody();
            mouseSensor.makeSensor(Vector2.Zero, 0.1f);
            mouseEnt.addSystem(mouseSensor);
            mouseSensor.parent = mouseEnt;
        }

        /// <summary>
        /// Loads the named Ent at the cursor's world position and adds it to the game. manageInput
        /// then moves it with the cursor until the next left press, which ends placement where the
        /// Ent stands.
        /// </summary>
        private void putEnt_Click(object sender, EventArgs e)
        {
            entPlacerActive = true;
            entStringToPlace = entPlaceBox.Text;
            MouseState mouseState = Mouse.GetState();
            Vector2 mouseScreenPosition = new Vector2(mouseState.X, mouseState.Y);
            // This local shadows the mousePos field. The cursor goes through the inverse camera
            // transform and then screenToWorld, the same conversion manageInput uses.
            Vector2 mousePos = Vector2.Transform(mouseScreenPosition, Matrix.Invert(Game.transform));
            mousePos = Moonwalk.Info.Helpers.screenToWorld(mousePos);
            // A file that can't be loaded is shown in a dialog and ends placement, as a failed
            // paste does.
            try
            {
                entToPlace = fileSystem.loadEnt(entStringToPlace, mousePos);
                entToPlace.getBody().init(mousePos, Vector2.Zero);
            }
            catch (Exception exc)
            {
                popupException(exc);
                entPlacerActive = false;
                return;
            }

            Game.addEnt(entToPlace);
        }

        /// <summary>
        /// Shows the exception message in a dialog whose top-left sits 200 left of and 100 above
        /// the screen centre; for a 1280 by 720 screen that is (440, 260). The stack trace is
        /// placed in the dialog's tooltip. Every load, save and paste failure in the editor comes
        /// here, and the caption reads the same for all of them.
        /// </summary>
        public void popupException(Exception e)
        {
            Dialog dialog = new Dialog(guiManager);
            dialog.Left = Info.GameInfo.SCREENX / 2 - 200;
            dialog.Top = Info.GameInfo.SCREENY / 2 - 100;
            dialog.Text = "Error";
            dialog.Caption.Text = "There was a problem loading an Ent.";
            dialog.Description.Text = e.Message;
            dialog.Height = 200;

            dialog.ToolTip.Text = e.StackTrace;

            dialog.Init();
            dialog.Visible = true;

            guiManager.Add(dialog);
        }

        /// <summary>
        /// Places an Ent directly at pos with no cursor-following step, and records fileName on it;
        /// a null result from loadEnt adds nothing. Unlike putEnt_Click, it lets exceptions from
        /// loading pass to the caller.
        /// </summary>
        public void placeEnt(String fileName, Vector2 pos)
        {
            Ent ent = fileSystem.loadEnt(fileName, pos);
            if (ent != null)
            {
                ent.getBody().init(pos, new Vector2(0, 0));
                ent.fileName = fileName;
                Game.addEnt(ent);
            }
        }

        /// <summary>
        /// After loading, a new mouse Ent carries the existing sensor so selection and camera
        /// follow work in the loaded map. A map that can't be loaded is shown in a dialog.
        /// </summary>
        private void loadButton_Click(object sender, EventArgs e)
        {
            try
            {
                currentMap = fileSystem.loadMap(loadBox.Text);
                currentMap.Load();
                // The load made a new physics world, so the sensor is rebuilt in it, and a new
                // Input, which stays disabled while the editor is open.
                reinit();
                Game.input.disabled = true;

                // The new mouseEnt receives the rebuilt sensor before it is added to the game.
                mouseEnt = new Ent();
                mouseEnt.addSystem(mouseSensor);
                Game.addEnt(mouseEnt);
            }
            catch (Exception exc)
            {
                popupException(exc);
            }
        }

        /// <summary>
        /// A world size that is not a number, or a file that can't be written, is shown in a
        /// dialog.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            try
            {
                // float.Parse throws for text that is not a number, and that exception reaches the
                // catch below, so nothing is saved.
                fileSystem.SaveMap(new Map(true, new Vector2(float.Parse(worldSizeXbox.Text), float.Parse(worldSizeYbox.Text)), new FRect(0, 0, 0, 0)), saveBox.Text);
            }
            catch (Exception exc)
            {
                popupException(exc);
            }
        }

        /// <summary>
        /// Input is handled first; then the Sprite systems of the Ent being placed and of the
        /// selected Ent are updated here directly; physics advances through updateFrozen only while
        /// the editor is active.
        /// </summary>
        public void update(GameTime delta)
        {
            manageInput(delta);

            if (entToPlace != null && entToPlace.hasSystem("Sprite"))
            {
                entToPlace.getSystem("Sprite").update(delta);
            }

            if (selectedEnt != null && selectedEnt.hasSystem("Sprite"))
            {
                selectedEnt.getSystem("Sprite").update(delta);
            }
            if (active)
            {
                Game.physics.updateFrozen();
            }
        }

        public void manageInput(GameTime delta)
        {
            KeyboardState keyState = Keyboard.GetState();

            // F1 acts on release: the flag is set while the key is held and the toggle fires on
            // the first frame it is up, so a long press toggles once. This check runs while
            // inactive too, which is how the editor opens.
            if (keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F1))
            {
                wasF1Pressed = true;
            }
            else
            {
                if (wasF1Pressed)
                {
                    wasF1Pressed = false;
                    toggleMapEditor();
                }
            }

            // Everything below works only while the editor is open.
            if (!active)
            {
                return;
            }

            MouseState mouseState = Mouse.GetState();
            Vector2 mouseScreenPosition = new Vector2(mouseState.X, mouseState.Y);
            Vector2 mouseWorldPosition = Vector2.Transform(mouseScreenPosition, Matrix.Invert(Game.transform));
            mouseWorldPosition = Moonwalk.Info.Helpers.screenToWorld(mouseWorldPosition);

            // Kept for the paste menu item, which runs from a GUI event rather than from this
            // method.
            mousePos = mouseWorldPosition;
            mouseSensor.setPosition(mouseWorldPosition);

            // While placing, the Ent tracks the cursor. lastPosition is set as well, because drags
            // and the Copy menu item read it. A left press ends placement and leaves the Ent at
            // that spot.
            if (entPlacerActive && entToPlace != null)
            {
                entToPlace.getBody().setPosition(mouseWorldPosition);
                entToPlace.getBody().lastPosition = mouseWorldPosition;
                if (mouseState.LeftButton == ButtonState.Pressed)
                {
                    entPlacerActive = false;
                }
            }
            else
            {
                // Selection and grabbing happen only when nothing else owns the mouse: no
                // placement, no drag, no menu and no popup.
                if (!entPlacerActive && !isMovingEnt && !menuOpen && !popupActive)
                {
                    bool grabbedSelectedEnt = false;
                    // A left press inside the selected Ent's shape, tested against its body
                    // transform, starts a drag. Example: lastPosition (100, 50) and cursor (90,
                    // 40) give movementOffset (10, 10); moving the cursor to (200, 200) then puts
                    // the Ent at (210, 210).
                    if (selectedEnt != null && mouseState.LeftButton == ButtonState.Pressed && selectedEnt.getBody().body.GetShapeList().TestPoint(selectedEnt.getBody().body.GetXForm(), Moonwalk.Info.Helpers.toVec2(mouseWorldPosition)))
                    {
                        movementOffset = selectedEnt.getBody().lastPosition - mouseWorldPosition;
                        grabbedSelectedEnt = true;
                        isMovingEnt = true;
                    }

                    // A press anywhere else runs selection again, and does so on every frame the
                    // button stays down.
                    if (!grabbedSelectedEnt && mouseState.LeftButton == ButtonState.Pressed)
                    {
                        selectNewEnts();
                    }
                }
                else
                {
                    // A drag in progress is held, not ended, while a menu or popup is up, and it
                    // resumes once both are gone.
                    if (isMovingEnt && !menuOpen && !popupActive)
                    {
                        manipulateSelectedEnt(keyState, mouseState, mouseWorldPosition);
                    }
                }
            }

            if (!menuOpen && !popupActive)
            {
                manageDeletes(keyState);
            }                

            if (!menuOpen && !popupActive)
            {
                manageTextPopup(keyState);
            }
            
            // The right-click check runs even while a menu or popup is open, so a new right press
            // replaces the current menu.
            manageRightClickMenu(mouseState, mouseScreenPosition);

            manageCopyPaste(keyState, mouseWorldPosition);

            // Holding Space gives the camera to mouseEnt, saving the previous target only at the
            // moment of switching; releasing Space restores that target.
            if (Game.cameraController.getTarget() != mouseEnt && keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Space))
            {
                lastCameraTarget = Game.cameraController.getTarget();
                Game.cameraController.setTarget(mouseEnt);
            }
            else
            {
                if (Game.cameraController.getTarget() == mouseEnt && keyState.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.Space))
                {
                    Game.cameraController.setTarget(lastCameraTarget);
                }
            }
        }

        /// <summary>
        /// With Left Ctrl, C copies the selected Ent and V pastes; C takes precedence when both are
        /// down and something is selected. Pasting sets entPlacerActive, which blocks this method
        /// until placement ends, so holding Ctrl+V pastes once, while holding Ctrl+C re-copies on
        /// every frame.
        /// </summary>
        private void manageCopyPaste(KeyboardState keyState, Vector2 mouseWorldPosition)
        {
            if (!entPlacerActive)
            {
                if (keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftControl))
                {
                    if (keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.C) && selectedEnt != null)
                    {
                        copySelectedEnt(mouseWorldPosition);
                    }
                    else
                    {
                        if (keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.V))
                        {
                            pasteCopiedEnt(mouseWorldPosition);
                        }
                    }
                }
            }
        }

        private void copySelectedEnt(Vector2 mouseWorldPosition)
        {
            // The cursor's world position is stored in the definition along with the Ent.
            copySource = fileSystem.SerializeEnt(new EntDefinition(selectedEnt, "filepath.xml", false, mouseWorldPosition));
        }

        /// <summary>
        /// Builds a new Ent from copySource, tints it white, adds it to the game and makes it the
        /// Ent being placed, so it follows the cursor until the next left press. entPlacerActive is
        /// set first and cleared again if loading throws.
        /// </summary>
        private void pasteCopiedEnt(Vector2 mouseWorldPosition)
        {
            entPlacerActive = true;
            Ent ent;
            try
            {
                ent = fileSystem.loadEntFromSource(copySource);
                ent.getBody().lastPosition = mouseWorldPosition;
                tintEnt(ent, Color.White);
                Game.addEnt(ent);
            }
            catch (Exception e)
            {
                popupException(e);
                entPlacerActive = false;
                return;
            }
            entToPlace = ent;
        }

        /// <summary>
        /// Picks the first Ent touching the mouse sensor that is not already selected, untints the
        /// old selection and tints the new one red; bodies with null user data are skipped. When no
        /// such Ent is found, for example over empty space or when only the current selection is
        /// under the cursor, the selection is cleared and the camera returns to Game.Player.
        /// </summary>
        private void selectNewEnts()
        {
            bool foundNewEnt = false;
            List<Box2DX.Dynamics.Body> bodies = Game.physics.collisionsOf(mouseSensor);
            foreach (Box2DX.Dynamics.Body b in bodies)
            {
                Ent other = (Ent)b.GetUserData();
                if (other != null)
                {
                    if (other != selectedEnt)
                    {
                        tintEnt(selectedEnt, Color.White);
                        selectedEnt = other;
                        tintEnt(selectedEnt, Color.Red);
                        foundNewEnt = true;
                        break;
                    }
                }
            }
            if (!foundNewEnt)
            {
                tintEnt(selectedEnt, Color.White);
                selectedEnt = null;
                Game.cameraController.setTarget(Game.Player);
            }
        }

        private void manipulateSelectedEnt(KeyboardState keyState, MouseState mouseState, Vector2 mouseWorldPosition)
        {
            //rotation
            if (keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftControl))
            {
                // With Left Ctrl held the Ent turns toward the cursor: the Y component of
                // rectangularToPolar, applied to the vector from body to cursor, becomes the body
                // angle, and the position is left unchanged.
                float angle = Info.Helpers.rectangularToPolar(mouseWorldPosition - selectedEnt.getBody().getPosition()).Y;
                selectedEnt.getBody().setAngle(angle);
            }
            else
            {
                // Otherwise the Ent follows the cursor at the grab offset, and lastPosition is
                // kept equal so that the next grab measures from here.
                selectedEnt.getBody().setPosition(mouseWorldPosition + movementOffset);
                selectedEnt.getBody().lastPosition = mouseWorldPosition + movementOffset;
            }

            //movement
            if ((mouseState.LeftButton).Equals(ButtonState.Released))
            {
                isMovingEnt = false;
            }
        }

        /// <summary>
        /// While the right button is held, the previous menu is removed and a fresh one is built at
        /// the cursor on each frame, so at most one exists. With a selection it offers View XML,
        /// Delete, Focus and Copy; without one, Paste Ent, map View XML and Paste Map. menuOpen
        /// stays set until an item handler or toggleMapEditor clears it.
        /// </summary>
        private void manageRightClickMenu(MouseState mouseState, Vector2 mouseScreenPosition)
        {
            if (mouseState.RightButton == ButtonState.Pressed && selectedEnt != null)
            {
                if (entMenu != null)
                {
                    guiManager.Remove(entMenu);
                }
                entMenu = new ContextMenu(guiManager);
                entMenu.Left = mouseState.X;
                entMenu.Top = mouseState.Y;
                MenuItem viewXMLItem = new MenuItem("View XML");
                entMenu.Items.Add(viewXMLItem);
                viewXMLItem.Click += new EventHandler(viewXMLItem_Selected);
                MenuItem deleteItem = new MenuItem("Delete");
                deleteItem.Click += new EventHandler(deleteItem_Selected);
                entMenu.Items.Add(deleteItem);
                MenuItem focusItem = new MenuItem("Focus");
                focusItem.Click += new EventHandler(focusItem_Click);
                entMenu.Items.Add(focusItem);
                entMenu.Visible = true;
                MenuItem copyItem = new MenuItem("Copy");
                copyItem.Click += new EventHandler(copyItem_Click);
                entMenu.Items.Add(copyItem);
                entMenu.Init();
                guiManager.Add(entMenu);
                menuOpen = true;
            }
            else
            {
                if (mouseState.RightButton == ButtonState.Pressed)
                {
                    if (entMenu != null)
                    {
                        guiManager.Remove(entMenu);
                    }
                    entMenu = new ContextMenu(guiManager);
                    entMenu.Left = mouseState.X;
                    entMenu.Top = mouseState.Y;
                    MenuItem pasteItem = new MenuItem("Paste Ent");
                    pasteItem.Click += new EventHandler(pasteItem_Click);
                    entMenu.Items.Add(pasteItem);
                    entMenu.Visible = true;
                    MenuItem xmlItem = new MenuItem("View XML");
                    xmlItem.Click += new EventHandler(mapXMLItem_Click);
                    entMenu.Items.Add(xmlItem);
                    guiManager.Add(entMenu);
                    MenuItem pasteFromClipboardItem = new MenuItem("Paste Map");
                    pasteFromClipboardItem.Click += new EventHandler(loadFromClipboard_Click);
                    entMenu.Items.Add(pasteFromClipboardItem);
                    entMenu.Init();
                    menuOpen = true;
                }
            }
        }

        /// <summary>
        /// Reads map XML from the Windows clipboard and loads it the same way the Load button does:
        /// the sensor is rebuilt, game input is disabled again and a new mouseEnt carries the
        /// sensor. menuOpen is cleared whether or not the load succeeds.
        /// </summary>
        private void loadFromClipboard_Click(object sender, EventArgs e)
        {
            try
            {
                Map map = Game.fileSystem.loadMapFromSource(System.Windows.Forms.Clipboard.GetText());
                map.Load();
                reinit();
                Game.input.disabled = true;
                mouseEnt = new Ent();
                Game.addEnt(mouseEnt);
                mouseEnt.addSystem(mouseSensor);
            }
            catch (Exception exc)
            {
                popupException(exc);
            }
            menuOpen = false;
        }

        private void mapXMLItem_Click(object sender, EventArgs e)
        {
            // The map is serialized with a fixed 50000 by 50000 size, not the values in the
            // sidebar's world size boxes.
            popupStringDisplay("Map XML", Game.fileSystem.SerializeMap(new Map(true, new Vector2(50000, 50000), new FRect(0, 0, 0, 0))), Info.GameInfo.SCREENX / 2, Info.GameInfo.SCREENY / 2);
            menuOpen = false;
        }

        private void pasteItem_Click(object sender, EventArgs e)
        {
            if (copySource != null)
            {
                // mousePos holds the cursor from the last update; the pasted Ent then follows the
                // cursor like any other placement.
                pasteCopiedEnt(mousePos);
            }
            menuOpen = false;
        }

        private void copyItem_Click(object sender, EventArgs e)
        {
            // Stores the Ent's own lastPosition as the copy position, whereas Ctrl+C stores the
            // cursor position.
            copySelectedEnt(selectedEnt.getBody().lastPosition);
            menuOpen = false;
        }

        private void focusItem_Click(object sender, EventArgs e)
        {
            if (selectedEnt != null)
            {
                Game.cameraController.setTarget(selectedEnt);
            }
            menuOpen = false;
        }

        /// <summary>
        /// Kills the selection if there is one, then clears it and returns the camera to
        /// Game.Player in either case.
        /// </summary>
        private void deleteItem_Selected(object sender, EventArgs e)
        {
            if (selectedEnt != null)
            {
                selectedEnt.die();
            }
            selectedEnt = null;
            Game.cameraController.setTarget(Game.Player);
            menuOpen = false;
        }

        private void viewXMLItem_Selected(object sender, EventArgs e)
        {
            if (selectedEnt != null)
            {
                // The definition takes the body's current position, so the XML shows where the Ent
                // is right now.
                popupStringDisplay("Selected Ent", fileSystem.SerializeEnt(new EntDefinition(selectedEnt, "filepath.txt", false, selectedEnt.getBody().getPosition())), Info.GameInfo.SCREENX / 2, Info.GameInfo.SCREENY / 2);
            }
            menuOpen = false;
        }

        /// <summary>
        /// Tab acts on release, like F1: the flag is set while the key is held, and on the first
        /// frame it is up the selected Ent's XML, at its current body position, opens in a popup.
        /// </summary>
        private void manageTextPopup(KeyboardState keyState)
        {
            if (selectedEnt != null)
            {
                if (keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Tab))
                {
                    tabPressed = true;
                }
                else
                {
                    if (tabPressed)
                    {
                        string text = fileSystem.SerializeEnt(new EntDefinition(selectedEnt, "filepath.xml", false, selectedEnt.getBody().getPosition()));
                        popupStringDisplay("Selected Ent", text, Info.GameInfo.SCREENX / 2, Info.GameInfo.SCREENY / 2);
                        tabPressed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Delete removes both the selected Ent and the Ent still being placed when both exist; an
        /// Ent already placed stays. Each one dies once, however long the key is held.
        /// </summary>
        private void manageDeletes(KeyboardState keyState)
        {
            if (selectedEnt != null || entToPlace != null)
            {
                if (keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Delete))
                {
                    if (selectedEnt != null)
                    {
                        selectedEnt.die();
                        selectedEnt = null;
                    }
                    if (entToPlace != null && entPlacerActive)
                    {
                        entToPlace.die();
                        entPlacerActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws only the title at (5, 5), using its own Begin/End pair on Game.spriteBatch.
        /// </summary>
        public void render(GameTime delta)
        {
            if (active)
            {
                Game.spriteBatch.Begin();
                Game.spriteBatch.DrawString(zedfont, "Map Editor", new Vector2(5, 5), Color.White);
                Game.spriteBatch.End();
            }
        }

        /// <summary>
        /// Shows text as one gray, transparent, non-focusable label per line, spaced 21 pixels
        /// apart from a top of 5, plus a Copy button. Opening it sets popupActive, which pauses
        /// editing input.
        /// </summary>
        private void popupStringDisplay(string title, string text, int X, int Y)
        {
            Window popup = new Window(guiManager);
            popup.Init();
            popup.Text = title;
            string[] textLines = lines(text);
            // Caps the labels at 300. For text of 500 lines, labels 0 to 298 show lines and label
            // 299, at Top 21 * 299 + 5 = 6284, shows "..." instead; text of fewer than 300 lines
            // appears in full.
            int maxLines = 300;
            for (int i = 0; i < textLines.Length && i < maxLines; i++)
                {
                Label description = new Label(guiManager);
                description.Parent = popup;
                description.Left = 5;
                description.Top = 21 * i + 5;
                description.Width = 650;
                description.Text = textLines[i];
                if (i + 1 >= maxLines)
                {
                    description.Text = "...";
                }
                description.CanFocus = false;
                description.BackColor = new Color(0, 0, 0, 0);
                description.TextColor = Color.Gray;
                description.Init();
            }
            Button copyButton = new Button(guiManager);
            copyButton.Text = "Copy";
            copyButton.MouseDown += new MouseEventHandler(copyButton_MouseDown);
            copyButton.Parent = popup;
            // The full, untruncated text is stored in the Copy button's tooltip, and
            // copyButton_MouseDown reads it back from there.
            copyButton.ToolTip.Text = text;
            // Init runs a second time after the children are added, and the Copy button's Left is
            // computed from popup.Width read after that call.
            popup.Init();
            copyButton.Left = popup.Width - 150;
            copyButton.Top = 5;
            popup.Left = X;
            popup.Top = Y;
            guiManager.Add(popup);
            // Losing focus clears popupActive, so editing resumes while the window stays open;
            // regaining focus blocks editing again, and closing the window clears the flag.
            popup.FocusGained += new EventHandler(popup_FocusGained);
            popup.FocusLost += new EventHandler(popup_FocusLost);
            popup.Closed += new WindowClosedEventHandler(popup_Closed);
            popupActive = true;
        }

        private void popup_Closed(object sender, WindowClosedEventArgs e)
        {
            popupActive = false;
        }

        private void popup_FocusLost(object sender, EventArgs e)
        {
            popupActive = false;
        }

        private void popup_FocusGained(object sender, EventArgs e)
        {
            popupActive = true;
        }

        /// <summary>
        /// Copies on mouse down rather than on click, taking the sender's tooltip text as the
        /// clipboard contents.
        /// </summary>
        private void copyButton_MouseDown(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            string text = button.ToolTip.Text;
            System.Windows.Forms.Clipboard.SetText(text);
        }

        /// <summary>
        /// Does nothing while a sidebar text box has focus. Otherwise it flips paused, sidebar
        /// visibility, active, cursor visibility, the goal manager and game input together, so they
        /// stay in step only if they start matched. Placement, drags and menus are dropped, and an
        /// Ent caught mid-placement stays where it is; the selection keeps its reference but loses
        /// its red tint.
        /// </summary>
        public void toggleMapEditor()
        {
            if (!(entPlaceBox.Focused || saveBox.Focused || loadBox.Focused))
            {
                Game.paused = !Game.paused;
                mainmenu.Visible = !mainmenu.Visible;
                active = !active;
                Program.game.IsMouseVisible = !Program.game.IsMouseVisible;
                Game.goalManager.enabled = !Game.goalManager.enabled;
                Game.input.disabled = !Game.input.disabled;
                entPlacerActive = false;
                isMovingEnt = false;
                menuOpen = false;
                guiManager.Remove(entMenu);
                tintEnt(selectedEnt, Color.White);

                // Closing the editor hands the camera back to the player.
                if (!active)
                {
                    Game.cameraController.setTarget(Game.Player);
                }
            }
        }

        /// <summary>
        /// Splits on '\n' only, so text with "\r\n" line ends leaves a trailing '\r' on each piece;
        /// empty text gives a single empty line.
        /// </summary>
        private string[] lines(string text)
        {
            char[] delimiters = { '\n' };
            return text.Split(delimiters);
        }

        /// <summary>
        /// Accepts null; Ents without a Sprite system are left as they are.
        /// </summary>
        public void tintEnt(Ent e, Color c)
        {
            if (e != null)
            {   
                if (e.hasSystem("Sprite"))
                {
                    ((Sprite)e.getSystem("Sprite")).tint = c;
                }
            }
        }
    }
}
