/*
 * Models a shop entry that shows a block's icon, name, price and weight. Game1.Draw sets
 * isHighlighted when the cursor is inside clickArea and remembers the hovered button. A later
 * click in Game1.Update copies its texture, name, cost and weight as the build selection. Draw
 * dims buttons the player cannot afford.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace LD29
{
    class Button:Sprite
    {
        public int cost;
        public float weight;
        public string name;
        public Rectangle clickArea;
        public bool isHighlighted;
        /// <summary>
        /// The weight arrives as an int and is stored as a float, because Game1 copies it into the
        /// float selectedWeight.
        /// </summary>
        public Button(Texture2D texture, Vector2 location, string name, int cost, int weight)
        {
            this.texture = texture;
            this.location = location;
            this.dead = false;
            this.cost = cost;
            this.weight = weight;
            this.name = name;
            // The click area reaches 5 pixels left of and 20 pixels above the icon, at 50x70, so
            // it also covers the name label drawn above it.
            this.clickArea = new Rectangle(Convert.ToInt32(location.X - 5), Convert.ToInt32(location.Y - 20), 50, 70);
            this.isHighlighted = false;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, int money)
        {
            Color color = Color.Black;
            // The button has three looks: affordable and hovered (blue tint, azure text),
            // affordable (plain), and unaffordable (half transparent, black text, no highlight).
            if (this.cost <= money)
            {
                if (this.isHighlighted)
                {
                    spriteBatch.Draw(this.texture, this.location, Color.CornflowerBlue * .9f);
                    color = Color.Azure;
                }
                else
                {
                    spriteBatch.Draw(this.texture, this.location, Color.White);
                }
            }
            else
            {
                spriteBatch.Draw(this.texture, this.location, Color.White * .5f);
            }
            // Roughly centres the name over the 48-pixel-wide area, assuming about 12 pixels per
            // character. For "gun": 3*12/2 = 18, so the X offset is 24 - 18 = 6.
            spriteBatch.DrawString(font, this.name, this.location + new Vector2(24 - (this.name.Length * 12 / 2), -24), color);
            spriteBatch.DrawString(font, String.Format("$$$:{0}", this.cost), this.location + new Vector2(0, 40), color);
            spriteBatch.DrawString(font, String.Format("Lbs:{0}", this.weight), this.location + new Vector2(0, 65), color);
        }
    }
}
