/*
 * Holds what every drawn object shares: position, velocity, hitbox, size and a dead flag. Update
 * moves the sprite by its velocity and keeps the hitbox on the rounded position. Draw skips dead
 * sprites.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace LD29
{
    class Sprite
    {
        public Texture2D texture;
        public Vector2 location;
        public Vector2 velocity;
        public Rectangle hitbox;
        public int height;
        public int width;
        public bool dead;
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!this.dead)
            {
                spriteBatch.Draw(this.texture, this.location, Color.White);
            }
        }

        public void Update(GameTime gameTime)
        {
            // Velocity is in pixels per 1/60 s. Multiplying by elapsed seconds times 60 keeps
            // speed independent of frame rate. At 30 fps, a velocity of 0.5 moves 1 pixel per
            // frame.
            this.location += this.velocity * (float) gameTime.ElapsedGameTime.TotalSeconds *60;
            this.hitbox.X = Convert.ToInt32(this.location.X);
            this.hitbox.Y = Convert.ToInt32(this.location.Y);
        }
    }
}
