/*
 * Draws a dialog box with an optional avatar and reveals its text one character per tick of a
 * timer that runs displayRate seconds. On the first update after a reset, the text is word-wrapped
 * into lines, each ending in a newline. Each tick advances currentChar, and running past the end
 * of a line moves on to the next line. The shown string is a window of up to maxLinesPerPage lines
 * ending with the partly revealed current line. isDone is set after the last line, and render only
 * draws what update last stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Moonwalk.Info;
using System.Xml.Serialization;

namespace Moonwalk
{
    [XmlRootAttribute("DialogTextDisplay", IsNullable = true)]
    public class DialogTextDisplay
    {
        public string Text;
        public string font;
        /// <summary>
        /// XmlSerializer skips private fields such as this font and the avatar, so loadAssets fills
        /// them.
        /// </summary>
        SpriteFont Font;

        public Color textColor;
        public Color strokeColor;
        public Color backgroundColor;
        public Color borderColor;
        public static Color defaultTextColor = Color.White;
        public static Color defaultStrokeColor = Color.Black;
        public static Color defaultBackgroundColor = new Color(10, 10, 10, 80);
        public static Color defaultBorderColor = new Color(255, 255, 255, 150);

        public string avatarAsset;
        Texture2D avatar;

        public float xPosition;
        public float yPosition;
        public float width;
        public float height;
        public float displayRate;
        /// <summary>
        /// Stays null until loadAssets runs; update uses that null to load assets lazily.
        /// </summary>
        Timer displayTimer;

        int currentChar;
        /// <summary>
        /// -1 means the text has not been wrapped yet, so the next getStringToDisplay call wraps
        /// it.
        /// </summary>
        int currentLine = -1;
        int numLines;
        int maxLinesPerPage;

        List<string> wordWrappedLines;

        string toDisplay;

        public bool isDone;


        public void reset()
        {
            // Returning to -1 makes the next update rewrap Text, so new text set before reset
            // shows from its start.
            currentLine = -1;
            isDone = false;
            currentChar = 0;
            
        }

        public DialogTextDisplay()
        {
            currentLine = -1;
        }

        public DialogTextDisplay(string Text, string avatar, string font, float x, float y, float w, float h, float displayRate)
        {
            this.Text = Text;
            avatarAsset = avatar;
            xPosition = x;
            yPosition = y;
            width = w;
            height = h;
            this.font = font;
            textColor = defaultTextColor;
            backgroundColor = defaultBackgroundColor;
            strokeColor = defaultStrokeColor;
            borderColor = defaultBorderColor;
            this.displayRate = displayRate;
            // Loading here needs Game.contentManager to exist when the display is constructed.
            loadAssets();
        }

        /// <summary>
        /// Makes the timer and loads the font and avatar named by the fields; a display read from
        /// XML gets them on its first update.
        /// </summary>
        public void loadAssets()
        {
            displayTimer = new Timer(displayRate, TimerType.Seconds);
            Font = Game.contentManager.Load<SpriteFont>(font);
            // A failed avatar load falls back to the "ERROR" texture, but only when an asset name
            // was given; without one the box has no avatar.
            try
            {
                this.avatar = Game.contentManager.Load<Texture2D>(avatarAsset);
            }
            catch {
                if(!string.IsNullOrEmpty(avatarAsset))
                    this.avatar = Game.contentManager.Load<Texture2D>("ERROR");
            }
        }

        public void update(GameTime delta)
        {
            if (displayTimer == null)
            {
                loadAssets();
            }
            // Once isDone is set, toDisplay keeps its last value and the finished text stays on
            // screen.
            if (!isDone)
            {
                    toDisplay = getStringToDisplay(delta);
            }
        }

        /// <summary>
        /// Render assumes update has run. A box without an avatar starts its text at the left.
        /// </summary>
        public void render(GameTime delta)
        {
            Game.spriteBatch.Begin();
            // The background fill is 5 pixels taller than the border rectangle drawn over it.
            SimpleGraphics.fillRect(new Rectangle((int)xPosition, (int)yPosition, (int)width, (int)height + 5), backgroundColor);
            SimpleGraphics.drawRect(new Rectangle((int)xPosition, (int)yPosition, (int)width, (int)height), borderColor);

            if (avatar != null)
                Game.spriteBatch.Draw(avatar, new Vector2(this.xPosition+5, this.yPosition+10), Color.White);
            // The text starts 10 pixels past the avatar. For example, x 100 with a 64-pixel-wide
            // avatar places it at 174.
            Vector2 textPosition = new Vector2(this.xPosition + avatarWidth() + 10, this.yPosition + 5);
            SimpleGraphics.drawStrokedText(toDisplay, Font, textPosition, textColor, strokeColor); 
            Game.spriteBatch.End();
        }

        string getStringToDisplay(GameTime delta)
        {
            if (currentLine == -1)
            {
                wordWrappedLines = getWordWrappedLines();
                numLines = wordWrappedLines.Count;
                currentLine = 0;
                // For example, a height of 115 and a line spacing of 20 give (115 - 15) / 20 = 5
                // lines per page.
                maxLinesPerPage = (int)((height - 15) / Font.LineSpacing );
            }
            displayTimer.increment(delta);
            if (displayTimer.hasTriggered())
            {
                currentChar++;
                displayTimer.reset();
            }
            // The test is strictly greater than. A 5-character line shows 0 through 5 characters,
            // and the tick that makes currentChar 6 moves to the next line with currentChar back
            // at 0.
            if (currentChar > wordWrappedLines.ElementAt(currentLine).Length)
            {
                displayTimer.reset();
                currentChar = 0;
                currentLine++;
                if (currentLine >= wordWrappedLines.Count)
                {
                    isDone = true;
                }
                // After the last line, the index steps back onto it so the window and the
                // substring below stay in range. currentChar one short of that line's length drops
                // its trailing newline.
                if (isDone)
                {
                    currentChar = wordWrappedLines.ElementAt(wordWrappedLines.Count - 1).Length - 1;
                    currentLine--;
                }
            }
            int[] indices = getLineWindow();
            List<string> toDrawLines = new List<string>();
            for (int i = indices[0]; i < indices[1]; i++)
            {
                toDrawLines.Add(wordWrappedLines.ElementAt(i));
            }
            // Earlier lines in the window are shown whole and the current one up to currentChar.
            // Each keeps its newline, so appending them yields separate lines.
            toDrawLines.Add(wordWrappedLines.ElementAt(indices[1]).Substring(0, currentChar));
            StringBuilder s = new StringBuilder();
            foreach (string str in toDrawLines)
            {
                s.Append(str);
            }
            return s.ToString();
        }

        int[] getLineWindow()
        {
            int[] retArray = new int[2];
            retArray[1] = currentLine;
            // The window spans maxLinesPerPage lines, the current one included, so older lines
            // scroll off.
            retArray[0] = Math.Max(0, currentLine - maxLinesPerPage + 1);
            return retArray;
        }

        int avatarWidth()
        {
            return avatar == null ? 0 : avatar.Width;
        }

        string[] lines(string text)
        {
            return text.Split('\n');
        }

        /// <summary>
        /// Cuts at the last space among indices 1 through length, so a space at index 0 is never
        /// picked and every pass shortens the string. The space starts the next piece. For length
        /// 10, "hello world again" becomes "hello", " world", " again". With no space found, the
        /// cut is hard at length.
        /// </summary>
        List<string> splitSubStrings(int length, string toSplit)
        {
            List<string> ret = new List<string>();

            for (; ; )
            {
                if(toSplit.Length <= length){
                    ret.Add(toSplit);
                    break;
                }

                int lastspace = toSplit.LastIndexOf(" ",length,length);
                if(lastspace == -1){
                    lastspace = length;
                }
                
                
                ret.Add(toSplit.Substring(0,lastspace));
                

                // Remainder, to regenerate strings
                toSplit = toSplit.Substring(lastspace);
            }
            return ret;
        }

        List<string> getWordWrappedLines()
        {
            // For example, width 500 with a 64-pixel avatar gives (500 - 64 - 5) / 11 = 39
            // characters per line.
            int numCharsPerLine = (int)((width - avatarWidth() - 5) / 11);
            
            // Explicit newlines in Text start new lines before any wrapping is done.
            string[] lines = this.lines(Text);
            List<string> output = new List<string>();
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Length > numCharsPerLine)
                {
                    List<string> splitted =
                        splitSubStrings(numCharsPerLine, lines[i]);
                    foreach (string s in splitted)
                    {
                        output.Add(s + '\n');
                    }
                }
                else
                {
                    output.Add(lines[i] + '\n');
                }
            }
            return output;
        }
    }
}
